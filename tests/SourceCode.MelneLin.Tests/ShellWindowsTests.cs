using System;
using System.Diagnostics;
using Xunit;

namespace SourceCode.MelneLin.Tests
{
    /// <summary>
    /// The studio shell's windows, shown by this assembly as its own program (Program.cs): under the display the
    /// tests run on, else under a virtual one from xvfb-run.
    /// </summary>
    public class ShellWindowsTests
    {
        private static string[] Show(string mode)
        {
            string program = typeof(Program).Assembly.Location;
            bool display = !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("DISPLAY"));
            var start = new ProcessStartInfo(display ? "mono" : "xvfb-run", (display ? "" : "-a -n " + new Random().Next(100, 900) + " mono ") + "\"" + program + "\" " + mode)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                bool exited = process.WaitForExit(120000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, "The window did not close.");
                Assert.True(process.ExitCode == 0, errors.Result);
                return output.Result.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void TheApplicationManagerServesTheShellsStatusBarAndTheme()
        {
            Assert.Equal(new[] { "status Project saved", "theme 3", "removed True" }, Show("manager"));
        }
    }
}
