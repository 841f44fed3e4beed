/*
 * Refreshes the Host Server claims configuration on a separate thread and waits for it up to a
 * timeout. Execute converts TimeOut from seconds to milliseconds, starts DoRefresh with the
 * ConnectionString value, and logs whether the thread finished in time. It returns true in every
 * case, including a target that is not a Target.
 */
using System;
using System.Threading;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using SourceCode.Security.Claims;

namespace SourceCode.Install.Package.Actions
{
    public class RefreshHostServerClaimsConfig : ActionBase
    {
        public override bool Execute(ITarget target)
        {
            var t = target as Target;

            if (t == null)
            {
                return true;
            }

            try
            {
                int timeOut;
                // TimeOut is in seconds: "30" becomes 30000 ms; a missing or non-numeric value
                // falls back to 240000 ms, that is 240 seconds.
                timeOut = int.TryParse(t.GetValue(TargetParameters["TimeOut"]), out timeOut) ? timeOut * 1000 : 240000;

                Log.Write("Refreshing Host Server claims configuration.");

                Thread s = new Thread( () => DoRefresh(t.GetValue(TargetParameters["ConnectionString"])));

                Log.Write(@"Start separate Host Server thread.");

                s.Start();

                // When Join times out the thread is not stopped; the refresh keeps running after
                // Execute returns.
                if (s.Join(timeOut))
                {
                    Log.Write("Host Server thread completed.");
                }
                else
                {
                    Log.Write($"Refreshing the claims configuration did not finish within {timeOut / 1000} seconds. Could not refresh the host server claims configuration.");
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not refresh Host Server claims configuration. Exception: {ex.Message}");
            }

            return true;
        }

        private void DoRefresh(string connectionString)
        {
            Log.Write("Start refresh of Host Server claims configuration.");

            // DoRefresh catches everything itself because an exception escaping a thread's
            // delegate would end the whole process.
            try
            {
                ClaimsManagement c = new ClaimsManagement();
                using (c.CreateConnection())
                {
                    Log.Write(@"Open a connection to Host Server.");
                    c.Connection.Open(connectionString);
                    Log.Write(@"Refreshing claims config.");
                    c.RefreshClaimsConfig(true);
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not refresh the host server claims configuration. Exception: {ex.Message}.");
            }

            // Logged after failures too, since the catch above does not return.
            Log.Write("Done refreshing the Host Server claims configuration.");
        }

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

            new TargetParameter("TimeOut", false),

            new TargetParameter("ConnectionString", true) {
                DesiredvalueType = DesiredValueType.K2ConnectionString,
                Required = true,
                DefaultValue = "[K2HOSTCONNECTIONSTRING]"
            }
        };
    }
}
