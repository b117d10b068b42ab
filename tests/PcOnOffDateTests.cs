using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using Xunit;

public class PcOnOffDateTests
{
    /// <summary>
    /// The old framework assembly name is resolved to the running runtime's mscorlib, as noted in
    /// VsaEngine.
    /// </summary>
    private static readonly GlobalScope Scope = VsaEngine.CreateEngineAndGetGlobalScope(true, new string[] {"mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"});

    [Fact]
    public void DateIsUnpaddedWithOneBasedMonth()
    {
        // March 7 gives "2024/3/7": getMonth's 2 plus one, and no zero padding on the month or
        // day.
        Assert.Equal("2024/3/7", PowerLogScope.GetNowDate(Scope, Scope.engine, new DateTime(2024, 3, 7, 10, 54, 0)));
    }

    // A remainder of 8 minutes rounds down and 9 rounds up; 60 carries into the hour; a lone 0 is padded.
    [Theory]
    [InlineData(10, 38, "10:30")]
    [InlineData(10, 39, "10:45")]
    [InlineData(10, 54, "11:00")]
    [InlineData(9, 7, "9:00")]
    public void TimeIsRoundedToQuarterHours(int hour, int minute, string expected)
    {
        Assert.Equal(expected, PowerLogScope.GetNowTime(Scope, Scope.engine, new DateTime(2024, 3, 7, hour, minute, 0)));
    }

    // Runs the built program and returns its exit code and standard error.
    private static (int ExitCode, string Error) Start(string folder, string fsoRoot, string systemRoot = null)
    {
        // The program reads and writes PcOnOffDate.csv in its working directory, so each test gets
        // its own folder.
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PcOnOffDate.exe") + "\"")
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardError = true
        };
        start.EnvironmentVariables["FSO_ROOT"] = fsoRoot;
        if (systemRoot != null)
        {
            start.EnvironmentVariables["SystemRoot"] = systemRoot;
        }
        using (Process process = Process.Start(start))
        {
            // Standard error is read to the end before WaitForExit, so a full pipe cannot block
            // the child while the test waits for it.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, error);
        }
    }

    private static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void EachRunAppendsSwitchOnAndSwitchOffRow()
    {
        string folder = NewFolder();
        string config = Directory.CreateDirectory(Path.Combine(folder, "root", "WINNT", "system32", "config")).FullName;
        string eventLog = Path.Combine(config, "SysEvent.Evt");
        File.WriteAllText(eventLog, "");
        // The modified time 10:54 rounds to the 11:00 that the row pattern expects in its last
        // field.
        File.SetLastWriteTime(eventLog, new DateTime(2024, 3, 7, 10, 54, 0));

        Assert.Equal(0, Start(folder, Path.Combine(folder, "root")).ExitCode);
        // The second run is on a system whose Windows folder is C:\Windows.
        Directory.Move(Path.Combine(folder, "root", "WINNT"), Path.Combine(folder, "root", "Windows"));
        Assert.Equal(0, Start(folder, Path.Combine(folder, "root"), "C:\\Windows").ExitCode);

        string[] rows = File.ReadAllLines(Path.Combine(folder, "PcOnOffDate.csv"), Encoding.GetEncoding("shift-jis"));
        Assert.Equal(2, rows.Length);
        foreach (string row in rows)
        {
            // The current time is not fixed, so only the quarter-hour minutes of the second field
            // are checked.
            Assert.Matches("^" + DateTime.Now.ToString("yyyy/M/d", CultureInfo.InvariantCulture) + @",\d+:(00|15|30|45),2024/3/7,11:00$", row);
        }
    }

    [Fact]
    public void UnopenableCsvExitsWithError()
    {
        string folder = NewFolder();
        // A directory with the CSV's name makes opening the file fail.
        Directory.CreateDirectory(Path.Combine(folder, "PcOnOffDate.csv"));

        var run = Start(folder, folder);

        Assert.Equal(1, run.ExitCode);
        Assert.Contains("error : can't open PcOnOffDate.csv.", run.Error);
    }
}
