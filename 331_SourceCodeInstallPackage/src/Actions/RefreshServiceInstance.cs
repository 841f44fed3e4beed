/*
 * Refreshes a service instance by running SourceCode.Install.ServiceRegister.exe with the
 * arguments "Refresh <ServiceGuid> <ConnectionString>" and collecting its output. Standard output
 * is written to the log; any text on standard error turns into an exception, and Execute then
 * returns false.
 */
using System;
using System.Diagnostics;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.IO;
namespace SourceCode.Install.Package.Actions
{
    public class RefreshServiceInstance : ActionBase
    {
        /// <summary>
        /// Refreshes the service instance in the HostServer database.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start RecreateEncryptionKey");

            bool result = true;
            try
            {
                Target t = target as Target;
                if (t == null)
                {
                    throw new Exception("Invalid target specified.");
                }
                // Named without a path; if Start cannot find the executable, the exception is
                // caught below and the action fails.
                ProcessStartInfo ps = new ProcessStartInfo("SourceCode.Install.ServiceRegister.exe");
                ps.UseShellExecute = false;
                ps.RedirectStandardOutput = true;
                ps.RedirectStandardError = true;
                ps.CreateNoWindow = true;
                ps.WindowStyle = ProcessWindowStyle.Hidden;
                ps.Arguments = string.Format("Refresh {0} {1}", t.GetValue(TargetParameters["ServiceGuid"]), t.GetValue(TargetParameters["ConnectionString"]));
                // The logged line repeats the arguments but shows "<connection string>" in place
                // of the real value, so the connection string does not reach the log.
                Log.Write("Instance arguments: Refresh {0} <connection string>", t.GetValue(TargetParameters["ServiceGuid"]));
                Process p = new Process();
                p.StartInfo = ps;
                p.Start();
                Log.WriteUnindent("Started Process SourceCode.Install.ServiceRegister.exe");
                // Standard error is read asynchronously while standard output is read to the end,
                // so a child that fills one pipe's buffer cannot block waiting on the other and
                // deadlock with this method.
                var errorRead = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Log.Write(output);
                string Error = errorRead.Result;
                // Only standard error content decides failure; the process exit code is not
                // consulted.
                if (!string.IsNullOrEmpty(Error))
                {
                    throw new Exception(Error);
                }
            }
            catch(Exception ex)
            {
                result = false;
                Log.WriteError(string.Format("Could not refresh service instance: {0}", ex));
            }
            return result;
        }
        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
            new TargetParameter("ConnectionString", true)
            {
                Required=true,
                DefaultValue = "[K2HOSTCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },
            new TargetParameter("ServiceGuid", true)
            {
                Required = true,
            }
        };
    }
}
