/*
 * Uninstalls a Windows service by running InstallUtil.exe with /u against the ServiceName value,
 * using the retry support of RetryableAction. Uninstall initializes the parameters from the target
 * and passes RemoveServices to ExecuteRetryable as the step to repeat.
 */
using Microsoft.Win32;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Install.Windows;
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
    public class RemoveService : RetryableAction, IUninstallAble
    {
        /// <summary>
        /// Uninstall. 
        /// </summary>
        /// <returns></returns>
        public bool Uninstall(Target target)
        {
            InitializeParameters(target);
            return ExecuteRetryable(target, RemoveServices);
        }
    
        /// <summary>
        /// Removes the service.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool RemoveServices(ITarget target)
        {
            Log.Write("Start removing service");
            Target t = target as Target;
            string serviceName = t.GetValue(TargetParameters["ServiceName"]);
            bool result = false;

            try
            {
                // ServiceName is passed in the position of the file to run, with an empty working
                // directory and additional arguments. The return value is ignored, so result
                // becomes true whenever no exception is thrown.
                Processes.ProcessExecute("InstallUtil.exe", "/u", "",serviceName,"", Int32.MinValue);
                Log.Write($"Removed Service {serviceName}");
                result = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not remove service: {ex}");
            }
            Log.Write("End Remove Service");

            return result;
        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
            new TargetParameter("ServiceName", true)
            {
                DesiredvalueType = DesiredValueType.String
            }
        };
    }


}
