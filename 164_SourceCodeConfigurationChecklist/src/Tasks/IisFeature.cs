/*
 * Checks and enables one IIS feature, chosen by the task's featurename attribute. OnLoad looks the
 * name up in a fixed table that pairs each feature with an optional-feature name and a role name.
 * IsInstalled and Install then pick a command string by operating system version and by
 * workstation or server type, and pass it to PowerShellUtilWrapper, whose bool result is the
 * answer. On version 6.2, a failed check also asks whether enabling is pending a restart, and
 * MyResult reads that flag to choose its message. Repair runs Install and then Validate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Windows;
using PowerShellUtilWrapper = SourceCode.Install.Windows.PowerShellUtilWrapper;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class IisFeature : Task
    {
        public string FriendlyName
        {
            get { return _featureFriendlyName; }
        }

        /// <summary>
        /// IsInstalled and Install try the three version checks from 6.2 down to 6.0; the first one
        /// that is true decides the command.
        /// </summary>
        public bool IsOS6_2
        {
            get { return OperatingSystemVersion.IsValid(false, "6.2"); }
        }

        public bool IsOS6_1
        {
            get { return OperatingSystemVersion.IsValid(false, "6.1"); }
        }

        public bool IsOS6_0
        {
            get { return OperatingSystemVersion.IsValid(false, "6.0"); }
        }

        /// <summary>
        /// Only consulted for version 6.1, where a workstation uses dism with the optional-feature
        /// name and a server uses the role name.
        /// </summary>
        public bool IsWorkstation
        {
            get { return ((OSVersionInfo)OperatingSystemVersion.Current).OSProductType == OSProductType.Workstation; }
        }

        // reboot required?
        public bool SystemRestartRequired { get; set; }

        private string _featureFriendlyName = string.Empty;

        /// <summary>
        /// Null until OnLoad finds a matching entry; every command builder reads it.
        /// </summary>
        private FeatureCommand _featureCommandName;

        /// <summary>
        /// Keyed by the exact friendly name used in the task XML, with the default case-sensitive
        /// comparer. The second name serves 6.2 and 6.1 workstations, the third serves 6.1 servers
        /// and 6.0; an empty third name means the entry has no role name there.
        /// </summary>
        private static readonly Dictionary<string, FeatureCommand> FeatureCommands = new Dictionary<string, FeatureCommand>
        {
            {"IIS Features", new FeatureCommand("IIS Features","IIS-WebServerRole","Web-Server")},
            {"World Wide Web Services", new FeatureCommand("World Wide Web Services","IIS-WebServer","Web-WebServer")},
            {"Application Development Features", new FeatureCommand("Application Development Features","IIS-ApplicationDevelopment","Web-App-Dev")},
            {".Net Extensibility 3.5", new FeatureCommand(".Net Extensibility 3.5","IIS-NetFxExtensibility","Web-Net-Ext")},
            {".Net Extensibility 4.5", new FeatureCommand(".Net Extensibility 4.5","IIS-NetFxExtensibility45","")},
            {"Application Initialization", new FeatureCommand("Application Initialization","IIS-ApplicationInit","")},
            {"ISAPI Extensions", new FeatureCommand("ISAPI Extensions","IIS-ISAPIExtensions","Web-ISAPI-Ext")},
            {"ISAPI Filters", new FeatureCommand("ISAPI Filters","IIS-ISAPIFilter","Web-ISAPI-Filter")},
            {"ASP.NET 3.5", new FeatureCommand("ASP.NET 3.5","IIS-ASPNET","Web-Asp-Net")},
            {"ASP.NET 4.5", new FeatureCommand("ASP.NET 4.5","IIS-ASPNET45","")},
            {"Common Http Features", new FeatureCommand("Common Http Features","IIS-CommonHttpFeatures","Web-Common-Http")},
            {"Default Document", new FeatureCommand("Default Document","IIS-DefaultDocument","Web-Default-Doc")},
            {"HTTP Errors", new FeatureCommand("HTTP Errors","IIS-HttpErrors","Web-Http-Errors")},
            {"HTTP Redirection", new FeatureCommand("HTTP Redirection","IIS-HttpRedirect","Web-Http-Redirect")},
            {"Static Content", new FeatureCommand("Static Content","IIS-StaticContent","Web-Static-Content")},
            {"Performance Features", new FeatureCommand("Performance Features","IIS-Performance","Web-Performance")},
            {"Dynamic Content Compression", new FeatureCommand("Dynamic Content Compression","IIS-HttpCompressionDynamic","Web-Dyn-Compression")},
            {"Static Content Compression", new FeatureCommand("Static Content Compression","IIS-HttpCompressionStatic","Web-Stat-Compression")},
            {"Security Features", new FeatureCommand("Security Features","IIS-Security","Web-Security")},
            {"Request Filtering", new FeatureCommand("Request Filtering","IIS-RequestFiltering","Web-Filtering")},
            {"URL Authorization", new FeatureCommand("URL Authorization","IIS-URLAuthorization","Web-Url-Auth")},
            {"Windows Authentication", new FeatureCommand("Windows Authentication","IIS-WindowsAuthentication","Web-Windows-Auth")},
        };

        /// <summary>
        /// Fixed after construction: the setters are private and only the constructor assigns them.
        /// </summary>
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

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            //<Task type="IisFeature" featurename="World Wide Web Services"/>
            _featureFriendlyName = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@featurename"));
            // featurename must match a table key exactly; otherwise TryGetValue sets the field to
            // null and the later validate and repair steps have no names to use.
            FeatureCommands.TryGetValue(_featureFriendlyName, out _featureCommandName);

        }

        protected override void OnValidate()
        {

            SC_Trace.WriteIndent("{0} Validate", _featureCommandName.FeatureFriendlyName);

            // The feature is either enabled (success) or not (a warning that offers Repair); no
            // other outcome is produced.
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
                // An exception here skips Validate, so the earlier result stays; only a normal
                // return re-checks the feature.
                Install();
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception trying to Repair task: {0}", ex.ToString());
                return;
            }
            Validate();
        }

        public bool IsInstalled()
        {
            var command = string.Empty;
            // Example for "World Wide Web Services": 6.2 builds "Get-WindowsOptionalFeature
            // IIS-WebServer ExpectedResult:Enabled", a 6.1 server builds "Get-WindowsFeature
            // Web-WebServer Import-Module ServerManager OS6.1", and 6.0 builds
            // "ServerManagerCmd.exe -query Web-WebServer".
            if (IsOS6_2)
            {
                command = "Get-WindowsOptionalFeature " + _featureCommandName.Command2012 + " ExpectedResult:Enabled";
            }
            else if (IsOS6_1)
            {
                if (IsWorkstation)
                {
                    command = "dism /Get-FeatureInfo /FeatureName:" + _featureCommandName.Command2012;
                }
                else
                {
                    command = "Get-WindowsFeature " + _featureCommandName.Command2008 + " Import-Module ServerManager OS6.1";
                }
            }
            else if (IsOS6_0)
            {
                command = "ServerManagerCmd.exe -query " + _featureCommandName.Command2008;
            }
            else
            {
                // Any other version reports not installed without running a command.
                return false;
            }

            var result = PowerShellUtilWrapper.ExecuteCommand(command);
            // The pending state is queried only on 6.2 and only when the check fails; otherwise
            // SystemRestartRequired keeps its previous value.
            if (!result && IsOS6_2)
            {
                SystemRestartRequired = IsPendingRestart();
            }
            return result;
        }

        public class MyResult : Result
        {
            /// <summary>
            /// Here success is passed to the base as well, and repair is offered only for a
            /// warning.
            /// </summary>
            public MyResult(Task parent, bool success) : base(parent, success)
            {
                IsInformation = false;
                IsSuccess = success;
                IsWarning = !success;
                CanRepair = IsWarning;
                CanRepairAll = IsWarning;

                Initialize();
            }

            public override void GenerateView(View.IDataView view)
            {

                var task = Parent as IisFeature;
                base.GenerateView(view);
                // IsWarning is cleared while the view is built and set again only on the failure
                // path, so a passing result ends with it false.
                IsWarning = false;
                if (IsSuccess)
                {
                    view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText("The feature has been installed.");
                    CanRepair = false;
                    return;
                }

                view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;

                // The restart message depends on SystemRestartRequired having been set by
                // IsInstalled on 6.2; other versions get the plain text.
                if (task.IsOS6_2)
                {
                    if (task.SystemRestartRequired)
                    {
                        view.CreateText(TaskResources.ServerRoleFeatureRestartPending);
                    }
                    else
                    {
                        view.CreateText(string.Format("The {0} role has not been installed on this server. Click on the ‘Repair’ button to install it.", task._featureFriendlyName));
                    }
                }
                else
                {
                    view.CreateText("The feature has not been installed.");
                }

                // FailureNote is shown only when its string form is non-empty.
                if (!string.IsNullOrEmpty((string)task.FailureNote))
                {
                    view.CreateText((string)task.FailureNote);
                }
                IsWarning = true;
                CanRepair = true;
            }
        }

        /// <summary>
        /// Mirrors IsInstalled with enabling verbs: for "ISAPI Filters" the command on 6.2 is
        /// "Enable-WindowsOptionalFeature IIS-ISAPIFilter" and on 6.0 it is "ServerManagerCmd.exe
        /// -install Web-ISAPI-Filter".
        /// </summary>
        public void Install()
        {
            var command = string.Empty;
            if (IsOS6_2)
            {
                command = "Enable-WindowsOptionalFeature " + _featureCommandName.Command2012;
            }
            else if (IsOS6_1)
            {
                if (IsWorkstation)
                {
                    command = "dism /Enable-Feature /FeatureName:" + _featureCommandName.Command2012;
                }
                else
                {
                    command = "Add-WindowsFeature " + _featureCommandName.Command2008 + " Import-Module ServerManager OS6.1";
                }
            }
            else if (IsOS6_0)
            {
                command = "ServerManagerCmd.exe -install " + _featureCommandName.Command2008;
            }

            var result = PowerShellUtilWrapper.ExecuteCommand(command);

            // The wrapper's result is only traced; OnRepair decides success by validating again.
            SC_Trace.Write("Install completed for {0} IIS Feature: {1}", _featureFriendlyName, result);

        }

        private bool IsPendingRestart()
        {
            // The same query as the 6.2 check in IsInstalled, but expecting EnablePending instead
            // of Enabled; the result becomes SystemRestartRequired.
            string command = "Get-WindowsOptionalFeature " + _featureCommandName.Command2012 + " ExpectedResult:EnablePending";
            return PowerShellUtilWrapper.ExecuteCommand(command);
        }

    }
}
