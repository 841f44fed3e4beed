/*
 * Checks and sets the IIS settings that keep a web application warm. These are auto-start on the
 * application pool, AlwaysRunning start mode, preload on the virtual directory, and an idle
 * timeout of at least 24 hours. OnLoad reads the site, pool, component and information flag from
 * the task's XML element. OnValidate reads the live values into the task's properties, which
 * MyResult and its view read back. OnRepair writes all the settings and then validates again, so
 * the result shows what IIS reports after the attempt.
 */
using System;
using System.Xml;
using System.Text;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Windows;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class WebAppPerformance : Task
    {
        /// <summary>
        /// Set from the isInfoTask attribute. When true, MyResult shows the task as information
        /// only, with no pass or fail.
        /// </summary>
        public bool IsInformationTask { get; private set; }
        public bool AutoStart { get; private set; }
        public AppPoolStartMode StartMode { get; private set; }
        public bool PreLoadEnabled { get; private set; }
        public TimeSpan IdleTimeout { get; private set; }
        public string SiteName { get; private set; }
        public string AppPoolName { get; private set; }
        /// <summary>
        /// Virtual directory name, chosen in OnLoad from the comp attribute. It stays null for any
        /// comp value other than the two handled there.
        /// </summary>
        public string VDir { get; private set; }

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start validating of web application performance enhancements.");

            bool result = true;

            // On bools, &= does not short-circuit, so every read below still runs after an earlier
            // failure and all properties are filled for the view. The assignment also stores the
            // auto-start value in AutoStart.
            result &= AutoStart = IIS7WebFunctions.GetAppPoolAutoStart(AppPoolName);

            var startMode = new AppPoolStartMode();
            // To pass, the read must succeed and the mode must also be AlwaysRunning.
            result &= IIS7WebFunctions.GetAppPoolStartMode(AppPoolName, out startMode);
            result &= (startMode == AppPoolStartMode.AlwaysRunning);
            StartMode = startMode;

            bool preloadEnabled = false;
            result &= IIS7WebFunctions.GetVDirPreloadEnabled(SiteName, VDir, out preloadEnabled);
            result &= preloadEnabled;
            PreLoadEnabled = preloadEnabled;

            IdleTimeout = IIS7WebFunctions.GetAppPoolIdleTimeout(AppPoolName);
            // The timeout must be at least 24 hours. For example, a 20 minute timeout fails and
            // appears in the view as 0.3 hours.
            result &= IdleTimeout >= TimeSpan.FromHours(24);

            // create the result for this task.
            new MyResult(this, result);

            SC_Trace.WriteIndent("Done validating of web application performance enhancements.");
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start repair of web application performance enhancements.");
            // The settings are applied in order, and an exception skips the rest. The catch only
            // logs it, and Validate still runs afterwards, so the result shows whatever state was
            // reached.
            try
            {
                IIS7WebFunctions.SetAppPoolAutoStart(true, AppPoolName);
                IIS7WebFunctions.SetAppPoolStartMode(AppPoolStartMode.AlwaysRunning, AppPoolName);
                IIS7WebFunctions.SetAppPoolIdleTimeout(new TimeSpan(24, 0, 0), AppPoolName);
                if (OperatingSystemVersion.IsValid(false, "6.3")) // Windows Server 2012 R2 or greater
                {
                    IIS7WebFunctions.SetAppPoolIdleTimeoutAction("Suspend", AppPoolName);
                }
                
                IIS7WebFunctions.SetVDirPreloadEnabled(true, SiteName, VDir);
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not ensure performance enhancements. Exception caught: {0}", ex.Message);
            }

            Validate();
            
            SC_Trace.WriteUnindent("Done repairing performance enhancements.");
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            var isInfoAttr = element.SelectSingleNode("@isInfoTask", mgr) as XmlAttribute;
            
            if (isInfoAttr != null)
            {
                try
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other
                    // text throws and is caught, leaving the task as not information-only.
                    IsInformationTask = Convert.ToBoolean(isInfoAttr.Value);
                }
                catch
                {
                    IsInformationTask = false;
                }
            }
            var compAttr = element.SelectSingleNode("@comp", mgr) as XmlAttribute;
            if (compAttr != null)
            {
                // Only the two listed component codes set VDir. Any other value leaves it
                // unchanged.
                switch (compAttr.Value)
                {
                    case "WEB_SF":
                        VDir = "Designer";
                        break;
                    case "RUNTIME_SF":
                        VDir = "Runtime";
                        break;
                }
            }
            // Both values are read through Resolver and turned into strings by its explicit cast.
            SiteName = (String)new Resolver(element.SelectSingleNode("@siteName") as XmlAttribute);
            AppPoolName = (String)new Resolver(element.SelectSingleNode("@pool") as XmlAttribute);
        }
        
        public class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                // An information task sets only IsInformation and leaves the success, warning and
                // repair flags as the base constructor set them. Otherwise a failure counts as a
                // warning, and repair is allowed whether or not the check passed.
                if((Parent as WebAppPerformance).IsInformationTask)
                {
                    IsInformation = true;
                }
                else
                {
                    IsWarning = !(success);
                    IsSuccess = success;
                    CanRepair = true;
                    CanRepairAll = true;
                }
				Initialize();
			}

            public override void GenerateView(IDataView view)
            {
                var task = Parent as WebAppPerformance;

                base.GenerateView(view);

                if (IsInformation)
                {
                    view.CreateText(Resources.Line1Information).ForeColor = System.Drawing.Color.Blue;
                    view.CreateText(TaskResources.SmartFormsPerformance_Information);
                }
                else if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(TaskResources.SmartFormsPerformance_Pass);
                }
                else
                {
                    view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
                    view.CreateText(TaskResources.SmartFormsPerformance_Fail);
                }

                // Non-information results list the four values OnValidate stored. The idle timeout
                // is shown in hours to one decimal, so 24 hours prints as 24.0.
                if (!IsInformation)
                {
                    var sb = new StringBuilder();
                    
                    sb.AppendLine(String.Format(TaskResources.SmartFormsPerformance_AutoStart, task.AutoStart.ToString()));
                    sb.AppendLine(String.Format(TaskResources.SmartFormsPerformance_StartMode, task.StartMode.ToString()));
                    sb.AppendLine(String.Format(TaskResources.SmartFormsPerformance_PreLoadEnabled, task.PreLoadEnabled.ToString()));
                    sb.AppendLine(String.Format(TaskResources.SmartFormsPerformance_IdleTimeout, task.IdleTimeout.TotalHours.ToString("F1")));
                    view.CreateText(sb.ToString());
                }
			}
		}
    }
}
