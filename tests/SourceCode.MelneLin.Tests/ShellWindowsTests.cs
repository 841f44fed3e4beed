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
            // As the README starts it: Windows paths with backslashes stay as they are.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(start.WorkingDirectory, "registry");
            start.EnvironmentVariables["MSBuildExtensionsPath"] = Path.Combine(start.WorkingDirectory, "MSBuild");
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
                Directory.Delete(home, true);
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
                "IAppicationFileMenu K2ApplicationMenu",
                // Under Mono the object browser's tree is a WPF control.
                "IObjectBrowser none",
                "tab Home: Project, Clipboard, Help",
                "quick access Enviroment Save Text, Enviroment Deploy Text, Enviroment Undo Text, Enviroment Redo Text",
                "home New True, Cut False",
                "References clicked by its ribbon button True",
                "pages K2 Solution Explorer Titel",
                "zoom 50%, + inside True",
                "status Project saved",
                "theme 3"
            }, Show("studio"));
        }

        [Fact]
        public void AClickOnTheRibbonsNewOpensTheNewItemDialogWhoseProjectShowsInTheSolutionExplorer()
        {
            // The studio takes a Windows location only; under Mono one on a drive stands in the studio's folder.
            string folder = Guid.NewGuid().ToString("N");
            string studio = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            try
            {
                Assert.Equal(new[] { "new item dialog New: Enviroment K2 Prj", "solution explorer Invoices" }, Show("new " + folder));
                Assert.Contains("<TargetFrameworkVersion>v4.0</TargetFrameworkVersion>", File.ReadAllText(Path.Combine(studio, "C:", folder, "Invoices", "Invoices.k2proj")));
            }
            finally
            {
                // Mono also leaves folders named after each step of the path, backslashes and all.
                foreach (string made in Directory.GetDirectories(studio, "C:*"))
                    Directory.Delete(made, true);
            }
        }

        [Fact]
        public void AZoomSetOnTheZoomControlShowsThatZoom()
        {
            Assert.Equal(new[] { "190 shows 190%", "95 shows 95%" }, Show("zoom"));
        }

        [Fact]
        public void ACategoryPanelFilledOverTwoPagesExpandsToShowEveryButton()
        {
            // The header and both buttons.
            Assert.Equal(new[] { "expanded rows 3" }, Show("toolbox"));
        }

        [Fact]
        public void AClickOnTheRibbonsOpenGivesTheStudiosMessageForAFileThatIsNoProject()
        {
            Assert.Equal(new[] { "open-file dialog", "message App Mngr Main Form Text: Appmngr Msg Incorrect Prj File" }, Show("open"));
        }

        [Fact]
        public void AClickOnTheApplicationButtonOpensTheMenuWhoseOptionsShowTheFrameworkAndTheHomeTabClosesIt()
        {
            Assert.Equal(new[] { "application menu ctlRecentItems", "options .NETFramework 4.0", "application menu closed, the ribbon shows Home" }, Show("menu"));
        }
    }
}
