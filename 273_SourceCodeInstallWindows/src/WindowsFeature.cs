/*
 * Describes a Windows feature that can be checked for relevance to the running OS, checked for
 * installation, and installed through PowerShell. IsRelevant rejects server-only features on
 * workstations before it validates OsVersion. Install uses Add-WindowsFeature on servers and
 * Enable-WindowsOptionalFeature on workstations.
 */
using SourceCode.Install.Logging;

namespace SourceCode.Install.Windows
{
    public class WindowsFeature
    {
        public string Name { get; set; }
        public string OsVersion { get; set; }
        public bool ServerOnly { get; set; }
        public string FeatureName { get; set; }

        /// <summary>
        /// Only Name is set here, so FeatureName must be assigned before IsInstalled or Install,
        /// which both pass it to PowerShell.
        /// </summary>
        public WindowsFeature(string name)
        {
            this.Name = name;
        }

        public bool IsInstalled()
        {
            return PowerShell.IsWindowsFeatureInstalled(FeatureName);
        }

        public bool IsRelevant()
        {
            // On a workstation a server-only feature returns false here, before the OsVersion
            // check runs.
            if (ServerOnly && OperatingSystemVersion.Current.OSProductType == OSProductType.Workstation)
            {
                Log.Write("Feature not relevant, only on server machines");
                return false;
            }
            var ret = OperatingSystemVersion.IsValid(false, OsVersion);
            Log.Write("Feature: {0}, is relevant: {1}", Name, ret);
            return ret;
        }

        public void Install()
        {
            var cmd = "Add-WindowsFeature " + FeatureName;
            if (OperatingSystemVersion.Current.OSProductType == OSProductType.Workstation)
            {
              cmd = "Enable-WindowsOptionalFeature " + FeatureName; // on a client operating system we use a diff psl command
            }
            PowerShellUtilWrapper.ExecuteCommand(cmd);
            Log.Write("Install complete");
        }
    }
}
