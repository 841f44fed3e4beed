/*
 * Runs when a process is loaded into the designer, rewrites legacy page-based data into the
 * form-based layout, and then drives a chain of calls to the forms web service. OnActivate
 * disables the wizard buttons, reads the SmartObject server connection and root URL, renames
 * legacy keys and XML tags in the process and its activities, sends a deployment check for forms
 * that are not live, and requests the workflow category. The category callback updates the process
 * category and starts validation, and the validation callback ends the page through
 * ValidationCompleted. The fields hold the connection data, the shared SOAP client and the done
 * and error flags that these callbacks read in sequence.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows;
using System.ServiceModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.LoadPreProcessor
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public partial class LoadPreProcessor : PluginControlBase
    {
        #region Private class members
        /// <summary>
        /// Set to false on activation and to true only in ValidationCompleted; CanFinish returns
        /// it, so the wizard cannot finish until a validation callback has run.
        /// </summary>
        private bool _isDone;
        /// <summary>
        /// Cast from the OnActivate argument and used later to set button states, listen for Closed
        /// and call InvokeFinish.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Filled from the Property named SmartObjectServer in the input data and passed to every
        /// service call; it stays empty if that lookup throws.
        /// </summary>
        private string _smoConnection = string.Empty;
        /// <summary>
        /// The service path "EventWeb/FormsWebService.asmx" is appended to this text directly, with
        /// no separator added between them.
        /// </summary>
        private string _rootUrl = string.Empty;
        /// <summary>
        /// Created on demand in OnActivate and replaced in ValidateProcess; each completion handler
        /// is attached to whichever instance is current at that moment.
        /// </summary>
        private FormsWebServiceSoapClient soapClient;
        /// <summary>
        /// Set to true by AddMessage whenever an error line is added. Once true,
        /// ValidationCompleted leaves the wizard open instead of finishing it automatically.
        /// </summary>
        private bool _validationError;
        #endregion

        #region Constructors

        public LoadPreProcessor()
        {
            InitializeComponent();
            // ValidationCompleted later replaces this heading with the finished title.
            MainHeading.Text = Resources.LoadPreprocessor_Title;
        }

        #endregion
        /// <summary>
        /// The host passes its callback typed as object. It is cast to
        /// OnPluginInitializationCompleted and invoked at once, so the page reports that it is
        /// ready synchronously. With any other argument type the as-cast yields null and the call
        /// throws.
        /// </summary>
        public override void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        /// <summary>
        /// Builds a basic HTTP binding for the given security mode, with size limits raised to
        /// int.MaxValue so large process XML fits. The timeouts are 59 minutes to close, 53 to
        /// open, 30 to receive and 21 to send.
        /// </summary>
        private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding myBinding = new BasicHttpBinding(securityMode);
            try
            {
                myBinding.MaxBufferSize = int.MaxValue;
                myBinding.MaxReceivedMessageSize = int.MaxValue;
                myBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                myBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                myBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                myBinding.SendTimeout = new TimeSpan(0, 21, 0);
                // The mode is already passed to the constructor; setting it again here leaves the
                // binding in the same mode.
                myBinding.Security.Mode = securityMode;

                return myBinding;
            }
            finally
            {
                if (myBinding != null)
                {
                    myBinding = null;
                }
            }
        }
        public override void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            base.OnActivate(wizardContainer, parent, allPages);
            // Reset so that a page activated again cannot report finished before its new
            // validation round completes.
            _isDone = false;

            _wizardContainer = wizardContainer as WizardContainer;
            // All four button states are turned off; only ValidationCompleted turns the third one
            // back on.
            _wizardContainer.OverrideButtonStates(false, false, false, false);

            try
            {
                // InputData is XML. The XPath picks the Property whose Name child is
                // SmartObjectServer, then reads its Value child. If that Property is missing,
                // Element is called on null and throws; the catch shows the message, and _rootUrl
                // is then never assigned either.
                XDocument d = XDocument.Parse(MainApplicationControl.InputData);
                _smoConnection = d.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;
                _rootUrl = MainApplicationControl.RootURL;
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }

            

            // Changing legacy FormsPages to FormsForms
            if (MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("FormsPages"))
            {

                // The legacy "FormsPages" entry is always removed. Its value moves to "FormsForms"
                // only when that key is absent, so an existing FormsForms value wins and the
                // legacy value is dropped.
                string x = "";
                x = MainApplicationControl.Process.ContextBrowserParameters["FormsPages"];
                MainApplicationControl.Process.ContextBrowserParameters.Remove("FormsPages");

                if (!MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("FormsForms"))
                {
                    MainApplicationControl.Process.ContextBrowserParameters.Add("FormsForms", x);

                }

            }
            // The same move from FormsPages to FormsForms is applied to the ribbon bar parameters.
            if (MainApplicationControl.Process.RibbonBarParameters.ContainsKey("FormsPages"))
            {
                string y = "";
                y = MainApplicationControl.Process.RibbonBarParameters["FormsPages"];
                MainApplicationControl.Process.RibbonBarParameters.Remove("FormsPages");

                if (!MainApplicationControl.Process.RibbonBarParameters.ContainsKey("FormsForms"))
                {
                    MainApplicationControl.Process.RibbonBarParameters.Add("FormsForms", y);

                }
            }

            //Remove stuff in ProcessSetting
            if (MainApplicationControl.Process.SettingsData != "")
            {
                // SettingsData is a fragment that can hold several sibling elements, so it is
                // wrapped in a Settings root before parsing. The renames are plain string
                // replacements: "<PageSettings><Page>x</Page></PageSettings>" becomes
                // "<FormSettings><Form>x</Form></FormSettings>". Tags that carry attributes are
                // not matched.
                if (XElement.Parse("<Settings>" + MainApplicationControl.Process.SettingsData + "</Settings>").XPathSelectElement("PageSettings") != null)
                {
                    AddMessage(Resources.LoadPreprocessor_ProcessSettings);
                    string ss = MainApplicationControl.Process.SettingsData;
                    ss = ss.Replace("<PageSettings>", "<FormSettings>");
                    ss = ss.Replace("</PageSettings>", "</FormSettings>");
                    ss = ss.Replace("<Page>", "<Form>");
                    ss = ss.Replace("</Page>", "</Form>");
                    ss = ss.Replace("<SourceType>Page</SourceType>", "<SourceType>Form</SourceType>");
                    MainApplicationControl.Process.SettingsData = ss;
                }

                // Everything from here through the deployment check runs only when the process
                // SettingsData is not empty. It builds a Data element holding one Act per form
                // that General.IsActivityLive reports as not live.
                string processFQN = General.GetProcessFQN();
                XElement elData = new XElement("Data");
                XElement elProcessSettings = XElement.Parse("<Settings>" + MainApplicationControl.Process.SettingsData + "</Settings>");
                if (!General.IsActivityLive(elProcessSettings))
                {
                    // The start form is looked up under FormSettings/Form first and falls back to
                    // a top-level Form element. It is read from the settings after the renames
                    // above.
                    XElement startForm = elProcessSettings.XPathSelectElement("FormSettings/Form") != null ? elProcessSettings.XPathSelectElement("FormSettings/Form") : elProcessSettings.XPathSelectElement("Form");
                    if (startForm != null)
                    {
                        XElement act = new XElement("Act");
                        act.SetAttributeValue("IsStart", true);
                        act.SetAttributeValue("FQN", processFQN);
                        // The text of the Form element is itself XML, so it is parsed a second
                        // time to get the id from General.GetFormId.
                        XElement form = XElement.Parse(startForm.Value);
                        act.SetAttributeValue("Form", General.GetFormId(form));
                        elData.Add(act);
                    }

                }

                // The activity Acts are added after the start Act, and each one is flagged IsStart
                // false.
                foreach (Activity activity in MainApplicationControl.Process.Activities)
                {
                    if (!string.IsNullOrEmpty(activity.FormPluginData))
                    {
                        XElement elActivitySettings = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
                        if (!General.IsActivityLive(elActivitySettings))
                        {
                            XElement elActivityForm = elActivitySettings.XPathSelectElement("FormSettings/Form");
                            if (elActivityForm != null)
                            {
                                XElement act = new XElement("Act");
                                act.SetAttributeValue("IsStart", false);
                                // The activity FQN is the process FQN, a backslash and the
                                // activity name; for example, process "P" with activity "A" gives
                                // "P\A".
                                act.SetAttributeValue("FQN", processFQN + "\\" + activity.Name);
                                XElement form = XElement.Parse(elActivityForm.Value);
                                act.SetAttributeValue("Form", General.GetFormId(form));
                                elData.Add(act);
                            }
                        }

                    }
                }

                if (this.soapClient == null)
                {
                    EndpointAddress endpoint = new EndpointAddress(_rootUrl + "EventWeb/FormsWebService.asmx");
                    BasicHttpBinding binding = General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                    soapClient = new FormsWebServiceSoapClient(binding, endpoint);
                }

                // The handler is attached before the asynchronous call starts, and the reply is
                // handled in soapClient_CheckIfDeployedCompleted. This check does not block the
                // rest of OnActivate, so its result can arrive before or after the category
                // request below.
                soapClient.CheckIfDeployedCompleted += new EventHandler<CheckIfDeployedCompletedEventArgs>(soapClient_CheckIfDeployedCompleted);
                soapClient.CheckIfDeployedAsync(elData.ToString(),
                                                 _smoConnection);

            }

            // The second pass over the activities patches the event wizard XML, renames legacy
            // tags in the activity settings and upgrades legacy user task plugins.
            foreach (Activity activity in MainApplicationControl.Process.Activities)
            {
                if (!string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    // load Call subprocess wizardEventXml
                    XElement xEventWizard = XElement.Parse(activity.WizardEventXml);
                    // For the "Call Sub Process" event, the page entry whose text is the IPCPage4
                    // class name is removed from the wizard page list, and the XML is written
                    // back.
                    if (xEventWizard.Attribute("name").Value.Equals("Call Sub Process") && xEventWizard.XPathSelectElement("EventPageDetails/SilverlightWizard/Pages/Page[text()='SourceCode.WebDesigner.Designer.Events.IPC.IPCPage4']") != null)
                    {
                        xEventWizard.XPathSelectElement("EventPageDetails/SilverlightWizard/Pages/Page[text()='SourceCode.WebDesigner.Designer.Events.IPC.IPCPage4']").Remove();
                        activity.WizardEventXml = xEventWizard.ToString();
                    }
                    //handle the case where event wizard refers to SmartWizard plugin Pages. Changing XML to make plugin compatible with new SmartObjectHelper HandsOn.
                    if (xEventWizard.XPathSelectElement("EventPageDetails/Type")!=null && xEventWizard.XPathSelectElement("EventPageDetails/Type").Value.ToLowerInvariant().Equals("smartwizard"))
                    {
                        // For each GetSmartObjectsForServiceFolders method that has a Properties
                        // child, a SmartObjectValue property is added if it is missing.
                        // SmartObjectName then gets a default InputProperty and, when possible, an
                        // InputControl.
                        foreach (XElement methodtag in xEventWizard.XPathSelectElements("//Method[@Name='GetSmartObjectsForServiceFolders']"))
                        {
                            if (methodtag.Element("Properties") != null)
                            {
                                if (methodtag.XPathSelectElement("Properties/Property[@Name='SmartObjectValue']") == null)
                                {
                                    // The added element is <Property Name="SmartObjectValue"
                                    // ReturnProperty="SmartObjectValue"/>.
                                    XElement NewSmartobjectValue = new XElement("Property");
                                    NewSmartobjectValue.Add(new XAttribute("Name", "SmartObjectValue"));
                                    NewSmartobjectValue.Add(new XAttribute("ReturnProperty", "SmartObjectValue"));
                                    methodtag.Element("Properties").Add(NewSmartobjectValue);
                                }
                                if (methodtag.XPathSelectElement("Properties/Property[@Name='SmartObjectName']") != null)
                                {
                                    XElement SmartobjectControlTag = methodtag.XPathSelectElement("Properties/Property[@Name='SmartObjectName']");
                                    if (SmartobjectControlTag.Attribute("InputControl") == null)
                                    {
                                        string SmartobjectControlValue = string.Empty;
                                        // InputControl is copied from ParentCategoryFullPath only
                                        // when that property exists and has a non-empty
                                        // InputControl. Otherwise SmartObjectName is left without
                                        // the attribute.
                                        if (methodtag.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']") != null && methodtag.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']").Attribute("InputControl") != null)
                                        {
                                            SmartobjectControlValue = methodtag.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']").Attribute("InputControl").Value;
                                        }
                                        if (!string.IsNullOrEmpty(SmartobjectControlValue))
                                        {
                                            SmartobjectControlTag.Add(new XAttribute("InputControl", SmartobjectControlValue));
                                        }
                                    }
                                    if (SmartobjectControlTag.Attribute("InputProperty") == null)
                                    {
                                        // An InputProperty that is already there is kept; only a
                                        // missing one gets "SelectedItemId".
                                        SmartobjectControlTag.Add(new XAttribute("InputProperty", "SelectedItemId"));
                                    }
  
                                }
                            }
                            // The whole document is serialized after each matching method, so the
                            // final write contains every edit made so far.
                            activity.WizardEventXml = xEventWizard.ToString();
                        }
                    }
                }

                //Remove stuff in ActivitySettings
                if (activity.FormPluginData != null && activity.FormPluginData != "")
                {
                    // This applies the same tag renames as for the process settings, and adds a
                    // message that names the activity by its display name.
                    XElement elFormOfActivitySetting = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
                    if (elFormOfActivitySetting.XPathSelectElement("PageSettings") != null)
                    {
                        AddMessage(string.Format(Resources.LoadPreprocessor_ActivitySettings, activity.DisplayName));
                        string aa = activity.FormPluginData;
                        aa = aa.Replace("<PageSettings>", "<FormSettings>");
                        aa = aa.Replace("</PageSettings>", "</FormSettings>");
                        aa = aa.Replace("<Page>", "<Form>");
                        aa = aa.Replace("</Page>", "</Form>");
                        aa = aa.Replace("<SourceType>Page</SourceType>", "<SourceType>Form</SourceType>");
                        activity.FormPluginData = aa;
                    }

                    // The data is parsed again so that the IsWizardRun reset works on the renamed
                    // text. RuleSettings/IsWizardRun is forced to "false" when it exists.
                    elFormOfActivitySetting = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
                    if (elFormOfActivitySetting.XPathSelectElement("RuleSettings/IsWizardRun") != null)
                    {
                        elFormOfActivitySetting.XPathSelectElement("RuleSettings/IsWizardRun").Value = "false";

                    }

                    // Concatenating the child elements drops the Settings wrapper and stores a
                    // fragment again. This reserializes the data of every activity that has
                    // settings, even when nothing changed.
                    activity.FormPluginData = string.Concat(elFormOfActivitySetting.Elements());

                }

                // handling UserTask Plugin Data 
                if (IsUserTaskPlugin(activity))
                {
                    // upgrade legacy Client Event plugin
                    UpgradeSFUserTaskClient(activity);
                }
            }


            // The category reply drives the next step: soapClient_GetWorkflowCategoryCompleted
            // updates the category and starts validation.
            try
            {
                if (this.soapClient == null)
                {
                    EndpointAddress endpoint = new EndpointAddress(_rootUrl + "EventWeb/FormsWebService.asmx");
                    BasicHttpBinding binding = General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                    soapClient = new FormsWebServiceSoapClient(binding, endpoint);
                }
                soapClient.GetWorkflowCategoryCompleted += new EventHandler<GetWorkflowCategoryCompletedEventArgs>(soapClient_GetWorkflowCategoryCompleted);
                // The process ID is converted to text and parsed as an int. Text that is not an
                // integer throws, and the catch below shows the message.
                soapClient.GetWorkflowCategoryAsync(_smoConnection,
                                                 int.Parse(MainApplicationControl.Process.ID.ToString()));

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Replaces a Page2 popup plugin entry with a Summary element that targets Activity. The
        /// new element holds the Forms .bin file, a Page3 popup and empty Validator and InitData
        /// elements.
        /// </summary>
        private void UpgradeSFUserTaskClient(Activity _activity)
        {
            if (!string.IsNullOrEmpty(_activity.Plugin))
            {
                XElement pluginData = XElement.Parse(_activity.Plugin);
                foreach (XElement popUp in pluginData.XPathSelectElements("/PopupPlugins/PopupPlugin"))
                {
                    if (popUp.Value.Equals("SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page2"))
                    {
                        popUp.Remove();
                        XElement summaryTabs = new XElement("Summary", new XAttribute("Target", "Activity"));
                        summaryTabs.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                        XElement popPlug = new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page3"));
                        summaryTabs.Add(popPlug);
                        summaryTabs.Add(new XElement("Validator"));
                        summaryTabs.Add(new XElement("InitData"));
                        // The Summary element is inserted directly after the Images element, so
                        // the plugin data must contain Images for each Page2 entry found.
                        XElement imageStackNode = pluginData.XPathSelectElement("/Images");
                        imageStackNode.AddAfterSelf(summaryTabs);
                    }
                }
                // Wrapping the data in Settings and then joining its children turns the edited
                // plugin root back into a string without the wrapper.
                XDocument updatedDoc = XDocument.Parse("<Settings>" + pluginData + "</Settings>");
                string updatedXml = string.Empty;
                foreach (XElement aa in updatedDoc.Root.Elements())
                {
                    updatedXml += aa.ToString();
                }
                _activity.Plugin = updatedXml;
            }

        }
        /// <summary>
        /// Returns true only when the File child equals the Forms .bin and EventWizard/Class names
        /// the FormsClientEvent class. Empty plugin data, another file, a missing EventWizard or
        /// any other class all give false.
        /// </summary>
        private static bool IsUserTaskPlugin(Activity activity)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(activity.Plugin))
            {
                XElement plugin = XElement.Parse(activity.Plugin);
                if (plugin != null)
                {
                    XElement title = plugin.XPathSelectElement("File");
                    if (title != null)
                    {
                        if (title.Value.Equals("SourceCode.WebDesigner.DesignerPlugin.Forms.bin")) // SourceCode.WebDesigner.DesignerPlugin.Forms plugin
                        {
                            result = true;
                        }

                    }
                    if (result) //SourceCode.WebDesigner.DesignerPlugin.Forms plugin
                    {
                        XElement wizardEvent = plugin.XPathSelectElement("EventWizard");
                        if (wizardEvent != null)
                        {
                            XElement eventClass = wizardEvent.XPathSelectElement("Class");
                            if (eventClass != null)
                            {
                                // check if this is Legacy SmartFormUserTask Plugin

                                if (eventClass.Value.Equals("SourceCode.WebDesigner.Authoring.ClientEvent.FormsClientEvent"))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the deployment check reply. A transport error or a result that starts with
        /// "&lt;Error&gt;" is shown as a message. Otherwise each Act returned is marked Legacy and
        /// listed in one warning.
        /// </summary>
        private void soapClient_CheckIfDeployedCompleted(object sender, CheckIfDeployedCompletedEventArgs e)
        {
            
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorMessage = string.Empty;
                if (e.Error != null)
                {
                    errorMessage = e.Error.Message;
                }
                else
                {
                    // In an error payload the text of the element is the message, for example
                    // "<Error>text</Error>" yields "text".
                    errorMessage = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorMessage, false);
            }
            else
            {
                XElement elResults = XElement.Parse(e.Result);
                // Numbering starts at 1 and goes up by one per Act. For example, two Acts produce
                // "\t1. …" and "\t2. …" and leave startJ at 3, so the warning is shown; with no
                // Acts it stays at 1 and nothing is shown.
                int startJ = 1;
                StringBuilder sbStartEvents = new StringBuilder();

                foreach (XElement act in elResults.Elements("Act"))
                {
                    // A start Act sets the process settings Data element to "Legacy", creating it
                    // when it is absent, and stores the settings again without the wrapper.
                    if (bool.Parse(act.Attribute("IsStart").Value))
                    {
                        sbStartEvents.AppendLine(string.Format("\t{0}. {1}", startJ, Resources.StartEventText));
                        XElement elProcessSettings = XElement.Parse("<Settings>" + MainApplicationControl.Process.SettingsData + "</Settings>");
                        XElement elOnline = elProcessSettings.Element("Data");
                        if (elOnline == null)
                        {
                            elProcessSettings.Add(new XElement("Data") { Value = "Legacy" });
                        }
                        else
                        {
                            elOnline.Value = "Legacy";
                        }

                        string update = string.Empty;
                        foreach (XElement el in elProcessSettings.Elements())
                        {
                            update += el.ToString();
                        }
                        MainApplicationControl.Process.SettingsData = update;
                    }
                    else
                    {
                        // A non-start Act carries a Name attribute that is matched against the
                        // activity names to mark that activity Legacy.
                        string AssociatedPageName = act.Attribute("Name").Value;
                        sbStartEvents.AppendLine(string.Format("\t{0}. {1}", startJ, AssociatedPageName));
                        SetUserTaskOnlineStatus(AssociatedPageName, "Legacy");
                    }
                    startJ++;
                }

                if (startJ > 1)
                {
                    string message = Resources.UpgradeStartEventWarning;
                    message = message + "\n" + sbStartEvents.ToString();
                    MainPage.ShowMessage(message, false);
                }
            }
        }

        /// <summary>
        /// Sets the Data element inside FormPluginData for each activity whose name equals the
        /// given name exactly (ordinal, case-sensitive), creating the element when needed. The data
        /// is wrapped in an Act root for parsing and unwrapped when written back.
        /// </summary>
        private void SetUserTaskOnlineStatus(string clientEventName, string onlineStatus)
        {
            foreach (Activity activity in MainApplicationControl.Process.Activities)
            {
                if (string.Equals(activity.Name, clientEventName))
                {
                    XElement elFormOfActivity = XElement.Parse("<Act>" + activity.FormPluginData + "</Act>");
                    XElement elOnline = elFormOfActivity.Element("Data");
                    if (elOnline == null)
                    {
                        elFormOfActivity.Add(new XElement("Data") { Value = onlineStatus });
                    }
                    else
                    {
                        elOnline.Value = onlineStatus;
                    }
                    string update = string.Empty;
                    foreach (XElement el in elFormOfActivity.Elements())
                    {
                        update += el.ToString();
                    }
                    activity.FormPluginData = update;
                }
            }
        }
        /// <summary>
        /// Handles the category reply. On success it reads Name, DisplayName, FullPath and Id and
        /// copies them to the process only when the name differs, ignoring case. Validation then
        /// starts even if the reply had no child elements; it does not start on an error.
        /// </summary>
        void soapClient_GetWorkflowCategoryCompleted(object sender, GetWorkflowCategoryCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;
                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        errorMessage = XElement.Parse(e.Result).Value;
                    }
                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    string currentCategoryName = string.Empty;
                    string currentCategoryDisplayName = string.Empty;
                    string currentCategoryFullPath = string.Empty;
                    string currentCategoryId = string.Empty;

                    XElement workflowCategoryInfoXml = XElement.Parse(e.Result);
                    if ( workflowCategoryInfoXml.HasElements)
                    {
                        currentCategoryName = workflowCategoryInfoXml.Element("Name").Value;
                        currentCategoryDisplayName = workflowCategoryInfoXml.Element("DisplayName").Value;
                        currentCategoryFullPath = workflowCategoryInfoXml.Element("FullPath").Value;
                        currentCategoryId = workflowCategoryInfoXml.Element("Id").Value;

                        if (!String.Equals(MainApplicationControl.Process.CategoryName, currentCategoryName, StringComparison.OrdinalIgnoreCase))
                        {
                            MainApplicationControl.Process.CategoryName = currentCategoryName;
                            MainApplicationControl.Process.CategoryDisplayName = currentCategoryDisplayName;
                            MainApplicationControl.Process.CategoryFullPath = currentCategoryFullPath;
                            // A non-numeric Id throws here. The catch shows the message, and
                            // validation is not started.
                            MainApplicationControl.Process.CategoryId = Int32.Parse(currentCategoryId);
                        }
                    }
                    // General.GetValidationXml builds the request body from the connection, and
                    // ValidateProcess sends it.
                    ValidateProcess(_smoConnection, _rootUrl, General.GetValidationXml(_smoConnection));
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Marks the page done, stops the loading animation and enables only the third button. When
        /// the flag is true, it listens for the wizard closing so that it can return to the source.
        /// It finishes the wizard automatically only when no error line was added.
        /// </summary>
        void ValidationCompleted(bool errorOccuredWhileValidating)
        {
            MainHeading.Text = Resources.LoadPreprocessor_TitleFinished;
            _isDone = true;
            Loader.StopAnimation();

            if (errorOccuredWhileValidating)
            {
                _wizardContainer.Closed += new System.EventHandler(_wizardContainer_Closed);
            }

            _wizardContainer.OverrideButtonStates(false, false, true, false);

            if (!_validationError)
            {
                _wizardContainer.InvokeFinish();
            }
        }

        /// <summary>
        /// Unsubscribes first so the return runs once per subscription. It navigates only when the
        /// input data yields a non-empty close URL.
        /// </summary>
        private void _wizardContainer_Closed(object sender, System.EventArgs e)
        {
            _wizardContainer.Closed -= new System.EventHandler(_wizardContainer_Closed);

            //Cancel invoked, should return to source
            string returnURL = MainApplicationControl.LoadCloseURLFromInputData();

            if (!String.IsNullOrEmpty(returnURL))
            {
                MainApplicationControl.ReturnToSource(returnURL);
            }
        }

        /// <summary>
        /// Always builds a new client, which replaces the shared one, and attaches only the
        /// validation completion handler to it.
        /// </summary>
        private void ValidateProcess(string smoConnection, string rootURL, XElement elValidationInfo)
        {
            try
            {
                EndpointAddress endpoint = new EndpointAddress(rootURL + "EventWeb/FormsWebService.asmx");
                BasicHttpBinding binding = General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                soapClient = new FormsWebServiceSoapClient(binding, endpoint);
                soapClient.ValidateProcessXmlCompleted += new EventHandler<ValidateProcessXmlCompletedEventArgs>(soapClient_ValidateProcessXmlCompleted);
                soapClient.ValidateProcessXmlAsync(elValidationInfo, smoConnection);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        private void soapClient_ValidateProcessXmlCompleted(object sender, ValidateProcessXmlCompletedEventArgs e)
        {
            try
            {

                // The prefix "<Error" without the closing bracket also matches an error element
                // that carries attributes, such as checkInError.
                if (e.Error != null || e.Result.StartsWith("<Error"))
                {
                    string errorMessage = string.Empty;
                    bool checkInError = false;

                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        XElement xError = XElement.Parse(e.Result);
                        errorMessage = xError.Value;
                        // An error payload must carry a checkInError attribute holding "true" or
                        // "false". A missing attribute or another value throws, and the outer
                        // catch then shows the message and completes with false.
                        checkInError = bool.Parse(xError.Attribute("checkInError").Value);
                    }

                    // A check-in error is listed on the page and completes validation. Any other
                    // error shows a message and then completes validation.
                    if (checkInError)
                    {
                        // Adding the message as an error sets _validationError, so the wizard
                        // stays open. Passing true makes closing it return to the source.
                        AddMessage(errorMessage, true);
                        ValidationCompleted(true);
                    }
                    else
                    {
                        // This path adds no error line, so unless earlier errors were listed,
                        // ValidationCompleted finishes the wizard automatically.
                        MainPage.ShowMessage(errorMessage, false);
                        ValidationCompleted(false);
                    }
                }
                else
                {
                    XElement elResults = XElement.Parse(e.Result);
                    // Each error returned by General.GetValidationErrors is listed in red. Any one
                    // of them stops the automatic finish.
                    string[] errors = General.GetValidationErrors(elResults).ToArray();
                    foreach (string error in errors)
                    {
                        AddMessage(error, true);
                    }

                    ValidationCompleted(false);
                }
            }
            catch (Exception ex)
            {
                // Any exception while handling the reply still completes validation, so the page
                // never stays undone after this callback.
                MainPage.ShowMessage(ex.Message, false);
                ValidationCompleted(false);
            }

        }

        /// <summary>
        /// Appends a wrapping TextBlock to ItemsStack. Errors use opaque red (alpha 255, red 200)
        /// and set _validationError; other lines use the TextFontColor resource. The font resources
        /// must exist in the application resources, or the casts throw.
        /// </summary>
        private void AddMessage(string value, bool isError)
        {
            if (isError)
            {
                _validationError = true;
            }

            TextBlock textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = value };
            textBlock.Foreground = isError ? new SolidColorBrush(Color.FromArgb(255, 200, 0, 0)) : (System.Windows.Media.SolidColorBrush)Application.Current.Resources["TextFontColor"];
            textBlock.FontFamily = (System.Windows.Media.FontFamily)Application.Current.Resources["TextFontName"];
            textBlock.FontSize = (double)Application.Current.Resources["TextFontSize"];
            textBlock.Margin = new Thickness(2, 2, 2, 2);
            TextBlock messageItem = textBlock;
            ItemsStack.Children.Add(messageItem);
        }

        /// <summary>
        /// Adds an informational line that does not affect the finish decision.
        /// </summary>
        private void AddMessage(string value)
        {
            AddMessage(value, false);
        }

        #region IDesignerUI Members

        /// <summary>
        /// This page needs neither the context browser nor an icon.
        /// </summary>
        public override bool RequiresContextBrowser
        {
            get { return false; }
        }

        public override bool RequiresIcon
        {
            get { return false; }
        }

        public override string PageTitle
        {
            get { return Resources.LoadPreprocessor_Heading; }
        }

        /// <summary>
        /// The showMessage argument is ignored; the result is just whether validation has
        /// completed.
        /// </summary>
        public override bool CanFinish(bool showMessage)
        {
            return _isDone;
        }

        #endregion
    }
}
