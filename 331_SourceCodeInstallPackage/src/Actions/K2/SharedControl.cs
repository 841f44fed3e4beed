/*
 * Clears the host server's control cache as an install action. Execute first starts the host
 * service through a lazily built Windows.StartService action. Only when that start succeeds does
 * it run the control utility with a CLEARCONTROLCACHE command carrying the target's connection
 * string. Errors in either step are logged and give a false result. SharedControl adds nothing to
 * ControlUtil.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.K2
{
    public class SharedControl : ControlUtil
    {
    }

    public class ControlUtilClearCache : ActionBase
    {
        /// <summary>
        /// The single required ConnectionString parameter defaults to a bracketed placeholder; the
        /// value the target resolves for it is passed to ClearCache.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true)
            {                
                DefaultValue    = "[K2HOSTCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.K2ConnectionString,
                Required = true
            }
        };

        private Windows.StartService _startService;

        public override bool Execute(Target target)
        {
            Log.Write("Controlutil: Start ClearCache.. ");
            var t = target;

            // A null target throws here, outside the try block, so the exception reaches the
            // caller instead of becoming a false result.
            if (t == null)
                throw new System.Exception("Invalid target provided");

            var result = false;

            try
            {
                Log.Write("Invoke SourceCode SmartForms SDK Command-Line Utility");
                // If the service does not start, result stays false and the cache is never
                // cleared.
                if (StartHostService())
                {
                    result = ClearCache(t.GetValue(TargetParameters["ConnectionString"], true));
                }
                else
                {
                    Log.WriteError("Server was not started, cannot ClearCache.");
                }
                
                if (result)
                {
                    Log.Write("Utility complete, no errors found.");
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteError("Utility error: {0}", ex.ToString());
            }

            Log.Write("Completed.  Revert console binding.");
            return result;
        }

        private static bool ClearCache(string connectionString)
        {
            Log.Write("Start ");
            // Trim runs on the template before formatting, dropping its trailing space, so the
            // command ends with the closing quote.
            var result = ControlUtil.InvokeControlUtil(string.Format("CLEARCONTROLCACHE -CONNSTR:\"{0}\" ".Trim(), connectionString));
            Log.Write("End ");
            return result;
        }

        private Windows.StartService StartService
        {
            get
            {
                // Built on first use and reused afterwards; its one target is linked back to it as
                // its Action.
                if (_startService == null)
                {
                    _startService = new Windows.StartService
                    {
                        Targets = new List<Target>
                        {
                            new Target("x", "[SERVICE_NAME]")
                        }
                    };

                    _startService.Targets.First().Action = _startService;
                }

                return _startService;
            }
        }

        private bool StartHostService()
        {
            return StartService.Execute(StartService.Targets.First());
        }
    }
}
