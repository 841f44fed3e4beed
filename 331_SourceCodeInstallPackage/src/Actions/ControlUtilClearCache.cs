/*
 * Clears the host server's control cache by running the shared control utility with a
 * CLEARCONTROLCACHE command, after making sure the host service is running. Like the registration
 * action, it keys a database run record on target id and release version. However, it skips as
 * soon as a record exists, without comparing any CRC, and stores an empty CRC after success. It
 * keeps its own lazily built StartService action, used both to start the service and to supply the
 * run-record connection string.
 */
extern alias release;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Package.Actions.Windows;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
    using VersionData = release::SourceCode.Install.Release.VersionData;

    public class ControlUtilClearCache : ActionBase, ISpecialVariableStorage
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true) { DefaultValue = "[K2HOSTCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.K2ConnectionString, Required = true}
        };

        public override bool Execute(ITarget target)
        {
            string connectionString = StartService.ActionVariables["[HOSTSERVERCONNECTIONSTRING]"].Value;
            string checkId = $"{target.ID} {VersionData.LatestRelease.InternalVersion}";
            // Any existing record means skip with success. Whether the record counts depends only
            // on the Run condition, because no CRC is compared here.
            if (ActionHelper.CheckDbIfTargetHasRun(checkId, connectionString, Run))
            {
                return true;
            }

            Log.Write("Controlutil: Start ClearCache.. ");
            Target t = target as Target;
            if (t == null)
            {
                throw new Exception("Invalid target provided");
            }

            bool success = false;
            try
            {
                Log.Write("Invoke SourceCode SmartForms SDK Command-Line Utility");

                if (StartHostService())
                {
                    success = ClearCache(
                        t.GetValue(TargetParameters["ConnectionString"]));
                }
                else
                {
                    // Unlike the registration action, a failed service start is logged as an
                    // error.
                    Log.WriteError("Server was not started, cannot ClearCache.");
                }

                if (success)
                {
                    Log.Write("Utility complete, no errors found.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Utility error: {0}", ex.ToString());
            }

            // An empty string fills the CRC slot because this action never compares one.
            if (success)
            {
                // write the ActionId and Crc to the database
                ActionHelper.UpdateDbForTarget(StartService.ActionVariables["[HOSTSERVERCONNECTIONSTRING]"].Value, checkId, "");
            }

            Log.Write("Completed.  Revert console binding.");
            return success;
        }

        private static bool ClearCache(string connectionString)
        {
            Log.Write("Start ");

            // Trim removes the trailing space before formatting. The connection string is masked
            // later in InvokeControlUtil's argument log.
            string argument = "CLEARCONTROLCACHE -CONNSTR:\"{0}\" ".Trim();
            bool result = ControlUtil.InvokeControlUtil(string.Format(argument, connectionString));
            Log.Write("End ");
            return result;
        }

        private StartService _startService;

        /// <summary>
        /// Built the same way as in the registration action: one placeholder target whose Action
        /// points back at its own StartService.
        /// </summary>
        private StartService StartService
        {
            get
            {
                if (_startService == null)
                {
                    _startService = new StartService();
                    _startService.Targets = new List<Target> { new Target("x", "[SERVICE_NAME]") };
                    _startService.Targets.First().Action = _startService;
                }
                return _startService;
            }
        }

        private bool StartHostService()
        {
            return StartService.Execute(StartService.Targets.First());
        }

        public override void UpdateVariables(VariableCollection variables)
        {
            base.UpdateVariables(variables);
            StartService.UpdateVariables(variables);
        }

        /// <summary>
        /// Returns only the special variables, not StartService.GetVariables() as the registration
        /// action does.
        /// </summary>
        public List<string> GetSpecialVariables()
        {
            Log.Write("DeployPackage special variables");
            return StartService.GetSpecialVariables();
        }

        public ControlUtilClearCache()
        {
        }
    }
}
