/*
 * Unregisters a serviced component by passing AssemblyPath and ApplicationName to
 * RegistrationHelper.UninstallAssembly. Both parameters are marked required, and ApplicationName
 * has a null default. Any exception is logged with its full text and makes the result false.
 * Otherwise the action returns true.
 */
using System;
using System.EnterpriseServices;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class UnregisterServicedComponent : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("AssemblyPath") { Required = true },
            new TargetParameter("ApplicationName") { DefaultValue = null, Required = true }
        };

        public override bool Execute(Target target)
        {
            // Starts as true, so the only way to fail is an exception from the uninstall call.
            bool retval = true;
            Log.WriteIndent("Start unregister serviced component");

            var currentTarget = target;

            string assemblyPath = currentTarget.GetValue(TargetParameters["AssemblyPath"]);
            string appName = currentTarget.GetValue(TargetParameters["ApplicationName"]);

            try
            {
                var helper = new RegistrationHelper();
                helper.UninstallAssembly(assemblyPath, appName);
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Could not unregiser serviced component {0} ", ex));
                retval = false;
            }

            Log.WriteUnindent("End unregister serviced component");

            return retval;
        }
    }
}
