/*
 * Starts Front.exe twice under Mono and checks, by window names read through xdotool, that the
 * second start opens no sign-in window, shows a message box and exits once OK is pressed, while
 * the first keeps running. Both start and xdotool launch child processes without the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Front.utils;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// Program.Main, with Front.exe started under Mono on the test's display (xvfb-run) and its
    /// windows looked up with xdotool.
    /// </summary>
    [Collection("WinForms")]
    public class ProgramTests
    {
        [Fact]
        public void SecondStartSaysSoAndEndsWithoutASignInOfItsOwn()
        {
            string login = UserConfig.langRes.GetString("LoginForm_Title");
            using (Process first = start())
            {
                try
                {
                    // The first instance must show exactly one sign-in window before the second
                    // starts, so the later count has a baseline.
                    MainFormTests.WaitFor(() => shown().Count(n => n == login) == 1);
                    using (Process second = start())
                    {
                        // Its message box (Application_Running_Now) is closed with its OK button.
                        MainFormTests.WaitFor(() => xdotool("search --onlyvisible --name ^OK$").Length > 0);
                        // Still one sign-in window, so the second start added none.
                        Assert.Equal(1, shown().Count(n => n == login));
                        // %1 is the first window the search found; Return presses its OK button.
                        xdotool("search --onlyvisible --name ^OK$ key --window %1 Return");
                        Assert.True(second.WaitForExit(20000));
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // In finally, so the first instance is ended even when an assertion fails.
                    first.Kill();
                }
            }
        }

        private static Process start()
        {
            // The build's Front.exe, not the test host's shadow copy of it.
            string exe = new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath;
            // The path is quoted so that a path with spaces reaches mono as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = Path.GetDirectoryName(exe);
            return Process.Start(info);
        }

        /// <summary>The names of the windows on the screen.</summary>
        private static string[] shown()
        {
            // The name pattern "." matches any window, and %@ runs getwindowname on each one
            // found, printing one name per line.
            return xdotool("search --onlyvisible --name . getwindowname %@").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string xdotool(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.StandardOutputEncoding = System.Text.Encoding.UTF8;
            using (Process p = Process.Start(info))
            {
                // Output is read to its end before waiting, so a full pipe cannot stall xdotool.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
