/*
 * Drives an install run: it prepares the log and package state, validates every component
 * scheduled for action, runs each one, then finalizes the machine. Execute calls BeforeExecute,
 * then PrepareComponent and ExecuteComponent for each component whose action is not None, then
 * AfterExecute. All of these share static state in ComponentManager, Store, VersionData, Execution
 * and Log. Progress reaches subscribers through two static events, whose handlers are tracked in
 * lists so they can all be detached at once. A TerminateInstallException from any component stops
 * the loop, saves install state for the failed target and is rethrown.
 */
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.IIS;
using SourceCode.Install.Package.Actions.Windows;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DBQuery = SourceCode.Install.SQL.DBQuery;
using DBQueryResultRow = SourceCode.Install.SQL.DBQueryResultRow;
using ZipString = SourceCode.Install.IO.ZipString;

namespace SourceCode.Install.Runtime
{
    public static class Executor
    {
        /// <summary>
        /// Outcome of one component run, reported through OnComponentProgress. InProgress is the
        /// default for intermediate messages, and Exception marks a run that threw rather than one
        /// that only logged errors.
        /// </summary>
        public enum ComponentState
        {
            Passed,
            Warnings,
            Errors,
            Exception,
            InProgress
        }

        /// <summary>
        /// Each list mirrors the handlers attached to its private event, so the Clear methods can
        /// detach every subscriber without the caller holding references to them.
        /// </summary>
        private static List<ExecutorStatusEventHandler> _executorStatusDelegates = new List<ExecutorStatusEventHandler>();
        private static List<ConfigComponentEventHandler> _progressDelegates = new List<ConfigComponentEventHandler>();

        /// <summary>
        /// The types of deployment targets that can be skipped during reconfigure
        /// </summary>
        public static List<Type> SkippedReconfigureTypes = new List<Type>()
        {
            typeof(Package.Actions.InstallFile),
            typeof(Package.Actions.IO.InstallFolder)
        };

        #region Delegates / Events

        public delegate void ExecutionMethod();

        public delegate void ConfigComponentEventHandler(ComponentEventArgs args);
        /// <summary>
        /// The custom accessors forward to the private event and also record the handler in
        /// _progressDelegates, so ClearProgressEvents can later remove it.
        /// </summary>
        public static event ConfigComponentEventHandler OnComponentProgress
        {
            add
            {
                _onComponentProgress += value;
                _progressDelegates.Add(value);
            }
            remove
            {
                _onComponentProgress -= value;
                _progressDelegates.Remove(value);
            }
        }

        public static void ClearProgressEvents()
        {
            // Each handler is unsubscribed once per recorded entry, so a handler added twice is
            // removed twice before the list is emptied.
            foreach (ConfigComponentEventHandler progressHandler in _progressDelegates)
            {
                _onComponentProgress -= progressHandler;
            }
            _progressDelegates.Clear();
        }

        private static event ConfigComponentEventHandler _onComponentProgress;

        public delegate void ExecutorStatusEventHandler(ExecutorStatusEventArgs args);
        /// <summary>
        /// Same pattern as OnComponentProgress: the private event carries the invocation, while
        /// _executorStatusDelegates lets ClearExecutorStatusEvents detach everything.
        /// </summary>
        public static event ExecutorStatusEventHandler OnExecutorStatus
        {
            add
            {
                _onExecutorStatus += value;
                _executorStatusDelegates.Add(value);
            }
            remove
            {
                _onExecutorStatus -= value;
                _executorStatusDelegates.Remove(value);
            }
        }

        public static void ClearExecutorStatusEvents()
        {
            foreach (ExecutorStatusEventHandler executorStatusHandler in _executorStatusDelegates)
            {
                _onExecutorStatus -= executorStatusHandler;
            }
            _executorStatusDelegates.Clear();
        }

        private static event ExecutorStatusEventHandler _onExecutorStatus;

        /// <summary>
        /// Detaches all status and progress subscribers, leaving both private events null so later
        /// messages reach only the log.
        /// </summary>
        public static void ClearEvents()
        {
            ClearExecutorStatusEvents();
            ClearProgressEvents();
        }

        #endregion Delegates / Events

        public static void Execute()
        {
            try
            {
                // A failed pre-execution throws a plain Exception, which the catch below does not
                // handle, so no install state is saved in that case.
                if (!BeforeExecute())
                    throw new Exception("Unable to execute install, pre-execution could not be completed successfully.");

                // Each component is prepared and run in package order before the next one starts.
                // ExecuteComponent catches ordinary exceptions, so one failing component does not
                // stop the loop, and its returned state is not used here.
                foreach (Component component in ComponentManager.InstallPackageComponents.Where(c => c.ComponentAction != ComponentAction.None))
                {
                    PrepareComponent(component);
                    ExecuteComponent(component);
                }
                // Only reached when every component finishes without a termination request; a
                // TerminateInstallException skips finalization entirely.
                AfterExecute();
            }
            catch (TerminateInstallException ex)
            { // If target requested install to shut down, terminate install w/o ensuring installation
                Execution.SaveInstallState(ex.FailedTarget);
                Log.WriteError($"Unable to complete install, termination exception thrown: {ex.Message}");
                throw;
            }
        }

        private static bool BeforeExecute()
        {
            // EnsureLog must come first, because every later step writes through Log and would
            // fail with no logger set.
            EnsureLog();
            ShowStatusMessage("Prepare Execution");
            StampHistory();
            // Children take their parent's action before validation, so a child switched on
            // through its parent is included in the prerequisite check below.
            LinkParentAndChildInstallAction();
            // Captures the installed release before any component changes it;
            // UpdateSystemUpdateHistory later records this value as the version that was patched.
            VersionData.PreviousInstalled = VersionData.InstalledRelease;
            ShowStatusMessage("Initialize File Repository");
            RepositoryHelper.InitializeFileRepository();
            //only during INSTALL allow for retries - upgrades will not be retryable
            Settings.RetryableExecutionEnabled = true;
            // The result is the only thing that can make BeforeExecute fail; history stamping and
            // repository setup report nothing back here.
            return ValidateComponentPrereqsAndValidators();
        }

        private static void EnsureLog()
        {
            // Falls back to console logging only when nothing has configured a logger yet, so an
            // existing InstallTrace logger is kept.
            if (Log.Logger == null)
            {
                Log.Instantiate(new ConsoleLogger());
            }
        }

        /// <summary>
        /// Remove the upgrade-only flag from the product components, so deprecated components can be installed.
        /// </summary>
        public static void FlagComponentsAsNotUpgradeOnly()
        {
            try
            {
                // The config file is rewritten at most once: the first component with unmet
                // dependencies triggers the edit, and the break stops further passes.
                foreach (var component in ComponentManager.InstallPackageComponents.ToList())
                {
                    if (!component.DependenciesMet)
                    {
                        string productConfigPath = Path.Combine(DefaultFolderPaths.InstallDir, @"Setup\Product.config");
                        var productConfig = new XmlDocument();
                        productConfig.Load(productConfigPath);
                        var components = productConfig.DocumentElement.SelectNodes(@"product/components/component");
                        // Strips the upgradeOnlyComponent attribute from each matched component
                        // node; nodes without it are left as they are.
                        foreach (XmlNode node in components)
                        {
                            var upgradeOnly = node.Attributes["upgradeOnlyComponent"];
                            if (upgradeOnly != null)
                            {
                                node.Attributes.Remove(upgradeOnly);
                            }
                        }

                        productConfig.Save(productConfigPath);

                        // Done
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or unreadable Product.config, is only logged, so
                // the caller continues with the flags unchanged.
                Log.Write($"Could not enable install of deprecated components: {ex}");
            }
        }

        private static ComponentState ExecuteComponent(Component component)
        {
            ShowComponentMessage(component, $"Starting {component.DisplayName}");
            // Later checks override earlier ones, so a run that logs both warnings and errors ends
            // as Errors, and an unsuccessful Execute result forces Errors even when nothing was
            // logged.
            ComponentState state = ComponentState.Passed;
            if (component != null)
            {
                try
                {
                    var warnings = Log.Logger.LoggedWarnings;
                    var errors = Log.Logger.LoggedErrors;

                    var executed = component.Execute();

                    if (Log.Logger.LoggedWarnings.Count > warnings.Count)
                        state = ComponentState.Warnings;

                    if (Log.Logger.LoggedErrors.Count > errors.Count)
                        state = ComponentState.Errors;

                    if (!executed)
                    {
                        Log.WriteError($"Component did not execute successfully: {component.DisplayName}");
                        state = ComponentState.Errors;
                    }
                }
                catch (TerminateInstallException ex)
                {
                    // The state is set before rethrowing, but this method's final progress message
                    // is skipped because the exception leaves the method.
                    state = ComponentState.Exception; // Mark component as failed when termination is expected
                    Log.WriteError($"Blocking execution exception occurred, install cannot continue: {ex.Message}");
                    throw;
                }
                catch (Exception ex)
                {
                    // Ordinary exceptions are swallowed after logging, so the install continues
                    // with the next component and the state reported below is Exception.
                    state = ComponentState.Exception;
                    Log.WriteError("Exception while executing component: {0}", ex.ToString());
                }
            }
            ShowComponentMessage(component, $"Completed {component.DisplayName}", state);
            return state;
        }

        /// <summary>
        /// If the installation directory is the same as the Setup directory, the files should not be copied as this leads to a 
        /// File InUse exception
        /// </summary>
        private static void FlagSetupTargetsToNotInstall(Component component)
        {
            ShowComponentMessage(component, "Disable setup file copy operations");
            // Copying runs only when setup runs from INSTALLDIR\Setup itself; the comparison
            // ignores case, so C:\App\Setup and c:\app\setup count as the same folder.
            var kspxDirectory = Path.Combine(Store.GetVariable("[INSTALLDIR]"), @"Setup");
            if (DefaultFolderPaths.CurrentAssemblyDirectory.Equals(kspxDirectory, StringComparison.InvariantCultureIgnoreCase))
            {
                // Only operate on copy file targets 
                var copyTargets = component.Targets.Where(t => t.Action.GetType() == typeof(Package.Actions.InstallFile));
                foreach (var target in copyTargets)
                {
                    if (target.Attribute != TargetAttribute.Source) // Moving source would remove the deployment kspx
                    {
                        // Build path and normalize (replace double backslash)
                        var sourceValue = Path.Combine(target.GetValue(target.Action.TargetParameters["Destination"]), target.Action.Name);
                        // The empty-bodied loop repeats the replacement until no double backslash
                        // is left, so C:\\\\App\\Setup collapses to C:\App\Setup even with long
                        // runs of separators.
                        for (; sourceValue.Contains(@"\\");
                            sourceValue = sourceValue.Replace(@"\\", @"\")) ;

                        bool isBinary = Path.GetExtension(sourceValue).EqualsIgnoreCase(".dll") || Path.GetExtension(sourceValue).EqualsIgnoreCase(".exe");
                        // Check if target is duplicate (Would normally occur when enabling reconfigure mode)
                        if (sourceValue.StartsWith(kspxDirectory, StringComparison.InvariantCultureIgnoreCase)
                            && File.Exists(Store.Variables.ReplaceVariables(sourceValue))
                            && isBinary)
                        {
                            Log.Write("Flagged target not to install: {0}", target.ID);
                            // Setting the attribute to None keeps the target in the list but marks
                            // it so it is not installed.
                            target.Attribute = TargetAttribute.None;
                        }
                    }

                }
            }
        }

        private static void GetAllFellowChildTargetsAndSubTargetsForTarget(Target target, ICollection<string> orderedList)
        {
            // Targets whose action is not a group are leaves and are written with two tabs.
            var actionGroup = target.Action as IInstallActionGroup;
            if (actionGroup == null)
            {
                orderedList.Add($"\t\t{target.ID}");
                return;
            }

            // A group gets a >> marker, then its sub-actions' targets are visited depth first.
            // Nested groups are written at the same indentation, so a group G holding leaf L gives
            // "\t>>G" followed by "\t\tL".
            orderedList.Add($"\t>>{target.ID}");

            foreach (var action in actionGroup.SubActions)
            {
                foreach (var subTarget in action.Targets)
                {
                    GetAllFellowChildTargetsAndSubTargetsForTarget(subTarget, orderedList);
                }
            }
        }

        /// <summary>
        /// Set the install action of child components to match the install action of their parents.
        /// </summary>
        private static void LinkParentAndChildInstallAction()
        {
            ShowStatusMessage("Link related components");
            // Only direct children are updated, in package order. A grandchild follows its parent
            // only if that parent is processed as a component later in the list, after it has
            // itself been updated.
            foreach (var component in ComponentManager.InstallPackageComponents)
            {
                foreach (var child in component.ChildComponents)
                {
                    Log.Write($"Set state of {child.DisplayName} to match {component.DisplayName}");
                    child.ComponentAction = component.ComponentAction;
                }
            }
        }

        /// <summary>
        /// Prepare the component for deployment
        /// </summary>
        /// <param name="component"></param>
        private static void PrepareComponent(Component component)
        {
            if (component != null)
            {
                // Reconfigure disables file copies first, then the Setup-folder check runs on the
                // targets that remain.
                ShowComponentMessage(component, $"Preparing {component.DisplayName}");
                // For reconfigure, we stop most of our file copy actions with some exceptions
                if (Execution.IsReconfigure)
                    StopAllFileCopyOperationsForComponent(component);

                // If the current working directory is the same as the target deployment directory, certain source directories are skipped
                FlagSetupTargetsToNotInstall(component);
            }
        }

        /// <summary>
        /// Write list with actions and targets that would execute within this installer.
        /// </summary>
        /// <param name="components"></param>
        public static void PrintOrderedComponentList(List<Component> components)
        {
            ShowStatusMessage("Log Execution List");
            try
            {
                var orderedList = new List<string>();
                foreach (var component in components)
                {
                    // Produces one === header per component followed by its targets in execution
                    // order, for example "=== Web" then "\t\tCopyConfig".
                    orderedList.Add($"=== {component.Name}");
                    foreach (var target in component.Targets)
                    {
                        GetAllFellowChildTargetsAndSubTargetsForTarget(target, orderedList);
                    }
                }

                // The whole list is written in one call, so an exception from any target or from
                // the write leaves no file, only a log entry.
                File.WriteAllLines(GetOrderedLogFilePath(), orderedList);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not write ordred list: {ex}");
            }
        }

        private static string GetOrderedLogFilePath()
        {
            string filePath;
            if (string.IsNullOrEmpty(Log.LogFile))
            {
                // With no trace file configured, the list gets a unique name in the current
                // working directory.
                filePath = InstallTrace.GetUniqueFileName(Environment.CurrentDirectory, "OrderedExecutionList");
            }
            else
            {
                // The trace file name is reused with InstallerTrace replaced by
                // OrderedExecutionList. If Log.LogFile is an absolute path, Path.Combine returns
                // the replaced path unchanged, so the list lands beside the trace.
                filePath = Path.Combine(Path.GetDirectoryName(Log.LogFile), $@"{Log.LogFile.Replace("InstallerTrace", "OrderedExecutionList")}");
            }
            return filePath;
        }

        private static void ShowComponentMessage(Component component, string message, ComponentState state = ComponentState.InProgress)
        {
            // Every message is logged with the component ID and state, whether or not anyone
            // subscribes to the event.
            Log.Write($"{component.ID}: {message} ({state.ToString()})");
            // The null-conditional invoke makes raising the event a no-op when no handlers are
            // attached.
            _onComponentProgress?.Invoke(new ComponentEventArgs(component, state, message));
        }

        private static void ShowStatusMessage(string message)
        {
            // Writes status text to the log and raises OnExecutorStatus, mirroring
            // ShowComponentMessage for messages that belong to no component.
            Log.Write(message);
            _onExecutorStatus?.Invoke(new ExecutorStatusEventArgs(message));
        }

        /// <summary>
        /// Any file copy operation from Setup to our install directories are skipped
        /// </summary>
        /// <param name="component"></param>
        private static void StopAllFileCopyOperationsForComponent(Component component)
        {
            ShowComponentMessage(component, "Disable file copy operations");
            foreach (var target in component.Targets)
            {
                // Targets already set to Never are left alone, so only actions that would
                // otherwise run are logged and switched off.
                if (target.Action.Run != RunCondition.Never)
                {
                    var currentType = target.Action.GetType();
                    if (SkippedReconfigureTypes.Contains(currentType))
                    {
                        Log.Write($"Do not execute target: {target.Action}:{target.ID}");
                        // Switching Run to Never disables the action itself, so any other target
                        // sharing this action is affected too.
                        target.Action.Run = RunCondition.Never;
                    }
                }
            }
        }

        /// <summary>
        /// Write the install history stored in the database to the log.
        /// </summary>
        /// <param name="connectionString"></param>
        public static void StampHistory(string connectionString = "")
        {
            try
            {
                ShowStatusMessage("Query install history");
                // The connection string is resolved in order: argument, then the
                // HOSTSERVERCONNECTIONSTRING variable, then DefaultFolderPaths. An empty result at
                // the end skips history logging.
                if (string.IsNullOrEmpty(connectionString))
                    connectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
                if (string.IsNullOrEmpty(connectionString))
                    connectionString = DefaultFolderPaths.GetHostServerConnectionString();
                if (string.IsNullOrEmpty(connectionString))
                {
                    Log.Write("No connection string available, skipping");
                    return;
                }

                // A failed connection test is treated as a database that has not been created yet,
                // which is expected on a first install.
                if (DBQuery.TestConnection(connectionString))
                {
                    var history = DBQuery.RunQuery(@"SELECT [ID], 
                                                  [UpdateName], 
                                                  [VersionOfK2Patched], 
                                                  [DateImplemented]
                                           FROM [HostServer].[UpdateHistory]", connectionString);
                    Log.Write("================ History ================");
                    foreach (DBQueryResultRow row in history)
                    {
                        // Rows are written tab-separated with the same four columns that
                        // UpdateSystemUpdateHistory inserts.
                        Log.Write($"{row["ID"]}.\t{row["UpdateName"]}\t{row["VersionOfK2Patched"]}\t{row["DateImplemented"]}\t");
                    }
                    Log.Write("================ History ================");
                }
                else
                {
                    Log.Write("DB does not exist yet.");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged so that a history problem never blocks BeforeExecute.
                Log.Write($"Unable to query History: {ex.Message}");
            }
        }

        /// <summary>
        /// After install/upgrade, stamp the DB
        /// </summary>
        public static void UpdateHistory(string connectionString = "")
        {

            // History is recorded only for a clean install or an update; any other mode returns
            // here without touching the database.
            if (!Execution.IsCleanInstall && !Execution.IsUpdate)
                return; // If reconfigure, skip

            // Same fallback chain as StampHistory, ending with a logged skip when no connection
            // string can be found.
            if (string.IsNullOrEmpty(connectionString))
                connectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

            if (string.IsNullOrEmpty(connectionString))
                connectionString = DefaultFolderPaths.GetHostServerConnectionString();

            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Write("No package variable that can be used as a connection string, skipping");
                return;
            }

            try
            {
                // The entry is named after the display name of the release being installed, and
                // any database or zip failure is only logged.
                UpdateSystemUpdateHistory(VersionData.ThisRelease.DisplayName, connectionString);
            }
            catch (Exception ex)
            {
                Log.Write($"Unable to update History: {ex}");
            }
        }

        /// <summary>
        /// Ensures the Add/Remove programs data for remaining packages that are not added to the current execution list.
        /// </summary>
        /// <param name="components"></param>
        private static void UpdateRemainingVersions(List<Component> components)
        {
            ShowStatusMessage("Ensure Add/Remove programs Entries");
            var packages = new List<InstallPackage>();
            // Collects distinct packages in first-seen order, so a package shared by several
            // components is post-configured only once.
            foreach (var component in components)
            {
                if (!packages.Contains(component.Package))
                {
                    Log.Write("Loaded package: {0}", component.Package.Product);
                    packages.Add(component.Package);
                }
            }

            try
            {
                // The loop sits inside the try, so an exception from one package skips
                // post-configuration of every package after it.
                foreach (var package in packages)
                {
                    package.DoPostConfiguration(); // Best effort update any version entries
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Could not update add/remove programs: {0}", ex.ToString());
            }
        }

        private static void UpdateSystemUpdateHistory(string name, string connection)
        {
            // ensure table for newer 4.7 versions
            DBQuery.RunQuery($" IF (NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'HostServer' AND TABLE_NAME = 'UpdateHistory')) \n"
                + " BEGIN \n"
                + "     CREATE TABLE [HostServer].[UpdateHistory]( \n"
                + "     [ID] [int] NOT NULL IDENTITY, \n"
                + "     [UpdateName] [nvarchar](max) NOT NULL, \n"
                + "     [TFSNumber] [nvarchar](max) NOT NULL, \n"
                + "     [TicketNumber] [nvarchar](max) NOT NULL, \n"
                + "     [VersionOfK2Patched] [nvarchar](max) NOT NULL, \n"
                + "     [DateImplemented] [nvarchar](100) NOT NULL,  \n"
                + "     [LogFile] [nvarchar](max) NULL  \n"
                + " CONSTRAINT [PK_HostServer_UpdateHistory] PRIMARY KEY CLUSTERED([ID] ASC))  \n"
                + " END \n"
                + " ELSE IF (SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'UpdateHistory' AND COLUMN_NAME = 'DateImplemented') = 'datetime' \n"
                + " BEGIN \n"
                + " \tALTER TABLE [HostServer].[UpdateHistory] \n"
                + " \tALTER COLUMN [DateImplemented] nvarchar(100); \n"
                + " END ", connection);

            // A fresh GUID folder keeps the log copy apart from other runs and is deleted once the
            // zipped content is held in memory.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            // Flush existing (and current) data in log file and copy to another location available
            var logger = Log.Logger as InstallTrace;
            if (logger != null)
            {
                // Flushing before copying makes sure the copy and the stored zip include
                // everything logged so far in this run.
                logger.Flush();
                logger.CopyLog(tempDir);
            }

            // ZipFile returns the zipped log as a string, which is stored in the LogFile column or
            // as an empty string when it returns null.
            var zippedLog = ZipString.ZipFile(Path.Combine(tempDir, Log.LogFileName));
            IOHelper.DeleteFolder(tempDir);

            var tfsString = "Unknown";
            var ticketNumber = "Unknown";

            // Previous should always be installed, assume that a copy failure will prevent this from actually happening
            var previous = VersionData.PreviousInstalled != null ? VersionData.GetFullProductString(VersionData.PreviousInstalled) : "None";
            // Values go in as SqlParameters rather than concatenated text. VersionPatched combines
            // the machine name and previous release, for example "SRV1: " followed by the full
            // product string.
            DBQuery.RunQuery("INSERT INTO [HostServer].[UpdateHistory] ([UpdateName], [TFSNumber], [TicketNumber], [VersionOfK2Patched],[DateImplemented],[LogFile]) "
                + "VALUES (@UpdateName, @TFSNumber, @TicketNumber, @VersionPatched, @DateImplemented, @LogFile)",
                connection, 5, false, CommandType.Text, new[]
                {
                    new SqlParameter("@UpdateName", name ?? string.Empty),
                    new SqlParameter("@TFSNumber", tfsString),
                    new SqlParameter("@TicketNumber", ticketNumber),
                    new SqlParameter("@VersionPatched", $"{Environment.MachineName}: {previous}"),
                    new SqlParameter("@DateImplemented", DateTime.Now.ToString()),
                    new SqlParameter("@LogFile", zippedLog ?? string.Empty)
                });
        }

        /// <summary>
        /// Check if all components without a component dependency have those met and components validators checked.
        /// </summary>
        /// <returns></returns>
        private static bool ValidateComponentPrereqsAndValidators()
        {
            // Every component and validator is checked before returning, so all unmet
            // prerequisites appear in the log in one pass rather than stopping at the first
            // failure.
            bool prereqsMet = true;
            foreach (var component in ComponentManager.InstallPackageComponents.Where(c => c.ComponentAction != ComponentAction.None))
            {
                Log.Write($"Check prereqs for: {component.DisplayName} ({component.ID})");
                if (!component.DependenciesMet)
                {
                    foreach (var dep in component.Dependencies.Where(d => !d.Met()))
                    {
                        // When a dependency has sub-dependencies, only the unmet sub-dependencies
                        // are reported. If all of them report met while the parent does not,
                        // nothing is logged and the result is not changed.
                        if (dep.SubDependencies.Count > 0)
                        {
                            foreach (var failedDep in dep.SubDependencies.Where(d => !d.Met()))
                            {
                                Log.WriteError($"Dependency for '{failedDep.Name}' not met.");
                                prereqsMet = false;
                            }
                        }
                        else
                        {
                            Log.WriteError($"Dependency for '{dep.Name}' not met.");
                            prereqsMet = false;
                        }
                    }
                }
                foreach (var validator in component.Validators)
                {
                    Log.Write($"Validator: {validator.InputType.ToString()} - {validator.OutputVariable}");
                    // Tokenize runs before the condition is evaluated, and a validator fails only
                    // when its condition holds and Validate returns false.
                    validator.Tokenize();
                    if (PackageHelper.ConditionValid(validator.Condition) && !validator.Validate())
                    {
                        // Issue with this condition checking is that validators like IIS5/6 fail 
                        // on platforms where those versions of IIS is not relevant
                        Log.WriteError($"{validator.GetType().Name}: {validator.Message}");
                        prereqsMet = false;
                    }
                }
            }
            return prereqsMet;
        }

        public static bool IsInstalled(string displayName, string componentName)
        {
            Log.Write("Check if {0} is installed", displayName);
            bool installed;

            // Two display names get special handling: an exact installed-product name is tried
            // first, then the same base name with each version from
            // UpgradeAbleVersionsForNamePartCheck in parentheses, stopping at the first match.
            if (displayName == "K2 smartforms for SharePoint")  // Deprecated on 4.7
            {
                Log.Write("Special case, matching exact name string");
                installed = InstallCheckingService.InstallChecker.IsProductInstalledByName("K2 for SharePoint 2013 in SharePoint 2010 mode 4.6.9 (4.12165.1650.1)");
                if (!installed) // Version of component running might differ, check if any 2013 patches exist
                {
                    Log.Write($"Special case criteria not met, check if patch is already installed.");
                    foreach (var version in UpgradeAbleVersionsForNamePartCheck())
                    {
                        installed = InstallCheckingService.InstallChecker.IsProductInstalledByName($"K2 smartforms for SharePoint ({version})");
                        if (installed) break;
                    }
                }
            }
            else if (displayName == "K2 for SharePoint 2013 in SharePoint 2010 mode")  // Deprecated on 4.7 
            {
                Log.Write("Special case, matching exact name string");
                installed = InstallCheckingService.InstallChecker.IsProductInstalledByName("K2 for SharePoint 2013 in SharePoint 2010 mode 4.6.9 (4.12060.1640.1)");
                if (!installed) // Version of component running might differ, check if any 2013 patches exist
                {
                    Log.Write($"Special case criteria not met, check if patch is already installed.");
                    foreach (var version in UpgradeAbleVersionsForNamePartCheck())
                    {
                        installed = InstallCheckingService.InstallChecker.IsProductInstalledByName($"K2 for SharePoint 2013 in SharePoint 2010 mode ({version})");
                        if (installed) break;
                    }
                }
            }
            else
            {
                // Other components are matched by part of the installed product name, first by
                // display name and then by component name as a fallback.
                installed = InstallCheckingService.IsProductInstalledfromNamePart(new[] { displayName });
                if (!installed)
                {
                    Log.Write($"Could not get installed component by display name, trying component name: {componentName}");
                    installed = InstallCheckingService.IsProductInstalledfromNamePart(new[] { componentName });
                }
            }
            Log.Write("Component: {0} is installed: {1}", displayName, installed);
            return installed;
        }

        /// <summary>
        /// Attempts to resolve the name of the package using its target name
        /// </summary>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static string GetTargetDisplayName(string targetName)
        {
            // SQL script names are returned as-is, before any variable replacement.
            if (targetName.EndsWith(".sql"))
                return targetName;

            if (targetName.Contains("["))
                targetName = Store.Variables.ReplaceVariables(targetName);

            var result = string.Empty;
            // Package paths reduce to the last backslash segment; for example
            // [INSTALLDIR]\Setup\Base.kspx becomes Base.kspx after variables are replaced.
            if (targetName.Contains(".kspx"))
            {
                result = targetName.Split('\\').Last();
            }
            else if ((!targetName.Contains("\\") && !targetName.Contains("_")) || targetName.Count(c => c == '_') > 1)
            {
                // Attempt to add spaces between how the CamelCase name reads
                Regex regex = new Regex(@"(?<=[A-Z])(?=[A-Z][a-z]) | (?<=[^A-Z0-9])(?=[A-Z]) | (?<=[A-Za-z])(?=[^A-Za-z0-9])", RegexOptions.IgnorePatternWhitespace);
                result = regex.Replace(targetName, " ");

                // Get rid of _ (that are now buffered with space on one side)
                result = result.Replace("_ ", "").Replace(" _", "");

                // Get rid of lonely spaces
                result = result.Replace(". ", ".").Replace(" .", ".").Replace("   ", " ").Replace("  ", " ");
            }
            else
            {
                result = targetName;
            }

            return result.Trim();
        }

        public static IEnumerable<string> UpgradeAbleVersionsForNamePartCheck()
        {
            // Lazily yields each release's base version from 4.7 upward, so 4.6.9 is skipped and
            // 4.7.1 is kept; IsInstalled stops at the first match, so later releases are neither
            // yielded nor logged.
            foreach (var release in VersionData.ReleaseSet.Releases)
            {
                var version = release.InternalVersion.BaseVersion;
                if (version >= new Version("4.7"))
                {
                    Log.Write("Add version: {0}", version);
                    yield return version.ToString();
                }
                else
                {
                    Log.Write("Skip version: {0}", version);
                }
            }
        }

        private static void AfterExecute()
        {
            ShowStatusMessage("Finalize Execution");
            // Post-configuration runs for every loaded package, including those whose components
            // had no action in this run.
            UpdateRemainingVersions(ComponentManager.InstallPackageComponents.ToList());

            ShowStatusMessage("Clear Install Cache");
            InstallCheckingService.ClearCache();

            ShowStatusMessage("Log Performance Report");
            PerformanceMonitor.LogPerformanceReport();
            // Performance data and the ordered list are logged before UpdateHistory flushes and
            // zips the trace, so they are part of the stored log, while the service restart and
            // IIS reset messages after it are not.
            PrintOrderedComponentList(ComponentManager.InstallPackageComponents);

            UpdateHistory();

            // The service is restarted only when it exists on this machine; a missing service is
            // skipped silently.
            if (Windows.Services.Exists(Environment.MachineName, Store.GetVariable("[SERVICE_NAME]")))
            {
                ShowStatusMessage("Restart K2 Server");
                StopService(Store.GetVariable("[SERVICE_NAME]"));
                StartService(Store.GetVariable("[SERVICE_NAME]"));
            }

            // The IIS reset runs after every completed install, whether or not the service was
            // found.
            DoIISReset.Reset();
            
            // Only an InstallTrace logger can copy its log, so console logging ends without a
            // copy; the destination directory depends on whether this run is an update.
            if (Log.Logger is InstallTrace)
            {
                ShowStatusMessage("Copy Log");
                ((InstallTrace)Log.Logger).CopyLog(ComponentManager.ProductConfig.GetLogDirectory(Execution.IsUpdate));
            }

            Log.Write("Done");
        }

        /// <summary>
        /// Start a K2 service by name.  Useful exec actions for instance that expect servers in a certain state.
        /// </summary>
        /// <param name="serviceName"></param>
        public static void StartService(string serviceName)
        {
            try
            {
                ShowStatusMessage($"Start {serviceName}");
                // Builds a one-off action with a single target named after the service, then links
                // the target back to the action, since Execute receives the target and its Action
                // is set this way.
                var serviceAction = new StartService
                {
                    Targets = new List<Target> { new Target($"StartService {serviceName}", serviceName) }
                };
                serviceAction.Targets.First().Action = serviceAction;
                // Run is forced to Always so the action executes regardless of any default run
                // condition.
                serviceAction.Run = RunCondition.Always;
                serviceAction.Execute(serviceAction.Targets.First());
            }
            catch (Exception ex)
            {
                // A failure is only a warning, so AfterExecute and any other caller continue after
                // a service that will not start.
                Log.WriteWarning($"Could not start service: {ex}");
            }

        }

        /// <summary>
        /// Stop a K2 service by name.  Useful exec actions for instance that expect servers in a certain state.
        /// </summary>
        /// <param name="serviceName"></param>
        public static void StopService(string serviceName)
        {
            // Unlike StartService, the status message is raised outside the try, so an exception
            // from a status subscriber reaches the caller here.
            ShowStatusMessage($"Stop {serviceName}");
            Log.Write($"Stopping service: {serviceName}");
            try
            {
                // Same one-target construction as StartService, using the StopService action
                // instead.
                var serviceAction = new StopService
                {
                    Targets = new List<Target> { new Target($"StopService {serviceName}", serviceName) }
                };
                serviceAction.Targets.First().Action = serviceAction;
                serviceAction.Run = RunCondition.Always;
                serviceAction.Execute(serviceAction.Targets.First());
            }
            catch (Exception ex)
            {
                // A stop failure is logged as a warning, and StartService is still attempted after
                // it in AfterExecute.
                Log.WriteWarning($"Could not stop service: {ex}");
            }
        }
    }
}
