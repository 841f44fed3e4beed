/*
 * Sets up the installer runtime at application start, then either runs a headless update when a
 * silent switch is passed or hides the console and leaves the window-based flow to run.
 * Instantiate chooses a writable log folder, starts logging and install checking, and records the
 * installed release. The silent path checks that release against this update, loads the packages
 * next to the executable, and obtains the service account password without prompting. It then runs
 * every component marked for install and ends the process with an exit code that reflects whether
 * any error was logged.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using SourceCode.Install;
using SourceCode.Install.Logging;
using SourceCode.Install.IO;
using SourceCode.Install.Windows;
using IOPath = System.IO.Path;
using SourceCode.Install.Windows.InstallChecking;
using System.IO;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Runtime;
using SourceCode.Install.VariableStore;
using Update.Popups;

namespace Update
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Shapes;

    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Instantiate runs before the arguments are read, because the silent checks below use the
        /// log and VersionData that it sets up.
        /// </summary>
        void App_OnStartup(object sender, StartupEventArgs e)
        {
            Instantiate();

            var silentMode = false;
            // Matching is exact and case-sensitive, so only "-s" or "/s" turns on silent mode and
            // "-S" or "--s" do not.
            for (var i = 0; i != e.Args.Length; ++i)
            {
                if (e.Args[i].Equals("-s") || e.Args[i].Equals("/s"))
                {
                    silentMode = true;
                    break;
                }
            }

            if (silentMode)
            {
                // A null installed release is treated as a version that this update does not
                // support, and nothing is applied.
                if (VersionData.InstalledRelease == null)
                {
                    Log.WriteError(string.Format("{0} does not support updating your version of CALRELIO.", VersionData.ThisRelease.DisplayName));
                }

                else if (!VersionData.CanUpdate(VersionData.InstalledRelease, true))
                {
                    Log.WriteError(string.Format("CALRELIO ({0}) detected, cannot apply the update to this version of CALRELIO.", VersionData.InstalledRelease));
                }

                else
                {
                    DoSilentUpdate();
                }

                // The process ends here, so no window is shown in silent mode; any error logged
                // during the checks or the update gives exit code 1, otherwise 0.
                Environment.Exit(Log.HasLoggedError ? 1 : 0);
            }
            else
            {
                ConsoleManager.Hide(); // Hide the Console
            }
        }

        private static void Instantiate()
        {
            string logDir;
            // A uniquely named temporary file is created and deleted to prove the working
            // directory is writable; any failure switches logging to a folder under the user temp
            // path.
            try
            {
                //Ensure we can write to the Working directory
                var testFileName = IOPath.Combine(Environment.CurrentDirectory, Guid.NewGuid() + ".tmp");


                using (File.Create(testFileName))
                {
                }

                IOHelper.DeleteFile(testFileName, false, true);

                logDir = Environment.CurrentDirectory;
            }
            catch (Exception)
            {
                logDir = IOPath.Combine(IOPath.GetTempPath(), "CALRELIO Setup Log");
            }

            Log.Instantiate(new InstallTrace(logDir, "", true));
            InstallCheckingService.Instantiate(new InstallChecker());
            IOHelper.BackupLevel = BackupLevel.Mandatory;
            Settings.RetryableExecutionEnabled = false;
            // The installed release is captured before any component runs, so later code can still
            // see the version that was present before the update.
            VersionData.PreviousInstalled = VersionData.InstalledRelease;
        }

        private static void DoSilentUpdate()
        {
            Log.LogToConsole = true;
            Log.Write("Start applying patches");

            var packages = Update.MainWindow.Load(DefaultFolderPaths.CurrentAssemblyDirectory);
            Update.MainWindow.GetVariables(DefaultFolderPaths.GetHostServerConnectionString());

            // This turns retryable execution back on after Instantiate switched it off, so only
            // the component runs below use retries.
            DoPrePatchStartActions();

            if (Helper.ServiceAccountPasswordRequired(packages))
            {
                // With no owner and promptIfInvalid false, no dialog appears; the password is
                // stored only if the one in the host server arguments is valid.
                Helper.GetServiceAccountPassword(null, false);
            }


            foreach (var package in packages)
            {
                // Components whose action is not Install are skipped, but DoPostConfiguration
                // still runs for each package.
                foreach (var componentControl in package.Components.Where(c => c.ComponentAction == ComponentAction.Install))
                {
                    Log.Write(string.Format("Running component: {0}", componentControl.DisplayName));
                    componentControl.Execute(true);
                }

                package.DoPostConfiguration();
            }

            Executor.UpdateHistory("");
        }

        public static void DoPrePatchStartActions()
        {
            Settings.RetryableExecutionEnabled = true;
        }
    }
}
