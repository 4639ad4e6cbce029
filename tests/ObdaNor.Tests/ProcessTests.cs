using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ObdaNor.Tests
{
    /// <summary>ObdaNor.exe started as its own process, as the README's start command does.</summary>
    public class ProcessTests
    {
        static Process Start(string log)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "ObdaNor.exe");
            info.UseShellExecute = false;
            // ObdaNor.exe is looked for next to the assembly that holds MainForm.
            info.WorkingDirectory = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            info.EnvironmentVariables["STUB_LOG"] = log;
            // The child inherits this process's environment, so values a Rig left behind are
            // cleared.
            info.EnvironmentVariables["STUB_PEN"] = "";
            info.EnvironmentVariables["STUB_FLASH"] = "";
            info.EnvironmentVariables["STUB_WINDOWS"] = "";
            info.EnvironmentVariables["STUB_NODEVICE"] = "";
            // A fixed locale keeps the program's texts the same on every machine.
            info.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            return Process.Start(info);
        }

        static bool Logged(string log, string line, int ms = 20000)
        {
            // Polls every 100 ms; the log may not exist yet.
            for (int waited = 0; waited < ms; waited += 100)
            {
                if (File.Exists(log) && File.ReadAllLines(log).Contains(line))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        static string Run(string program, string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void TrayExitEndsTheProgramAndReleasesTheHotKey()
        {
            string log = Path.GetTempFileName();
            using (Process tray = Process.Start(new ProcessStartInfo("trayer", "--edge bottom --align right --widthtype request --height 24") { UseShellExecute = false }))
            using (Process program = Start(log))
            {
                try
                {
                    // The hot key shows the program is up. In Win32 terms mod 2 is Control and vk
                    // 81 is Q.
                    Assert.True(Logged(log, "RegisterHotKey id=111 mod=2 vk=81"));
                    // Right-click the icon at the right end of the tray once it sits there, then
                    // choose the menu's last item, Exit, with the keyboard.
                    string[] geometry = null;
                    // Reads the last KEY=n line of xdotool's shell output, 0 when absent.
                    Func<string, int> value = key => int.Parse(geometry.LastOrDefault(l => l.StartsWith(key + "="))?.Substring(key.Length + 1) ?? "0");
                    // Under 20 pixels wide the tray holds no icon yet.
                    for (int waited = 0; waited < 10000 && (geometry == null || value("WIDTH") < 20); waited += 250)
                    {
                        Thread.Sleep(250);
                        geometry = Run("xdotool", "search --class trayer getwindowgeometry --shell %@").Split('\n');
                    }
                    // 12 pixels in from the tray's right end, at its vertical middle.
                    Run("xdotool", string.Format("mousemove {0} {1} click 3", value("X") + value("WIDTH") - 12, value("Y") + value("HEIGHT") / 2));
                    Thread.Sleep(1000);
                    Run("xdotool", "key Up");
                    Thread.Sleep(300);
                    Run("xdotool", "key Return");
                    Assert.True(program.WaitForExit(20000));
                    Assert.Contains("UnregisterHotKey id=111", File.ReadAllLines(log));
                }
                finally
                {
                    // The program is killed if the test failed, so no process outlives it.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                    tray.Kill();
                }
            }
        }
    }
}
