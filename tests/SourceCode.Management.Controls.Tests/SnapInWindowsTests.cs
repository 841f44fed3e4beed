using System;
using System.Diagnostics;
using Xunit;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The snap-in's windows, shown by this assembly as its own program (Program.cs): under the
    /// display the tests run on, else under a virtual one from xvfb-run.
    /// </summary>
    public class SnapInWindowsTests
    {
        internal static string[] Show(string mode)
        {
            string program = typeof(Program).Assembly.Location;
            // xvfb-run -a takes the first free display from the number given: a display of a run
            // that is still closing can otherwise be taken twice.
            bool display = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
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
        public void TheWizardHostStepsThroughItsPagesOnlyPastValidPagesAndClosesOnFinish()
        {
            Assert.Equal(new[]
            {
                // Sized to the widest and the tallest page.
                "size 520x444",
                "title Add Server - Server",
                "buttons False True False",
                "empty name: on Add Server - Server",
                "named: on Add Server - Display name, left page deactivated 1",
                "buttons True False True",
                "back: on Add Server - Server, activations 2",
                "finished: visible False"
            }, Show("wizard"));
        }

        [Fact]
        public void TheDialogHostSavesItsContentOnlyOnceItValidates()
        {
            Assert.Equal(new[]
            {
                "empty: result None, saved nothing, open True",
                "filled: result OK, saved 5555",
                "closed: OK, True"
            }, Show("dialog"));
        }
    }
}
