/*
 * Installs a package from a directory. ProcessRecord sets the working directory and swaps in a
 * file or default logger. It stores the caller's variables and the version variables in the shared
 * VariableStore. It then sets ComponentManager.Mod, loads the components, flags which ones to
 * install and runs the executor. Success is judged by comparing logged error counts before and
 * after execution. EndProcessing flushes the trace logger, and Dispose clears the component cache
 * and forces a garbage collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsLifecycle.Install, "Kifx")]
    public class InstallKifx : Cmdlet, IDisposable
    {
        [Parameter(Mandatory = false), Alias("c")]
        public string Components { get; set; }

        [Parameter]
        public SwitchParameter ContinueOnError { get; set; }

        [Parameter, Alias("d")]
        public SwitchParameter DebugLogging { get; set; }

        [Parameter, Alias("ll")]
        public string LogLocation { get; set; }

        [Parameter, Alias("ltc")]
        public SwitchParameter LogToConsole { get; set; }

        [Parameter, Alias("l")]
        public SwitchParameter LogToFile { get; set; }

        [Parameter(Mandatory = false), Alias("m")]
        public Package.InstallMod Mod { get; set; }

        [Parameter(ValueFromPipeline = true, Position = 0, Mandatory = true)]
        [Alias("p", "PackagePath")]
        public string InstallRootDirectory { get; set; }

        [Parameter(Mandatory = false), Alias("v")]
        public VariableStore.VariableCollection Variables { get; set; }

        public void Dispose()
        {
            Runtime.ComponentManager.ClearCache();
            GC.Collect();
        }

        protected override void EndProcessing()
        {
            // Only an InstallTrace logger is flushed; other logger types are left as they are.
            if (Logging.Log.Logger is Logging.InstallTrace)
            {
                (Logging.Log.Logger as Logging.InstallTrace).Flush();
            }
        }

        protected override void ProcessRecord()
        {
            K2Logo.WriteToConsole();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            Init.InstallChecker();

            // A path to an existing file, or one ending in .kifx or .zip (case-sensitive), is
            // reduced to its folder, so C:\pkg\setup.kifx becomes C:\pkg.
            if (File.Exists(InstallRootDirectory) || InstallRootDirectory.EndsWith(".kifx") || InstallRootDirectory.EndsWith(".zip"))
                InstallRootDirectory = Path.GetDirectoryName(InstallRootDirectory);

            // This sets the process-wide current directory, which later relative paths resolve
            // against.
            Environment.CurrentDirectory = InstallRootDirectory;
            if (LogToFile)
            {
                if (string.IsNullOrEmpty(LogLocation))
                {
                    // The default log location is the parent of the install folder, so C:\pkg
                    // gives C:\.
                    LogLocation = Path.GetDirectoryName(InstallRootDirectory);
                }
                Logging.Log.ReInstantiate(new Logging.InstallTrace(LogLocation));
            }
            else
            {
                Init.Logging();
            }

            Logging.Log.LogToConsole = LogToConsole;
            Logging.Log.DebugLogging = DebugLogging;

            //Size of errors before install.

            var startErrors = Logging.Log.Logger.LoggedErrors;
            try
            {
                if (Variables != null)
                {
                    Logging.Log.Write("Update variables");
                    VariableStore.Store.Update(Variables);
                }
                else
                {
                    Logging.Log.Write("No variables given");
                }

                // This runs after the caller's variables are stored, so these system values are
                // written last.
                SetSystemVariables();

                // Mod is assigned before the components are loaded, and selection then walks the
                // loaded component list.
                Runtime.ComponentManager.Mod = Mod;
                Runtime.ComponentManager.LoadComponentsFromDirectory(InstallRootDirectory);

                SelectComponentsFromInput(Components);

                Settings.BreakOnError = !ContinueOnError;

                Runtime.Executor.Execute();

                // Errors logged during execution count as a failure even when nothing throws; the
                // message joins every logged error, one per line.
                if (((Logging.Log.Logger.LoggedErrors.Count > startErrors.Count)))
                {
                    throw new Exception(string.Format("Install failed: \n\n{0}", string.Join("\n", Logging.Log.Logger.LoggedErrors)));
                }

                Logging.Log.WriteImportant(string.Format("Install completed in {0}s", stopWatch.Elapsed.TotalSeconds), ConsoleColor.Green);

            }
            catch (Exception ex)
            {
                Logging.Log.WriteError(string.Format("Error installing KIFX: {0}", ex));
                Logging.Log.WriteError(ex.StackTrace);
                // The exception is logged and rethrown, so the cmdlet still fails; the finally
                // block resets progress and finishes the log in both outcomes.
                throw;
            }
            finally
            {
                Package.ProgressCounter.Reset();
                Logging.Log.Finish();
            }
        }

        private static void SelectComponentsFromInput(string components)
        {
            //Remove all flaggings
            foreach (var comp in Runtime.ComponentManager.InstallPackageComponents)
            {
                // Every component is reset to None first, so only the flags set below take effect.
                comp.ComponentAction = Package.Components.ComponentAction.None;
            }

            // Only a null list selects every component whose dependencies are met; an empty string
            // splits to one empty ID that matches nothing, so nothing is flagged.
            if (components == null)
            {
                Logging.Log.Write("No components given flag all.");
                foreach (var comp in Runtime.ComponentManager.InstallPackageComponents)
                {
                    if (comp.DependenciesMet)
                        comp.ComponentAction = Package.Components.ComponentAction.Install;
                }
            }
            else
            {
                Logging.Log.Write(string.Format("Flagging comps to install: {0}", components));
                // IDs are matched ignoring case and unknown IDs are skipped; spaces are kept, so
                // "A, B" looks for " B" and flags only A.
                foreach (var comp in components.Split(','))
                {
                    var component = Runtime.ComponentManager.InstallPackageComponents.FirstOrDefault(c => c.ID.Equals(comp, StringComparison.InvariantCultureIgnoreCase));
                    if (component != null)
                    {
                        component.ComponentAction = Package.Components.ComponentAction.Install;
                        // Child and parent component states are updated from each chosen
                        // component.
                        Runtime.ComponentManager.SetChildComponentState(component);
                        Runtime.ComponentManager.SetParentComponentState(component);
                    }
                }
            }
        }

        private void SetSystemVariables()
        {
            //Versioning variables
            VariableStore.Store.SetVariable("[BP_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion, VariableStore.VariableType.System);
            VariableStore.Store.SetVariable("[SF_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion, VariableStore.VariableType.System);
            VariableStore.Store.SetVariable("[SP_DB_VERSION]", VersionData.ThisRelease.AppVersion, VariableStore.VariableType.System);
            VariableStore.Store.SetVariable("[PRODUCTVERSION]", VersionData.ThisRelease.InternalVersion, VariableStore.VariableType.System);
            VariableStore.Store.SetVariableIfEmtpy("[EXECUTION_TYPE]", "Install", VariableStore.VariableType.System);
        }
    }
}
