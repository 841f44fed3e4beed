/*
 * Runs the validation and state setup for unattended runs. ValidateUnattendedState first requires
 * the variable store to be instantiated, then calls DoUnattenedBlocksIfNeeded for the version,
 * SQL, licence and environment checks, and finally requires at least one install package
 * component. The store, SQL-version and component checks call Program.Exit(false) on failure.
 * EnsureExecutionState separately maps a CommandProcessor execution mode onto the scenario's
 * execution path and the execution state name.
 */
using SourceCode.Install.Configuration;
using SourceCode.Install.Runtime;
using SourceCode.Install.VariableStore;
using System.Windows.Forms;
using SourceCode.Install.Logging;
using SourceCode.Install.Tasks;
using SourceCode.SetupManager.CustomForms.Controls;
using SourceCode.Install.Validation;
using SourceCode.Configuration.Checklist;
using System.Windows.Forms.Design;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Components;
using SourceCode.Install;
using SourceCode.SetupManager.UI.Common;
using SourceCode.SetupManager.UI.Forms;
using SourceCode.SetupManager.Utilities;

namespace SourceCode.SetupManager.Files
{
    public static class Unattended
    {
        public static void DoUnattenedBlocksIfNeeded()
        {
            // Check for product version conflicts.

            if (Global.SkipValidation)
            {
                Log.Write(@"Skip unattended validation");
                return;
            }

            // Only an existing installation whose release cannot be updated is blocked; a fresh
            // install has no InstalledRelease and passes.
            if (VersionData.InstalledRelease is not null && !VersionData.CanUpdate(VersionData.InstalledRelease))
            {
                CommonMessages.BlockUnsupportedVersion(VersionData.InstalledRelease?.DisplayName);
            }

            var serverInstalled = VersionData.ServerInstalled;
            Log.Write($@"Server installed: {serverInstalled}");
            if (!CommonMessages.AllowSqlVerion(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")))
            {
                Program.Exit(false);
            }

            // The server-side checks run only when the server is already installed or server
            // components are selected for this run.
            if (serverInstalled || ComponentManager.ServerComponentsSelected)
            {
                CommonMessages.LicenseValidation();
                CommonMessages.BlockIfInvalidSystemUserIdOrSecurityAdministratorId();
                CommonMessages.BlockK2NetProcessesFound(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"));
                CommonMessages.BlockIfUnsupportedSmartobjectRolesAreFound();
                CommonMessages.BlockInvalidRole();
                CommonMessages.CollationValid(connectionString: Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"));
                CommonMessages.WarnUnsupportedExchangeVersionAndContinue();
            }
        }


        public static void EnsureExecutionState(CommandProcessor.ExecutionMode executionMode)
        {
            // Only Update, Config and Install change ExecutionPath, and Config maps to the state
            // name "Configure". Any other mode only sets the state from the enum member's name and
            // leaves ExecutionPath as it was.
            switch (executionMode)
            {
                case CommandProcessor.ExecutionMode.Update:
                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Update;
                    Execution.SetState("Update");
                    break;
                case CommandProcessor.ExecutionMode.Config:
                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
                    Execution.SetState("Configure");
                    break;
                case CommandProcessor.ExecutionMode.Install:
                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Install;
                    Execution.SetState("Install");
                    break;
                default:
                    Execution.SetState(executionMode.ToString());
                    break;
            }
        }

        /// <summary>
        /// This will verify if the current state is valid for any of the unattended modes supported by SetupManager.
        /// An error will be presented during unattended install is the configuration is invalid that could result in installation errors.
        /// </summary>
        public static void ValidateUnattendedState()
        {
            if (!Store.Instantiated)
            {
                Log.WriteError(
                    "Unable to retrieve environment variables. Ensure that your connection string is correct and that the connection is accessible.");
                Program.Exit(false);
            }

            // Check the unattended state
            DoUnattenedBlocksIfNeeded();

            //At least the base components should be in the list
            if (ComponentManager.InstallPackageComponents.Count == 0)
            {
                Log.WriteError("No updatable components found!");
                Program.Exit(false);
            }
        }
    }
}
