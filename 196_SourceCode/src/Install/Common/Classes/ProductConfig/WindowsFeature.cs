/*
 * Describes one Windows feature from XML and checks or installs it through PowerShell. Load reads
 * all five attributes as required. IsRelevant first rejects server-only features on workstations,
 * then checks the minimum OS version. IsInstalled and Install each choose the server cmdlet or, on
 * a workstation, the optional-feature cmdlet, and run it through
 * PowerShellUtilWrapper.ExecuteCommand.
 */
using System;
using System.Xml;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class WindowsFeature
    {
        public WindowsFeature(string name)
        {
            Name = name;
        }

        public static WindowsFeature Load(XmlNode node)
        {
            // A missing attribute makes its indexer return null and throws NullReferenceException.
            // serverOnly must be "true" or "false" in any case, or Boolean.Parse throws
            // FormatException.
            var wf = new WindowsFeature(node.Attributes["name"].Value)
            {
                OsVersion = node.Attributes["minOsVersion"].Value,
                ServerOnly = Boolean.Parse(node.Attributes["serverOnly"].Value),
                FeatureName = node.Attributes["featureName"].Value,
                Components = node.Attributes["components"].Value
            };

            return wf;
        }
        public string Name { get; set; }
        public string OsVersion { get; set; }
        public bool ServerOnly { get; set; }
        public string FeatureName { get; set; }
        public string Components { get; set; }

        /// <summary>
        /// Returns whatever boolean ExecuteCommand gives for Get-WindowsFeature, or for
        /// Get-WindowsOptionalFeature on a workstation. FeatureName is inserted into the command
        /// unquoted.
        /// </summary>
        public bool IsInstalled()
        {
            string command = String.Format("Get-WindowsFeature {0}", FeatureName);
            var osInfo = OperatingSystemVersion.Current;
            if (osInfo.OSProductType == OSProductType.Workstation)
            {
                command = String.Format("Get-WindowsOptionalFeature {0}", FeatureName);
            }

            bool retval = PowerShellUtilWrapper.ExecuteCommand(command);
            SC_Trace.Write("Feature: {0}, is installed: {1}", FeatureName, retval);
            return retval;
        }

        public bool IsRelevant()
        {
            // Checked before the version test, so a server-only feature on a workstation never
            // reaches OperatingSystemVersion.IsValid.
            if (ServerOnly && OperatingSystemVersion.Current.OSProductType == OSProductType.Workstation)
            {
                SC_Trace.Write("Feature not relavant, only on server machines");
                return false;
            }
            bool retval = OperatingSystemVersion.IsValid(false, OsVersion);
            SC_Trace.Write("Feature: {0}, is relevant: {1}", Name, retval);
            return retval;
        }

        /// <summary>
        /// The return value of ExecuteCommand is not checked, so "Install complete" is traced
        /// whatever the command returned.
        /// </summary>
        public void Install()
        {
            string command = String.Format("Add-WindowsFeature {0}", FeatureName);
            var osInfo = OperatingSystemVersion.Current;
            if (osInfo.OSProductType == OSProductType.Workstation)
            {
                command = String.Format("Enable-WindowsOptionalFeature {0}", FeatureName);
            }
            PowerShellUtilWrapper.ExecuteCommand(command);
            SC_Trace.Write("Install complete");
        }
    }
}
