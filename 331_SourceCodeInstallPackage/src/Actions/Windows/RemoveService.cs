/*
 * Stops and deletes a Windows service by running sc.exe twice. It runs as an install step through
 * the retry base class and directly on uninstall.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class RemoveService : RetryableAction, IUninstallAble
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ServiceName") { DesiredvalueType = DesiredValueType.String},
            new TargetParameter("TimeOut") { DefaultValue = Settings.LongProcessTimeOutInMilliseconds * 2, Required = false }
        };

        public RemoveService()
            : base()
        {
            // Install runs RemoveServices through the RetryableMethod set here, while Uninstall
            // calls it once directly.
            RetryMethod = new RetryableMethod(RemoveServices);
        }

        private bool RemoveServices(Target target)
        {
            Log.Write("Start removing service");

            // The name is trimmed and its double quotes are stripped before it is quoted again in
            // the sc arguments. Example: "My Svc" gives stop "My Svc" and then delete "My Svc".
            var serviceName = target.GetValue(TargetParameters["ServiceName"]).Trim();
            var retValue = false;
            var timeout = Convert.ToInt32(target.GetValue(TargetParameters["TimeOut"]));
            var quotedServiceName = serviceName.Replace("\"", string.Empty);

            try
            {
                // The same wrapper, timeout and RunAs setting serve both commands. Only an
                // exception makes the method return false; the values returned by Execute are not
                // checked.
                var pw = new ProcessWrapper { ProcessFilename = @"sc.exe", Arguments = string.Format(@" stop ""{0}""", quotedServiceName), Timeout = timeout, RunAs = true };
                pw.Execute();
                pw.Arguments = string.Format(@" delete ""{0}""", quotedServiceName);
                pw.Execute();
                Log.Write(string.Format("Removed Service {0}", serviceName));
                retValue = true;
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Could not remove service: {0}", ex));
            }

            Log.Write("End Remove Service");

            return retValue;
        }

        public bool Uninstall(Target target)
        {
            return RemoveServices(target);
        }
    }
}
