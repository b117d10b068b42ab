// Stand-in for the JScript .NET runtime (Microsoft.JScript.dll), which Mono lacks: only the types and
// members that src/PcOnOffDate.cs uses, written from how it calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.JScript.Vsa;

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
        internal readonly List<Assembly> assemblies;
        private readonly Stack<object> scriptObjects = new Stack<object>();

        private VsaEngine(List<Assembly> assemblies)
        {
            this.assemblies = assemblies;
        }

        // Loads the named assemblies (the runtime maps old framework versions to its own).
        public static GlobalScope CreateEngineAndGetGlobalScope(bool fast, string[] assemblyNames)
        {
            return new GlobalScope(null, new VsaEngine(assemblyNames.Select(name => Assembly.Load(name)).ToList()));
        }

        public void PushScriptObject(object scriptObject)
        {
            scriptObjects.Push(scriptObject);
        }

        public object PopScriptObject()
        {
            return scriptObjects.Pop();
        }

        public object ScriptObjectStackTop()
        {
            return scriptObjects.Peek();
        }

        // The types of an assembly that can be loaded, skipping those whose dependencies are missing.
        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }
    }
}

namespace Microsoft.JScript
{
    public interface IActivationObject
    {
        object GetDefaultThisObject();
    }

    public class GlobalScope : IActivationObject
    {
        public VsaEngine engine;

        public GlobalScope(GlobalScope parent, VsaEngine engine)
        {
            this.engine = engine;
        }

        public object GetDefaultThisObject()
        {
            return this;
        }
    }

    public static class Import
    {
        // Fails for a namespace that none of the engine's assemblies holds.
        public static void JScriptImport(string name, VsaEngine engine)
        {
            if (!engine.assemblies.SelectMany(VsaEngine.LoadableTypes).Any(type => type.Namespace == name))
            {
                throw new TypeLoadException("Namespace not found: " + name);
            }
        }
    }

    public class ScriptFunction
    {
        internal readonly MethodInfo method;

        internal ScriptFunction(MethodInfo method)
        {
            this.method = method;
        }
    }

    public static class FunctionDeclaration
    {
        // The script text and local slots are not used: the function is the compiled static method.
        public static ScriptFunction JScriptFunctionDeclaration(RuntimeTypeHandle handle, string name, string methodName, string[] formalParameters, JSLocalField[] fields, bool mustSaveStackLocals, bool hasArgumentsObject, string text, object declaringObject, VsaEngine engine)
        {
            Type type = Type.GetTypeFromHandle(handle);
            MethodInfo method = type.GetMethod(methodName);
            if (method == null)
            {
                throw new MissingMethodException(type.FullName, methodName);
            }
            return new ScriptFunction(method);
        }
    }

    public class JSLocalField
    {
        public JSLocalField(string name, RuntimeTypeHandle handle, int slotNumber)
        {
        }
    }

    [Flags]
    public enum JSFunctionAttributeEnum
    {
        HasThisObject = 1,
        HasEngine = 2
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JSFunctionAttribute : Attribute
    {
        public JSFunctionAttribute(JSFunctionAttributeEnum attributes)
        {
        }
    }

    public static class Try
    {
        public static object JScriptExceptionValue(object e, VsaEngine engine)
        {
            return e;
        }
    }

    public static class Convert
    {
        public static string ToString(object value, bool explicitOK)
        {
            switch (value)
            {
                case null: return "undefined";
                case bool b: return b ? "true" : "false";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        // "", 0, NaN, null and false are false; every other value is true.
        public static bool ToBoolean(object value, bool explicitConversion)
        {
            switch (value)
            {
                case null: return false;
                case string s: return s.Length > 0;
                case bool b: return b;
                case double _:
                case int _:
                    double d = ToNumber(value);
                    return d != 0 && !double.IsNaN(d);
                default: return true;
            }
        }

        public static object ToObject(object value, VsaEngine engine)
        {
            return value;
        }

        internal static double ToNumber(object value)
        {
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    public class DateObject
    {
        private readonly DateTime time;

        internal DateObject(DateTime time)
        {
            this.time = time;
        }

        // The full year, so 2024 reads as 2024.
        public double getYear() { return time.Year; }
        public double getMonth() { return time.Month - 1; }
        public double getDate() { return time.Day; }
        public double getHours() { return time.Hour; }
        public double getMinutes() { return time.Minute; }
    }

    public class DateConstructor
    {
        // No argument is now; one argument, a DateTime or a date string, is that time.
        public DateObject CreateInstance(params object[] args)
        {
            if (args.Length == 0)
            {
                return new DateObject(DateTime.Now);
            }
            // The real Date constructor reads a number as milliseconds since 1970 and several
            // arguments as year, month and so on. Here any argument that is not a DateTime is
            // formatted as text and parsed, so new Date(0) throws, and arguments after the first
            // are ignored.
            return new DateObject(args[0] is DateTime time ? time : DateTime.Parse(Convert.ToString(args[0], true), CultureInfo.InvariantCulture));
        }
    }

    public class ActiveXObjectConstructor
    {
        // There is no COM here: creates the loaded class whose ProgId attribute names the ProgID.
        public object CreateInstance(params object[] args)
        {
            string progId = Convert.ToString(args[0], true);
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(VsaEngine.LoadableTypes)
                .FirstOrDefault(candidate => candidate.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);
            if (type == null)
            {
                throw new TypeLoadException("Can't create object: " + progId);
            }
            return Activator.CreateInstance(type);
        }
    }

    public static class GlobalObject
    {
        public static DateConstructor Date { get; } = new DateConstructor();
        public static ActiveXObjectConstructor ActiveXObject { get; } = new ActiveXObjectConstructor();
    }

    public class LateBinding
    {
        public object obj;
        private readonly string name;

        public LateBinding(string name)
        {
            this.name = name;
        }

        // A property or field gives its value; a method gives itself, to be called with CallValue.
        public object GetNonMissingValue()
        {
            MemberInfo member = obj.GetType().GetMember(name).FirstOrDefault();
            switch (member)
            {
                case null: throw new MissingMemberException(obj.GetType().FullName, name);
                case PropertyInfo property: return property.GetValue(obj, null);
                case FieldInfo field: return field.GetValue(obj);
                default: return member;
            }
        }

        public static object CallValue(object thisob, object val, object[] arguments, bool construct, bool brackets, VsaEngine engine)
        {
            // construct and brackets are ignored, so val is always invoked as a method and never
            // constructed as it would be with new.
            return ((MethodInfo)val).Invoke(thisob, arguments);
        }

        public object Call(object[] arguments, bool construct, bool brackets, VsaEngine engine)
        {
            return CallValue(obj, GetNonMissingValue(), arguments, construct, brackets, engine);
        }
    }

    // The + operator: a string on either side joins the two as strings, else the numbers add.
    public class Plus
    {
        public static object DoOp(object v1, object v2)
        {
            if (v1 is string || v2 is string)
            {
                return Convert.ToString(v1, true) + Convert.ToString(v2, true);
            }
            return Convert.ToNumber(v1) + Convert.ToNumber(v2);
        }

        public object EvaluatePlus(object v1, object v2)
        {
            return DoOp(v1, v2);
        }
    }

    public class NumericBinary
    {
        private readonly int operatorTok;

        public NumericBinary(int operatorTok)
        {
            this.operatorTok = operatorTok;
        }

        public object EvaluateNumericBinary(object v1, object v2)
        {
            double a = Convert.ToNumber(v1), b = Convert.ToNumber(v2);
            switch (operatorTok)
            {
                case 47: return a - b;
                case 66: return a % b;
                // Only these two tokens are handled. Other numeric operators that the real runtime
                // supports, such as multiplication, throw here.
                default: throw new NotSupportedException("Operator token " + operatorTok);
            }
        }
    }

    // Used for > (57) and < (58): the caller tests the sign of the result.
    public class Relational
    {
        public Relational(int operatorTok)
        {
        }

        public double EvaluateRelational(object v1, object v2)
        {
            // Both sides are converted to numbers, so two non-numeric strings throw instead of
            // being compared as text, as JScript does.
            double a = Convert.ToNumber(v1), b = Convert.ToNumber(v2);
            return a < b ? -1 : a > b ? 1 : a == b ? 0 : double.NaN;
        }
    }

    // Used for == (53) on numbers.
    public class Equality
    {
        public Equality(int operatorTok)
        {
        }

        public bool EvaluateEquality(object v1, object v2)
        {
            // Strings such as "abc" throw here instead of being compared as text.
            return Convert.ToNumber(v1) == Convert.ToNumber(v2);
        }
    }

    // Used for ++ (1): stores and returns the increased value.
    public class PostOrPrefixOperator
    {
        public PostOrPrefixOperator(int operatorTok)
        {
        }

        public object EvaluatePostOrPrefix(ref object v)
        {
            // The operator token is ignored, so every token adds one, including the token for --.
            v = Convert.ToNumber(v) + 1;
            return v;
        }
    }

    public static class MathObject
    {
        // Halves round up, so round(7.5) is 8.
        public static double round(double d)
        {
            return Math.Floor(d + 0.5);
        }
    }
}
