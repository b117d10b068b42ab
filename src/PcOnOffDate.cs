/*
 * Appends one row to PcOnOffDate.csv in the working directory, pairing the current date and time
 * with the last-modified time of the system event log file, which the row records as the shutdown
 * moment. Launcher.Main creates a JScript engine and global scope and passes it to
 * PowerLogScope.Run, which registers three helper functions, opens the file, builds both halves of
 * the row and closes the stream. GetNowDate and GetNowTime format a date value, or the present
 * moment when the value is falsy. GetShutdownDate supplies the value formatted for the second
 * half, and times are rounded to a quarter hour.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Global scope whose static fields carry the row text and the helper function objects between the
/// steps of Run, which pushes this instance on the engine's scope stack on entry and pops it before
/// returning.
/// </summary>
[CompilerGlobalScope()]
public class PowerLogScope : Microsoft.JScript.GlobalScope
{
    /// <summary>
    /// First half of the row, "date,time" for the current moment, built in two steps in Run.
    /// </summary>
    public static object str_line1;
    /// <summary>
    /// Second half of the row, "date,time" for the event log's last-modified moment.
    /// </summary>
    public static object str_line2;
    /// <summary>
    /// Append-mode Shift-JIS writer; it is opened and closed within one Run call.
    /// </summary>
    public static StreamWriter stream;
    /// <summary>
    /// Receives the script-side exception value when the CSV cannot be opened, just before the
    /// process exits.
    /// </summary>
    public static object StartupError;
    /// <summary>
    /// Function objects built in Run from each helper's name, parameter list, local slots and
    /// source text.
    /// </summary>
    public static Microsoft.JScript.ScriptFunction NowDateFunction;
    public static Microsoft.JScript.ScriptFunction NowTimeFunction;
    public static Microsoft.JScript.ScriptFunction ShutdownDateFunction;
    public PowerLogScope(Microsoft.JScript.GlobalScope parent) : 
            base(parent, parent.engine)
    {
    }
    /// <summary>
    /// Formats both halves and writes one line in the form "Y/M/D,H:MM,Y/M/D,H:MM". The process
    /// ends with exit code 1 if the file cannot be opened.
    /// </summary>
    public object Run()
    {
        // The helper calls below take their this object from the top of this stack, so the push
        // must come first.
        engine.PushScriptObject(this);
        // Makes the System, System.IO and System.Text namespaces visible to script code run in
        // this engine.
        Microsoft.JScript.Import.JScriptImport("System", engine);
        Microsoft.JScript.Import.JScriptImport("System.IO", engine);
        Microsoft.JScript.Import.JScriptImport("System.Text", engine);
        // The source text shows the format: year, then getMonth() + 1 because months count from 0,
        // then day of month, joined by "/" with no zero padding.
        NowDateFunction = Microsoft.JScript.FunctionDeclaration.JScriptFunctionDeclaration(typeof(PowerLogScope).TypeHandle, "GetNowDate", "GetNowDate", new string[] {"dte"}, new Microsoft.JScript.JSLocalField[] {new Microsoft.JScript.JSLocalField("dte", typeof(object).TypeHandle, 0), new Microsoft.JScript.JSLocalField("d", typeof(Microsoft.JScript.DateObject).TypeHandle, 1), new Microsoft.JScript.JSLocalField("s", typeof(object).TypeHandle, 2), new Microsoft.JScript.JSLocalField("return value", typeof(object).TypeHandle, 3)}, false, false, "function GetNowDate(dte){\r\n   var d, s ;\r\n   if ( dte ){\r\n      d = new Date(dte);" +
                "\r\n   }else{\r\n      d = new Date();\r\n   }\r\n   s = \"\";\r\n   s += d.getYear() + \"/\";\r\n   s += (d" +
                ".getMonth() + 1) + \"/\";\r\n   s += d.getDate();\r\n   return(s);\r\n}", null, engine);
        // The source text keeps the rounding rule that GetNowTime performs: minutes drop to the
        // lower multiple of 15 and move up one step only when the remainder exceeds
        // Math.round(7.5), which is 8.
        NowTimeFunction = Microsoft.JScript.FunctionDeclaration.JScriptFunctionDeclaration(typeof(PowerLogScope).TypeHandle, "GetNowTime", "GetNowTime", new string[] {"dte"}, new Microsoft.JScript.JSLocalField[] {new Microsoft.JScript.JSLocalField("dte", typeof(object).TypeHandle, 0), new Microsoft.JScript.JSLocalField("c", typeof(string).TypeHandle, 1), new Microsoft.JScript.JSLocalField("d", typeof(Microsoft.JScript.DateObject).TypeHandle, 2), new Microsoft.JScript.JSLocalField("s", typeof(object).TypeHandle, 3), new Microsoft.JScript.JSLocalField("m_unit", typeof(double).TypeHandle, 4), new Microsoft.JScript.JSLocalField("m_hour", typeof(object).TypeHandle, 5), new Microsoft.JScript.JSLocalField("m_min", typeof(object).TypeHandle, 6), new Microsoft.JScript.JSLocalField("return value", typeof(object).TypeHandle, 7)}, false, false, "function GetNowTime(dte){\r\n   var c , d, s , m_unit , m_hour , m_min;\r\n   c = \":\";\r\n   if " +
                "( dte ){\r\n      d = new Date(dte);\r\n   }else{\r\n      d = new Date();\r\n   }\r\n   m_unit = 1" +
                "5;\r\n   m_hour = d.getHours();\r\n   m_min = d.getMinutes();\r\n   //単位時間に変換\r\n   m_min = " +
                "( m_min - ( m_min % m_unit )) + (( m_min % m_unit ) > ( Math.round( m_unit / 2 ) ) ?" +
                " m_unit : 0 );\r\n   //60ならHourを＋１\r\n   if ( m_min == 60 ){\r\n      m_hour++;\r\n " +
                "     m_min = 0;\r\n   }\r\n   s = \"\";\r\n   s += m_hour + c;\r\n   s += ( m_min < 10 ?" +
                " \"0\" + m_min : m_min );\r\n   return(s);\r\n}", null, engine);
        // The declared source reads the same event log path that GetShutdownDate reads and returns
        // its DateLastModified value.
        ShutdownDateFunction = Microsoft.JScript.FunctionDeclaration.JScriptFunctionDeclaration(typeof(PowerLogScope).TypeHandle, "GetShutdownDate", "GetShutdownDate", new string[0], new Microsoft.JScript.JSLocalField[] {new Microsoft.JScript.JSLocalField("fso", typeof(object).TypeHandle, 0), new Microsoft.JScript.JSLocalField("f", typeof(object).TypeHandle, 1), new Microsoft.JScript.JSLocalField("s", typeof(object).TypeHandle, 2), new Microsoft.JScript.JSLocalField("return value", typeof(object).TypeHandle, 3)}, false, false, "function GetShutdownDate()\r\n{\r\n   var fso, f, s ;\r\n   fso = new ActiveXObject(\"Scripting.FileS" +
                "ystemObject\");\r\n   f = fso.GetFile((Environment.GetEnvironmentVariable(\"SystemRoot\") || \"C:\\\\WINNT\") + \"\\\\system32\\\\config\\\\SysEvent.Evt\");\r\n " +
                "  s = f.DateLastModified;\r\n   return(s);\r\n}", null, engine);
        try
        {
            // The second argument true appends, so each run adds a row beneath the earlier ones
            // instead of replacing the file.
            stream = new StreamWriter("PcOnOffDate.csv", true, Encoding.GetEncoding("shift-jis"));
        }
        catch (System.Exception ex)
        {
            StartupError = Microsoft.JScript.Try.JScriptExceptionValue(ex, engine);
            System.Console.Error.WriteLine("error : can\'t open PcOnOffDate.csv.");
            // Exit status 1 marks the failure, and none of the date functions run.
            Environment.Exit(1);
        }
        // An empty string is falsy, so GetNowDate formats the current moment; the this object
        // passed in is not read by the helper.
        str_line1 = Microsoft.JScript.Convert.ToString(GetNowDate(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine, ""), true);
        str_line1 = Microsoft.JScript.Convert.ToString(str_line1, true) + "," + Microsoft.JScript.Convert.ToString(GetNowTime(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine, ""), true);
        // The returned modification date is truthy, so GetNowDate builds a Date from it rather
        // than using the present.
        str_line2 = Microsoft.JScript.Convert.ToString(GetNowDate(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine, GetShutdownDate(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine)), true);
        // GetShutdownDate is called again here, so the log file is looked up twice per run.
        str_line2 = Microsoft.JScript.Convert.ToString(str_line2, true) + "," + Microsoft.JScript.Convert.ToString(GetNowTime(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine, GetShutdownDate(((Microsoft.JScript.IActivationObject)engine.ScriptObjectStackTop()).GetDefaultThisObject(), engine)), true);
        stream.WriteLine(Microsoft.JScript.Convert.ToString(str_line1, true) + "," + Microsoft.JScript.Convert.ToString(str_line2, true));
        // Closing flushes the buffered row to disk; the writer is not reused after this.
        stream.Close();
        engine.PopScriptObject();
        return null;
    }
    /// <summary>
    /// Date helper in script semantics: any truthy dte becomes new Date(dte), and any falsy one
    /// gives the current moment.
    /// </summary>
    [Microsoft.JScript.JSFunctionAttribute(Microsoft.JScript.JSFunctionAttributeEnum.HasThisObject | Microsoft.JScript.JSFunctionAttributeEnum.HasEngine)]
    public static object GetNowDate(object @this, Microsoft.JScript.Vsa.VsaEngine engine, object dte)
    {
        Microsoft.JScript.DateObject date;
        object text;
        object empty;
        Microsoft.JScript.LateBinding getYear = new Microsoft.JScript.LateBinding("getYear");
        Microsoft.JScript.LateBinding getMonth = new Microsoft.JScript.LateBinding("getMonth");
        Microsoft.JScript.Plus monthPlus = new Microsoft.JScript.Plus();
        Microsoft.JScript.LateBinding getDate = new Microsoft.JScript.LateBinding("getDate");
        Microsoft.JScript.Plus dayPlus = new Microsoft.JScript.Plus();
        if (Microsoft.JScript.Convert.ToBoolean(dte, true))
        {
            date = Microsoft.JScript.GlobalObject.Date.CreateInstance(new object[] {dte});
        }
        else
        {
            date = Microsoft.JScript.GlobalObject.Date.CreateInstance(new object[0]);
        }
        empty = "";
        getYear.obj = date;
        // Adding to the empty string turns the whole chain into string concatenation, so the later
        // "+ 1" and day are appended as text.
        text = Microsoft.JScript.Plus.DoOp(Microsoft.JScript.Convert.ToString(empty, true), Microsoft.JScript.Convert.ToString(Microsoft.JScript.LateBinding.CallValue(date, getYear.GetNonMissingValue(), new object[0], false, false, engine), true) + "/");
        getMonth.obj = date;
        // getMonth is zero-based, so the numeric add of 1 happens before the string join; for
        // example month index 2 gives "3/".
        text = Microsoft.JScript.Plus.DoOp(Microsoft.JScript.Convert.ToString(text, true), Microsoft.JScript.Convert.ToString(monthPlus.EvaluatePlus(Microsoft.JScript.LateBinding.CallValue(date, getMonth.GetNonMissingValue(), new object[0], false, false, engine), 1), true) + "/");
        getDate.obj = date;
        // The day of month is appended without padding, so the 5th gives ".../5".
        return dayPlus.EvaluatePlus(text, Microsoft.JScript.LateBinding.CallValue(date, getDate.GetNonMissingValue(), new object[0], false, false, engine));
    }
    /// <summary>
    /// Returns "H:MM" rounded to a 15-minute step, with the hour not zero-padded.
    /// </summary>
    [Microsoft.JScript.JSFunctionAttribute(Microsoft.JScript.JSFunctionAttributeEnum.HasThisObject | Microsoft.JScript.JSFunctionAttributeEnum.HasEngine)]
    public static object GetNowTime(object @this, Microsoft.JScript.Vsa.VsaEngine engine, object dte)
    {
        string separator;
        Microsoft.JScript.DateObject date;
        object text;
        double unit;
        object hours, minutes;
        Microsoft.JScript.LateBinding getHours = new Microsoft.JScript.LateBinding("getHours");
        Microsoft.JScript.LateBinding getMinutes = new Microsoft.JScript.LateBinding("getMinutes");
        Microsoft.JScript.NumericBinary remainder = new Microsoft.JScript.NumericBinary(66);
        Microsoft.JScript.NumericBinary subtract = new Microsoft.JScript.NumericBinary(47);
        Microsoft.JScript.NumericBinary roundingRemainder = new Microsoft.JScript.NumericBinary(66);
        Microsoft.JScript.Relational greaterThan = new Microsoft.JScript.Relational(57);
        Microsoft.JScript.Plus roundPlus = new Microsoft.JScript.Plus();
        Microsoft.JScript.Equality equals = new Microsoft.JScript.Equality(53);
        Microsoft.JScript.PostOrPrefixOperator increment = new Microsoft.JScript.PostOrPrefixOperator(1);
        Microsoft.JScript.Relational lessThan = new Microsoft.JScript.Relational(58);
        Microsoft.JScript.Plus minutesPlus = new Microsoft.JScript.Plus();
        separator = ":";
        if (Microsoft.JScript.Convert.ToBoolean(dte, true))
        {
            date = Microsoft.JScript.GlobalObject.Date.CreateInstance(new object[] {dte});
        }
        else
        {
            date = Microsoft.JScript.GlobalObject.Date.CreateInstance(new object[0]);
        }
        // The step size; every minute value below is built from multiples of it.
        unit = 15;
        getHours.obj = date;
        hours = Microsoft.JScript.LateBinding.CallValue(date, getHours.GetNonMissingValue(), new object[0], false, false, engine);
        getMinutes.obj = date;
        minutes = Microsoft.JScript.LateBinding.CallValue(date, getMinutes.GetNonMissingValue(), new object[0], false, false, engine);
        // Rounds by remainder: 38 has remainder 8, which is not above round(7.5) = 8, so it
        // becomes 30; 39 has remainder 9, so it becomes 30 + 15 = 45. The result is always 0, 15,
        // 30, 45 or 60.
        minutes = roundPlus.EvaluatePlus(subtract.EvaluateNumericBinary(minutes, remainder.EvaluateNumericBinary(minutes, unit)), greaterThan.EvaluateRelational(roundingRemainder.EvaluateNumericBinary(minutes, unit), Microsoft.JScript.MathObject.round(unit / 2)) > 0 ? (object)unit : 0);
        // A minute value of 54 rounds to 60, which is carried into the hour here, so 10:54 yields
        // "11:00".
        if (equals.EvaluateEquality(minutes, 60))
        {
            object previousHours = hours;
            // This stands for m_hour++ in the source text; the copy is passed by reference and
            // hours takes the result.
            hours = increment.EvaluatePostOrPrefix(ref previousHours);
            minutes = 0;
        }
        text = "";
        text = Microsoft.JScript.Plus.DoOp(Microsoft.JScript.Convert.ToString(text, true), Microsoft.JScript.Convert.ToString(hours, true) + separator);
        // After rounding, only 0 is below 10, so the padding turns it into "00", as in "9:00".
        return minutesPlus.EvaluatePlus(text, lessThan.EvaluateRelational(minutes, 10) < 0 ? "0" + Microsoft.JScript.Convert.ToString(minutes, true) : minutes);
    }
    /// <summary>
    /// Reads the last-modified time of the system event log through the Scripting.FileSystemObject
    /// COM component and returns that value as is.
    /// </summary>
    [Microsoft.JScript.JSFunctionAttribute(Microsoft.JScript.JSFunctionAttributeEnum.HasThisObject | Microsoft.JScript.JSFunctionAttributeEnum.HasEngine)]
    public static object GetShutdownDate(object @this, Microsoft.JScript.Vsa.VsaEngine engine)
    {
        object fileSystem, file;
        Microsoft.JScript.LateBinding getFile = new Microsoft.JScript.LateBinding("GetFile");
        Microsoft.JScript.LateBinding dateLastModified = new Microsoft.JScript.LateBinding("DateLastModified");
        // Late-bound COM object, so GetFile and DateLastModified are resolved by name at call
        // time.
        fileSystem = Microsoft.JScript.GlobalObject.ActiveXObject.CreateInstance(new object[] {"Scripting.FileSystemObject"});
        getFile.obj = Microsoft.JScript.Convert.ToObject(fileSystem, engine);
        // The log lies under the Windows folder that SystemRoot names (C:\WINNT when it is unset). If
        // the file does not exist, GetFile throws and no row is written, but the stream has already
        // been opened.
        file = getFile.Call(new object[] {(Environment.GetEnvironmentVariable("SystemRoot") ?? "C:\\WINNT") + "\\system32\\config\\SysEvent.Evt"}, false, false, engine);
        dateLastModified.obj = Microsoft.JScript.Convert.ToObject(file, engine);
        // Returns the property's value without formatting; the caller passes it to the date
        // helpers as their dte.
        return dateLastModified.GetNonMissingValue();
    }
}

public class Launcher
{
    public static void Main(string[] args)
    {
        // Creates the engine and its global scope with references to the mscorlib,
        // System.Windows.Forms and System assemblies, which the script imports in Run depend on.
        Microsoft.JScript.GlobalScope scope = Microsoft.JScript.Vsa.VsaEngine.CreateEngineAndGetGlobalScope(true, new string[] {"mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", "System.Windows.Forms, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", "System, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"});
        // One Run call writes exactly one row, so each launch records one on/off pair.
        new PowerLogScope(scope).Run();
    }
}
