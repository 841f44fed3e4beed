/*
 * Checks whether a Windows optional feature or server feature is enabled, and installs it on
 * repair. OnLoad maps the featurename attribute to a FeatureCommand holding the friendly name and
 * the feature names used by the newer and the older tooling. IsInstalled and Install choose a
 * command string by OS version and by workstation or server type, then pass it to
 * PowerShellUtilWrapper.ExecuteCommand. On version 6.2, a negative check also asks whether
 * enabling is waiting for a restart; the result view reads that answer through
 * SystemRestartRequired.
 */
using System;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Windows;
using System.Collections.Generic;
using PowerShellUtilWrapper = SourceCode.Install.Windows.PowerShellUtilWrapper;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class WindowsFeatureTask : Task
    {
        #region FeatureCommands
        /// <summary>
        /// Keyed by the friendly name from the task XML, using the default case-sensitive
        /// comparison. Command2012 is the name used with Get-/Enable-WindowsOptionalFeature and
        /// dism. Command2008 is the name used with Get-/Add-WindowsFeature and ServerManagerCmd.
        /// </summary>
        private static readonly Dictionary<string, FeatureCommand> FeatureCommands = new Dictionary<string, FeatureCommand>()
        {
            {".NET Framework 4.5 Features", new FeatureCommand(".NET Framework 4.5 Features", "NetFx4ServerFeatures", "")},
            {".NET Framework 4.5", new FeatureCommand(".NET Framework 4.5", "NetFx4", "")},
            {".NET Framework 4.5 Advanced Services", new FeatureCommand(".NET Framework 4.5 Advanced Services", "NetFx4-AdvSrvs", "")},
            {"ASP.NET 4.5", new FeatureCommand("ASP.NET 4.5", "NetFx4Extended-ASPNET45", "")},
            {"HTTP Activation 4.5", new FeatureCommand("HTTP Activation 4.5", "WCF-HTTP-Activation45", "")},
            {".NET Framework 3.5 Features", new FeatureCommand(".NET Framework 3.5 Features", "NetFx3", "NET-Framework")},
            {"HTTP Activation", new FeatureCommand("HTTP Activation", "WCF-HTTP-Activation", "NET-HTTP-Activation")},
            {"Windows Process Activation Service", new FeatureCommand("Windows Process Activation Service", "WAS-WindowsActivationService", "WAS")},
            {".NET Environment", new FeatureCommand(".NET Environment", "WAS-NetFxEnvironment", "WAS-NET-Environment")},
            {"Configuration APIs", new FeatureCommand("Configuration APIs", "WAS-ConfigurationAPI", "WAS-Config-APIs")},
            {"Process Model", new FeatureCommand("Process Model", "WAS-ProcessModel", "WAS-Process-Model")}
        };

        private string _featureFriendlyName = string.Empty;
        private FeatureCommand _featureCommandName;
        #endregion

        /// <summary>
        /// Each version property calls OperatingSystemVersion.IsValid on every read, and none of
        /// the answers is cached.
        /// </summary>
        private bool IsOS6_1
        {
            get
            {
                return OperatingSystemVersion.IsValid(false, "6.1");
            }
        }
        private bool IsOS6_2
        {
            get
            {
                return OperatingSystemVersion.IsValid(false, "6.2");
            }
        }
        public bool IsOS6_0
        {
            get
            {
                return OperatingSystemVersion.IsValid(false, "6.0");
            }
        }
        /// <summary>
        /// Used only on version 6.1, to choose between dism and the ServerManager commands.
        /// </summary>
        private bool IsWorkstation
        {
            get
            {
                return ((OSVersionInfo)OperatingSystemVersion.Current).OSProductType == OSProductType.Workstation;
            }
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            _featureFriendlyName = (String)new Resolver(element.SelectSingleNode("@featurename") as XmlAttribute);
            // For a name that is not a key, TryGetValue sets _featureCommandName to null.
            FeatureCommands.TryGetValue(_featureFriendlyName, out _featureCommandName);
        }

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("{0} Validate", _featureCommandName.FeatureFriendlyName);

            if (IsInstalled())
            {
                SC_Trace.Write("{0} is enabled.", _featureCommandName.FeatureFriendlyName);
                new MyResult(this, true);
            }
            else
            {
                SC_Trace.Write("{0} is not enabled.", _featureCommandName.FeatureFriendlyName);
                new MyResult(this, false);
            }
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start Repair for {0}", _featureFriendlyName);

            try
            {
                // If Install throws, the exception is traced and the method returns before
                // Validate, so no new validation runs.
                Install();
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception trying to Repair task: {0}", ex.ToString());
                return;
            }
            Validate();
        }

        /// <summary>
        /// Set only by IsInstalled, on version 6.2 when the feature is not enabled. MyResult's view
        /// reads it to add the restart notice.
        /// </summary>
        public bool SystemRestartRequired { get; set; }

        public bool IsInstalled()
        {
            string command = string.Empty;
            // Versions are tested from 6.2 down to 6.0, and the first that passes chooses the
            // command form. If none pass, the method returns false without running anything. For
            // example, a 6.1 workstation gets a dism /Get-FeatureInfo command with the Command2012
            // name, while a 6.1 server gets Get-WindowsFeature with the Command2008 name.
            if (IsOS6_2)
            {
                command = string.Concat(@"Get-WindowsOptionalFeature ", _featureCommandName.Command2012, @" ExpectedResult:Enabled");
            }
            else if (IsOS6_1)
            {
                if (IsWorkstation)
                {
                    command = @"dism " + "/Get-FeatureInfo /FeatureName:" + _featureCommandName.Command2012;
                }
                else //Server OS
                {
                    command = string.Concat(@"Get-WindowsFeature ", _featureCommandName.Command2008, @" Import-Module ServerManager OS6.1");
                }
            }
            else if (IsOS6_0)
            {
                command = string.Concat(@"ServerManagerCmd.exe -query ", _featureCommandName.Command2008);
            }
            else
            {
                return false;
            }

            bool installedStatus = PowerShellUtilWrapper.ExecuteCommand(command);
            
            // A second command, checking for the EnablePending state, runs only on 6.2 and only
            // after a negative check. Otherwise SystemRestartRequired keeps its previous value.
            if (!installedStatus && IsOS6_2)
            {
                //Take action to see if Restart pending.
                SystemRestartRequired = IsPendingRestart();
            }

            return installedStatus;
        }
        /// <summary>
        /// Follows the same branches as IsInstalled, using the enable or add form of each command.
        /// The outcome is only traced; OnRepair validates afterwards to learn whether the install
        /// worked.
        /// </summary>
        public void Install()
        {
            string command = string.Empty;
            if (IsOS6_2)
            {
                command = string.Concat(@"Enable-WindowsOptionalFeature ", _featureCommandName.Command2012, @" -Online");
            }
            else if (IsOS6_1)
            {
                if (IsWorkstation)
                {
                    command = @"dism " + "/Enable-Feature /FeatureName:" + _featureCommandName.Command2012;
                }
                else
                {
                    command = string.Concat(@"Add-WindowsFeature ", _featureCommandName.Command2008, @" Import-Module ServerManager OS6.1");
                }
            }
            else if (IsOS6_0)
            {
                command = string.Concat(@"ServerManagerCmd.exe -install ", _featureCommandName.Command2008);
            }
            bool result = PowerShellUtilWrapper.ExecuteCommand(command);
            SC_Trace.Write("Install completed for {0} Windows Feature: {1}", _featureFriendlyName, result);
        }

        private bool IsPendingRestart()
        {
            // Same feature name as the 6.2 check, but the expected state is EnablePending.
            string command = string.Concat(@"Get-WindowsOptionalFeature ", _featureCommandName.Command2012, @" ExpectedResult:EnablePending");
            return PowerShellUtilWrapper.ExecuteCommand(command);
        }

        #region FeatureCommand
        private class FeatureCommand
        {
            public string FeatureFriendlyName { get; private set; }
            public string Command2012 { get; private set; }
            public string Command2008 { get; private set; }

            public FeatureCommand(string featureFriendlyName, string feature2012Name, string feature2008Name)
            {
                FeatureFriendlyName = featureFriendlyName;
                Command2012 = feature2012Name;
                Command2008 = feature2008Name;
            }
        }
        #endregion

        public class MyResult : Result
        {

            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                IsInformation = false;
                IsSuccess = success;
                IsWarning = !(success);
                // Repair is offered exactly when the feature is missing.
                CanRepair = IsWarning;
                CanRepairAll = IsWarning;

                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                var task = Parent as WindowsFeatureTask;

                base.GenerateView(view);

                // IsWarning and CanRepair are set again during render from IsSuccess, so they
                // match the constructor's values.
                IsWarning = false;

                if (IsSuccess)
                {
                    // Everything is OK; show green
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText("The Windows Feature is installed.");
                    CanRepair = false;
                }
                else
                {
                    // Something is wrong; show orange, or indicate a warning
                    view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
                    // The restart notice appears before the install prompt when IsInstalled found
                    // the feature waiting for a restart.
                    if (task.SystemRestartRequired)
                    {
                        view.CreateText(TaskResources.ServerRoleFeatureRestartPending);

                    }

                    view.CreateText(String.Format("The {0} Windows Feature is not installed on this server. Click on the ‘Repair’ button to install it.", task._featureFriendlyName));
                    

                    // Parent.FailureNote is cast to string and shown only when it is non-empty.
                    if (!String.IsNullOrEmpty((String)Parent.FailureNote))
                    {
                        view.CreateText((String)Parent.FailureNote);
                    }
                    IsWarning = true;
                    CanRepair = true;
                }
            }
        }
    }
}
