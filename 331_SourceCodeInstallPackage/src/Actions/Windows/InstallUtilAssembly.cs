/*
 * Registers an assembly with InstallUtil, unregistering it first so that a repeat run starts from
 * a removed registration. Both calls get the same AssemblyDetails string unchanged. Any exception
 * from either call is logged as an error and returns false. If the uninstall throws, the install
 * is not attempted.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class InstallUtilAssembly : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("AssemblyDetails") { DesiredvalueType = DesiredValueType.String}
        };

        public override bool Execute(Target target)
        {
            bool retval = false;

            Log.WriteIndent("Start installing assembly with InstallUtil");

            var currentTarget = target;

            try
            {
                InstallUtility.UninstallAssembly(currentTarget.GetValue(TargetParameters["AssemblyDetails"]));
                InstallUtility.InstallAssembly(currentTarget.GetValue(TargetParameters["AssemblyDetails"]));
                retval = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not install assembly with InstallUtil: {ex}");
            }

            Log.WriteUnindent("End installing assembly with InstallUtil");

            return retval;
        }
    }
}
