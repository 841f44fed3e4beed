using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SourceCode.MelneLin.Tests
{
    /// <summary>
    /// The studio started through its start (MelneLin.exe's Program.Start), by this assembly as its own program
    /// (Program.cs): under the display the tests run on, else under a virtual one from xvfb-run.
    /// </summary>
    public class ShellWindowsTests
    {
        private static string[] Show(string mode)
        {
            string program = typeof(Program).Assembly.Location;
            bool display = !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("DISPLAY"));
            // The studio writes its profile and exception log under the user's folders: a folder of this run's own.
            string home = Path.Combine(Path.GetTempPath(), "melnelin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            var start = new ProcessStartInfo(display ? "mono" : "xvfb-run", (display ? "" : "-a -n " + new Random().Next(100, 900) + " mono ") + "\"" + program + "\" " + mode)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                // The studio starts in its own folder, where its configuration names its designer configuration.
                WorkingDirectory = Path.GetDirectoryName(program)
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_DATA_HOME"] = home;
            try
            {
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
            finally
            {
                // Its folders are named with backslashes, which are no separators here: they stand beside the home folder.
                foreach (string entry in Directory.GetFileSystemEntries(Path.GetTempPath()).Where(e => Path.GetFileName(e).StartsWith(Path.GetFileName(home))))
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true);
                    else File.Delete(entry);
                }
            }
        }

        [Fact]
        public void TheStartRegistersEachServiceAndBuildsTheMainWindow()
        {
            Assert.Equal(new[]
            {
                "IExceptionManager K2ExceptionManager",
                "IStatusStrip K2StatusStrip",
                "IK2Environment K2Environment",
                "IPanelHost K2Host",
                "IToolBoxContainer K2ToolBoxContainer",
                "IRibbon K2Ribbon",
                "IToolboxService K2Toolbox",
                "ISolutionExplorer K2SolutionExplorer",
                "IObjectBrowserService ObjectBrowserService",
                "IEnvironmentLibraryService EnvironmentLibraryService",
                "IGuidePanel K2GuidePanel",
                // Under Mono: the options page of the application menu reads the installed frameworks from the Windows
                // registry, and the object browser's tree is a WPF control.
                "IAppicationFileMenu none",
                "IObjectBrowser none",
                "tab Home: Project, Clipboard, Help",
                "quick access Enviroment Save Text, Enviroment Deploy Text, Enviroment Undo Text, Enviroment Redo Text",
                "home New True, Cut False",
                "References clicked by its ribbon button True",
                "pages K2 Solution Explorer Titel",
                "status Project saved",
                "theme 3"
            }, Show("studio"));
        }
    }
}
