/*
 * Runs when a wizard page opens, to check and upgrade a process definition for SharePoint 2013
 * before the wizard finishes. OnActivate reads the host's InputData XML, removes duplicate
 * reference fields, and asks a SOAP service to check the folio fields. The SOAP callback, or
 * OnActivate itself when there is nothing to send, reports the results and calls
 * ValidationCompleted, which finishes the wizard unless an error was reported. OnActivate also
 * starts a second asynchronous deploy check and rewrites each activity's wizard, form and plugin
 * XML in place. Messages go into ItemsStack through AddMessage, and any error message blocks the
 * automatic finish.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Xml.XPath;
    using System.Windows.Media;
    using System.Text;
    using System.ServiceModel;
    using System.Collections;
    using System.Linq;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using static Sourcecode.WebDesigner.Designer.Page;

    public partial class LoadPreProcessor : PluginControlBase
    {
        /// <summary>
        /// Set only by ValidationCompleted and reset by OnActivate; CanFinish returns it, so the
        /// wizard cannot finish while the service check is still running.
        /// </summary>
        private bool _isDone = false;
        /// <summary>
        /// Set in OnActivate from the host's container argument; ValidationCompleted uses it to
        /// change the buttons and to invoke Finish.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        public LoadPreProcessor()
        {
            this.InitializeComponent();
            // The heading starts with the loading title; ValidationCompleted replaces it with the
            // finished title.
            MainHeading.Text = Properties.Resources.LoadPreprocessor_Title;
        }

        /// <summary>
        /// This page needs no context browser.
        /// </summary>
        public override bool RequiresContextBrowser
        {
            get { return false; }
        }

        /// <summary>
        /// This page shows no icon.
        /// </summary>
        public override bool RequiresIcon
        {
            get { return false; }
        }

        public override string PageTitle
        {
            get { return Properties.Resources.LoadPreprocessor_Heading; }
        }

        /// <summary>
        /// showMessage is ignored; the answer depends only on whether ValidationCompleted has run.
        /// </summary>
        public override bool CanFinish(bool showMessage)
        {
            return _isDone;
        }

        /// <summary>
        /// The argument must be an OnPluginInitializationCompleted delegate; it is called at once,
        /// so the host is told straight away that initialization is done.
        /// </summary>
        public override void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted).Invoke();
        }
        /// <summary>
        /// This will will make sure that the correct http or https binding is returned
        /// </summary>
        private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            // Builds the binding for the folio-field service call in OnActivate; DoUpgradeCheck
            // builds its own binding through Helpers.General instead.
            BasicHttpBinding binding = null;
            try
            {
                binding = new BasicHttpBinding(securityMode);
                // Buffer and message limits are set to int.MaxValue so large property-field XML
                // replies are not rejected by the default size limits.
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                // Timeouts are given in minutes: 59 to close, 53 to open, 30 to receive and 21 to
                // send.
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                // The mode was already passed to the constructor; setting it again leaves the
                // result unchanged.
                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                if (binding != null)
                    binding = null;
            }
        }

        #region IWizardPlugin Members

        /// <summary>
        /// SmartObject server connection string taken from InputData in OnActivate; both service
        /// calls send it.
        /// </summary>
        string hostServerConnectionString = "";
        /// <summary>
        /// Root URL and service path, filled in by OnActivate and joined by DoUpgradeCheck when it
        /// has to build its own client.
        /// </summary>
        private string _rootUrl = string.Empty;
        private string _sharepointservice = string.Empty;
        /// <summary>
        /// The fields from here to _defaultDisplayForm are filled once, on the first GetTaskItemUrl
        /// call, and then reused for every later activity.
        /// </summary>
        private string _sharePointSiteURL = string.Empty;
        private string _spDefaultRuntimeRelativeUrl = string.Empty;
        private string _currentEnvironmentFieldName = string.Empty;
        private string _currentEnvironmentFieldValue = string.Empty;
        private string _k2ApplicationFormsBaseURL = string.Empty;
        private string _listSmartObjectGuid = string.Empty;
        private string _listSmartObjectSystemName = string.Empty;
        private string _listSmartObjectDisplayName = string.Empty;
        private string _source = string.Empty;
        private string _defaultEditForm = string.Empty;
        private string _defaultDisplayForm = string.Empty;
        /// <summary>
        /// Shared SOAP client: OnActivate creates it only when there are reference methods to
        /// check, and DoUpgradeCheck creates it when it is still null.
        /// </summary>
        private SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.SharePoint15ServiceSoapClient soapClient;


        /// <summary>
        /// The order matters here. Validation starts first, either as an async call or
        /// synchronously. Then the deploy check is sent, and the activity XML is upgraded last.
        /// </summary>
        public override void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            base.OnActivate(wizardContainer, parent, allPages);
            
            #region Validation

            _rootUrl = MainApplicationControl.RootURL;
            _sharepointservice = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.SharePointServiceLocation;
            // Reset so that CanFinish returns false until this activation's validation completes.
            _isDone = false;
            _wizardContainer = wizardContainer as Sourcecode.WebDesigner.Designer.WizardContainer;
            // All four button flags are set to false while validation runs; ValidationCompleted
            // later turns on only the third.
            _wizardContainer.OverrideButtonStates(false, false, false, false);
            AddMessage(Properties.Resources.DeployValidation_CheckProcessProperties, false);

            // InputData is a sequence of Property elements, each with a Name and a Value child;
            // later code reads properties by Name.
            XDocument inputDataDoc = XDocument.Parse(MainApplicationControl.InputData);

            // Assumes the SmartObjectServer property is present, because Element is called on the
            // result without a null check.
            XElement surroundingSmartObjectElement = inputDataDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']");
            XElement smartObjectServerValueElement = surroundingSmartObjectElement.Element("Value");
            if (smartObjectServerValueElement != null)
            {
                hostServerConnectionString = smartObjectServerValueElement.Value;
            }

            // Collects the objectName of every "method" entry in the reference fields' enum
            // settings, to be sent to the service in a single call.
            SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.ArrayOfString reference_method_list = new SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.ArrayOfString();
            if (MainApplicationControl.Process.ReferenceFields != null)
            {
                foreach (var referencefield in MainApplicationControl.Process.ReferenceFields)
                {
                    if (referencefield.EnumSettings != null)
                    {
                        foreach (var item in referencefield.EnumSettings)
                        {
                            if (item.Name.ToString().Equals("method"))
                            {
                                // An empty objectName is still added, but only when the reference
                                // field has no Definition; any non-empty name is always added.
                                if (string.IsNullOrEmpty(item.Element("objectName").Value))
                                {
                                    if (referencefield.Definition == null)
                                    {
                                        reference_method_list.Add(item.Element("objectName").Value);
                                    }
                                }
                                else
                                {
                                    reference_method_list.Add(item.Element("objectName").Value);
                                }
                            }
                        }
                    }
                }
            }

            // A null ReferenceFields collection is treated as empty, so the dedupe below needs no
            // null check.
            IEnumerable<SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField> referenceFields = (IEnumerable<SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField>)MainApplicationControl.Process.ReferenceFields ?? Enumerable.Empty<SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField>();
            // The first field for each Name is kept. For example, fields named A, B, A keep the
            // first A and B.
            List<SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField> nonDuplicatedItemReferenceList = referenceFields.GroupBy(o => o.Name)
                    .Select(group => group.First()).ToList();
            // Every field not in the kept list, as Except compares them, is treated as a
            // duplicate.
            List<SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField> duplicatedItemReferenceList = referenceFields.Except(nonDuplicatedItemReferenceList).ToList();

            if (duplicatedItemReferenceList.Any())
            {
                AddMessage(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.Message_DuplicateItemReferences, true);
                AddMessage(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.Message_ItemReferencesRemoved + ":", false);
                foreach (var reference in duplicatedItemReferenceList)
                    AddMessage(reference.DisplayName, false);
                // The collection is rebuilt from the kept list, so it keeps the first-seen order
                // of names.
                MainApplicationControl.Process.ReferenceFields.Clear();
                foreach (var reference in nonDuplicatedItemReferenceList)
                    MainApplicationControl.Process.ReferenceFields.Add(reference);
            }

            // Category details are filled from InputData only when the process has no category
            // name; CategoryId must be a parsable integer.
            if (string.IsNullOrEmpty(MainApplicationControl.Process.CategoryName))
            {
                var preProcessorXML = XElement.Parse(MainApplicationControl.InputData);
                MainApplicationControl.Process.CategoryName = inputDataDoc.XPathSelectElement("InputData/Property[Name='CategoryName']/Value").Value;
                MainApplicationControl.Process.CategoryFullPath = inputDataDoc.XPathSelectElement("InputData/Property[Name='CategoryFullPath']/Value").Value;
                MainApplicationControl.Process.CategoryId = int.Parse(inputDataDoc.XPathSelectElement("InputData/Property[Name='CategoryId']/Value").Value);
            }

            // When there are no reference methods, no service call is made and ValidationCompleted
            // runs here, before the upgrade check and the layout upgrade below.
            if (reference_method_list.Count > 0)
            {
                EventHandler<SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSmartObjectPropertyFieldsXmlCompletedEventArgs> callback = new EventHandler<SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSmartObjectPropertyFieldsXmlCompletedEventArgs>(GetSmartObjectPropertyFieldsXmlComplete);
                EndpointAddress soapClientEndpoint = new EndpointAddress(MainApplicationControl.RootURL + SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.SharePointServiceLocation);
                // An endpoint starting with https gets Transport security; any other scheme gets
                // none.
                BasicHttpBinding soapClientBinding = GetWebServiceBinding(soapClientEndpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                soapClient = new SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.SharePoint15ServiceSoapClient(soapClientBinding, soapClientEndpoint);
                soapClient.GetSmartObjectPropertyFieldsXmlCompleted += callback;
                // The call is asynchronous. GetSmartObjectPropertyFieldsXmlComplete reports the
                // result and then calls ValidationCompleted.
                soapClient.GetSmartObjectPropertyFieldsXmlAsync(hostServerConnectionString, reference_method_list);
            }
            else
            {
                ValidationCompleted();
            }
            #endregion

            // Sends the deploy-status request asynchronously; its reply marks activities as Legacy
            // later, through soapClient_CheckIfDeployedCompleted.
            DoUpgradeCheck();

            #region Upgrade layout to SP2013

            // Upgrades the XML of each activity in three independent steps: the SmartWizard event
            // XML, the form TaskItem data and the user task plugin.
            foreach (var activity in MainApplicationControl.Process.Activities)
            {
                #region SmartWizard

                if (!string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    XElement _wizardEventXml = XElement.Parse(activity.WizardEventXml);

                    #region Adding SmartObjectName's InputControl and SmartObjectValue to method parameter "Properties"

                    // Only event XML whose EventPageDetails/Type is "smartwizard" (in any case) is
                    // changed.
                    if (_wizardEventXml.XPathSelectElement("EventPageDetails/Type") != null && _wizardEventXml.XPathSelectElement("EventPageDetails/Type").Value.ToLowerInvariant().Equals("smartwizard"))
                    {
                        // For each GetSmartObjectsForServiceFolders method that has a Properties
                        // element, a missing SmartObjectValue property is added, and the
                        // SmartObjectName property is given its input bindings.
                        foreach (XElement _method in _wizardEventXml.XPathSelectElements("//Method[@Name='GetSmartObjectsForServiceFolders']"))
                        {
                            if (_method.Element("Properties") != null)
                            {
                                if (null == _method.XPathSelectElement("Properties/Property[@Name='SmartObjectValue']"))
                                {
                                    XElement newProperty = new XElement("Property");
                                    newProperty.Add(new XAttribute("Name", "SmartObjectValue"));
                                    newProperty.Add(new XAttribute("ReturnProperty", "SmartObjectValue"));
                                    _method.Element("Properties").Add(newProperty);
                                }
                                if (null != _method.XPathSelectElement("Properties/Property[@Name='SmartObjectName']"))
                                {
                                    XElement SmartObjectNamePropertyElement = _method.XPathSelectElement("Properties/Property[@Name='SmartObjectName']");
                                    if (null == SmartObjectNamePropertyElement.Attribute("InputControl"))
                                    {
                                        string InputControl = string.Empty;
                                        // SmartObjectName takes its InputControl from the
                                        // ParentCategoryFullPath property. If that property or its
                                        // attribute is missing or empty, no InputControl is added.
                                        if (_method.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']") != null && _method.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']").Attribute("InputControl") != null)
                                            InputControl = _method.XPathSelectElement("Properties/Property[@Name='ParentCategoryFullPath']").Attribute("InputControl").Value;
                                        if (!string.IsNullOrEmpty(InputControl))
                                            SmartObjectNamePropertyElement.Add(new XAttribute("InputControl", InputControl));
                                    }
                                    // If InputProperty is missing it defaults to SelectedItemId;
                                    // an existing value is left as it is.
                                    if (null == SmartObjectNamePropertyElement.Attribute("InputProperty"))
                                    {
                                        SmartObjectNamePropertyElement.Add(new XAttribute("InputProperty", "SelectedItemId"));
                                    }
                                }
                            }
                            // The XML is written back after each method, and again after the
                            // ResultType pass, so the activity holds the latest state.
                            activity.WizardEventXml = _wizardEventXml.ToString();
                        }
                        #endregion

                        #region Adding ServiceInstance Name ResultType for back compatibility

                        // Every K2Data element named ServiceInstanceName that has no ResultType
                        // gets ResultType="ServiceInstanceName"; elements that already have one
                        // are left alone.
                        foreach (XElement _methodResult in _wizardEventXml.XPathSelectElements("//K2Data[@Name='ServiceInstanceName']"))
                            if (_methodResult.Attribute("ResultType") == null)
                                _methodResult.Add(new XAttribute("ResultType", "ServiceInstanceName"));

                        activity.WizardEventXml = _wizardEventXml.ToString();

                        #endregion
                    }

                }
                #endregion

                #region SmartForms

                if (!string.IsNullOrEmpty(activity.FormPluginData))
                {
                    // FormPluginData can hold several sibling elements, so it is wrapped in a
                    // Settings root before it is parsed.
                    XElement FormPluginDataXml = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
                    XElement TaskItem = FormPluginDataXml.XPathSelectElement("TaskItem/SelectedForm");
                    if (TaskItem != null)
                    {
                        // The whole FormPluginData is replaced by the single TaskItem element
                        // built by GetTaskItemUrl. That method reads the existing _url template
                        // before the value is overwritten.
                        activity.FormPluginData = GetTaskItemUrl(activity, TaskItem.Value);
                    }
                }

                #endregion

                //Update FormsClientEvent
                if (IsUserTaskPlugin(activity))
                {
                    // Only activities that IsUserTaskPlugin recognises have their popup plugin
                    // list rewritten.
                    UpgradeSFUserTaskClient(activity);
                }
            }

            #endregion




        }

        /// <summary>
        /// Cached Property elements of InputData; the null check in GetTaskItemUrl makes sure
        /// InputData is parsed only once per control.
        /// </summary>
        private IEnumerable<XElement> _elInputData;
        /// <summary>
        /// Builds the new TaskItem XML for an activity whose form data selected a form. The form is
        /// a restricted forms runtime URL, or a SharePoint page when the user has full control.
        /// selectedForm picks the display form when it equals "display" in any case, and the edit
        /// form otherwise.
        /// </summary>
        private string GetTaskItemUrl(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity, string selectedForm)
        {
            //Lazy load variables
            if (_elInputData == null)
            {
                _elInputData = XElement.Parse(MainApplicationControl.InputData).Elements("Property");
                // Each of these properties must appear exactly once. SingleOrDefault throws when a
                // name is repeated, and a missing name gives null before Element is read.
                _sharePointSiteURL = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "SharePointSiteURL", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _spDefaultRuntimeRelativeUrl = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "SPDefaultRelativeRuntimeUrl", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _currentEnvironmentFieldName = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "SmartFormsRuntimeSP2013Name", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _currentEnvironmentFieldValue = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "SmartFormsRuntimeSP2013Value", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _k2ApplicationFormsBaseURL = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "K2ApplicationFormsBaseURL", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _listSmartObjectGuid = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ListSmartObjectGuid", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _listSmartObjectSystemName = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ListSmartObjectSystemName", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _listSmartObjectDisplayName = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ListSmartObjectDisplayName", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _source = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "Source", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _defaultEditForm = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "DefaultEditFormUrl", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
                _defaultDisplayForm = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "DefaultDisplayFormUrl", StringComparison.OrdinalIgnoreCase)).Element("Value").Value;
            }

            //Get logged in user has full rights
            XElement _fullControlRight = _elInputData.SingleOrDefault(x => string.Equals(x.Element("Name").Value, "K2ApplicationFullControl", StringComparison.OrdinalIgnoreCase));
            // K2ApplicationFullControl is optional: if it is missing the user is treated as not
            // having full control, and if it is present it must be "true" or "false" in some
            // casing.
            bool _hasFullControl = false;
            if (_fullControlRight != null)
            { _hasFullControl = bool.Parse(_fullControlRight.Element("Value").Value); }

            //Construct TaskItem XML
            XElement xelTaskItem = null;
            // Without full control, the URL comes from the environment-field expression. If either
            // environment value is empty, that expression is null and the URL element is left
            // empty.
            if (!_hasFullControl)
            {
                xelTaskItem = new XElement("TaskItem",
                                                   new XElement("URL", GetSmartFormsWorklistURL(_currentEnvironmentFieldName, _currentEnvironmentFieldValue, _spDefaultRuntimeRelativeUrl)),
                                                    new XElement("Parameters",
                                                            new XElement("Parameter",
                                                                    new XElement("ParameterName", "mobile"),
                                                                    new XElement("ParameterValue", "0")),
                                                            new XElement("Parameter",
                                                                    new XElement("ParameterName", "SerialNo"),
                                                                    new XElement("ParameterValue", XElement.Parse(Properties.Resources.SNElementValue))),
                                                            new XElement("Parameter",
                                                                    new XElement("ParameterName", "_theme"),
                                                                    new XElement("ParameterValue", Properties.Resources.SP2013ThemeName)),
                                                            new XElement("Parameter",
                                                                    new XElement("ParameterName", "_url"),
                                                                    new XElement("ParameterValue",
                                                                        XElement.Parse(string.Format(Properties.Resources.SmartFormsIdValue,
                                                                            string.Equals(selectedForm, "display", StringComparison.OrdinalIgnoreCase) ? _defaultDisplayForm : _defaultEditForm,
                                                                            _listSmartObjectGuid,
                                                                            _listSmartObjectSystemName,
                                                                            _listSmartObjectDisplayName,
                                                                            GetExistingUrlItemReferenceName(activity),
                                                                            _spDefaultRuntimeRelativeUrl.Replace("Workflow+Action+Form", "CALRELIO+User+Task") + "?URL=",
                                                                            _currentEnvironmentFieldName,
                                                                            Uri.EscapeDataString(_source)
                                                                        )
                                                                    )
                                                                )
                                                            )
                                                        )
                                                    );
            }
            else //if it has full rights
            {
                // With full control, the URL points to the SharePoint site page, and a targetUrl
                // parameter carries the environment-based runtime URL.
                xelTaskItem = new XElement("TaskItem", new XElement("URL", GetSharePointWorklistURL(_sharePointSiteURL, _k2ApplicationFormsBaseURL)));
                XElement _parameters = new XElement("Parameters");
                _parameters.Add(new XElement("Parameter",
                                            new XElement("ParameterName", "mobile"),
                                            new XElement("ParameterValue", "0")));
                _parameters.Add(new XElement("Parameter",
                                            new XElement("ParameterName", "targetUrl"),
                                            new XElement("ParameterValue",
                                                XElement.Parse(string.Format(Properties.Resources.TargetUrl,
                                                    _currentEnvironmentFieldName,
                                                    _spDefaultRuntimeRelativeUrl.Replace("Workflow+Action+Form", "CALRELIO+Workflow+Action+Form"))))));
                _parameters.Add(new XElement("Parameter",
                                            new XElement("ParameterName", "SerialNo"),
                                            new XElement("ParameterValue", XElement.Parse(Properties.Resources.SNElementValue))
                                )
                        );
                _parameters.Add(new XElement("Parameter",
                                            new XElement("ParameterName", "_theme"),
                                            new XElement("ParameterValue", Properties.Resources.SP2013ThemeName)));
                // This uses the same display/edit choice as the restricted branch, but the
                // full-rights template takes six format arguments instead of eight.
                _parameters.Add(new XElement("Parameter",
                                                new XElement("ParameterName", "_url"),
                                                new XElement("ParameterValue",
                                                    XElement.Parse(string.Format(Properties.Resources.SmartFormsIdFullRights,
                                                        string.Equals(selectedForm, "display", StringComparison.OrdinalIgnoreCase) ? _defaultDisplayForm : _defaultEditForm,
                                                        _listSmartObjectGuid,
                                                        _listSmartObjectSystemName,
                                                        _listSmartObjectDisplayName,
                                                        GetExistingUrlItemReferenceName(activity),
                                                        Uri.EscapeDataString(_source)
                                                    )))));
                xelTaskItem.Add(_parameters);
            }

            //Add SelectedForm element
            xelTaskItem.Add(new XElement("SelectedForm", selectedForm));

            // The result is a single TaskItem element whose last child is SelectedForm, so the
            // selected form can be read again on a later upgrade.
            return xelTaskItem.ToString();
        }

        /// <summary>
        /// Returns a plain Expression whose Default and Text both equal the site URL, then the
        /// forms base URL, then the fixed user task page name.
        /// </summary>
        private XElement GetSharePointWorklistURL(string sharePointSiteUrl, string k2ApplicationFormsBaseUrl)
        {
            XElement _xElement = new XElement("Expression");
            _xElement.Add(new XAttribute("Simple", "True"));
            _xElement.Add(new XAttribute("Name", ""));
            _xElement.Add(new XAttribute("ReturnType", ""));
            _xElement.Add(new XAttribute("RichText", "False"));
            _xElement.Add(new XAttribute("MailTemplate", "False"));
            _xElement.Add(new XElement("Default", sharePointSiteUrl + k2ApplicationFormsBaseUrl + "/K2SharePointUserTaskForm.aspx"));
            _xElement.Add(new XElement("Text", sharePointSiteUrl + k2ApplicationFormsBaseUrl + "/K2SharePointUserTaskForm.aspx"));

            return _xElement;
        }

        /// <summary>
        /// Returns an Expression that resolves to the named environment field, with the field value
        /// as its default and design-time value. It returns null when either the name or the value
        /// is empty.
        /// </summary>
        private XElement GetSmartFormsWorklistURL(string currentEnvironmentFieldName, string currentEnvironmentFieldValue, string spDefaultRuntimeRelativeUrl)
        {

            XElement xelTargetUrl = null;
            if (!string.IsNullOrEmpty(currentEnvironmentFieldName) && !string.IsNullOrEmpty(currentEnvironmentFieldValue))
            {
                xelTargetUrl = new XElement("Expression");
                xelTargetUrl.Add(new XElement("Default", currentEnvironmentFieldValue));
                xelTargetUrl.Add(new XAttribute("Simple", "True"));
                xelTargetUrl.Add(new XAttribute("Name", ""));
                xelTargetUrl.Add(new XAttribute("ReturnType", ""));
                xelTargetUrl.Add(new XAttribute("RichText", "False"));
                xelTargetUrl.Add(new XAttribute("MailTemplate", "False"));

                XElement xelExpressionField = new XElement("ExpressionField");
                xelExpressionField.Add(new XAttribute("Type", "template"));
                xelExpressionField.Add(new XElement("Text", currentEnvironmentFieldName));
                xelExpressionField.Add(new XElement("TemplateName", currentEnvironmentFieldName));
                // The template string names the environment field twice, around fixed type text.
                xelExpressionField.Add(new XElement("Template",
                    "System.String~EnvironmentFields~" + currentEnvironmentFieldName + "~" + currentEnvironmentFieldName + "~SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField|SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
                xelExpressionField.Add(new XElement("ImageName", "CurrentSite16.png"));
                xelExpressionField.Add(new XElement("DesigntimeValue", currentEnvironmentFieldValue));
                xelTargetUrl.Add(xelExpressionField);
                // The relative runtime URL is added as a Text element after the field reference.
                xelTargetUrl.Add(new XElement("Text", spDefaultRuntimeRelativeUrl));
            }
            return xelTargetUrl;
        }

        /// <summary>
        /// Reads the item reference name out of the existing _url parameter's template, so a
        /// rebuilt TaskItem keeps pointing at the same item reference.
        /// </summary>
        private string GetExistingUrlItemReferenceName(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            if (activity == null) throw new ArgumentNullException("activity");

            // FormPluginData may hold several sibling elements, so it is wrapped in a Settings
            // root before parsing.
            XElement xel_FormPluginData = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
            // Returns null, and so an empty result, when the activity has no _url parameter with
            // an expression-field template.
            XElement xelExistingUrlItemReference = xel_FormPluginData.XPathSelectElement("/Parameters/Parameter[ParameterName='_url']/ParameterValue/Expression/ExpressionField/Template");

            if (xelExistingUrlItemReference != null && xelExistingUrlItemReference.Value.Contains("|"))
            {
                string[] paramValue = xelExistingUrlItemReference.Value.Split('|');
                // Templates with 2 to 9 parts give their last part; longer ones give the third
                // from last. For example, "a|b" gives "b", and a template with 10 parts gives the
                // part at index 7.
                if (paramValue.Length >= 2)
                {
                    if (paramValue.Length <= 9)
                        return paramValue[paramValue.Length - 1];
                    else
                        return paramValue[paramValue.Length - 3];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Callback of GetSmartObjectPropertyFieldsXml. Reports service errors and invalid folio fields.
        /// </summary>
        private void GetSmartObjectPropertyFieldsXmlComplete(object sender, SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSmartObjectPropertyFieldsXmlCompletedEventArgs e)
        {
            try
            {
                // A transport error and a reply beginning with an <Error> element are both shown
                // as one error message.
                if (e.Error != null || e.Result.StartsWith("<Error>", StringComparison.InvariantCultureIgnoreCase))
                {
                    string message = string.Empty;
                    if (e.Error != null)
                    {
                        message = e.Error.Message;
                    }
                    else
                    {
                        // An error reply is parsed as XML and its text content is used as the
                        // message.
                        message = XElement.Parse(e.Result).Value;
                    }

                    AddMessage(message, true);
                }
                else
                {
                    // Each pair holds an invalid folio field and its text; the two are formatted
                    // into one error line per pair.
                    foreach (KeyValuePair<string, string> pair in DeployValidator.GetFolioInvalidFieldsList(MainApplicationControl.Process, e.Result))
                    {
                        // An error key from the validator is reported once, and the loop stops
                        // there.
                        if (pair.Key.StartsWith("<Error>", StringComparison.InvariantCultureIgnoreCase))
                        {
                            AddMessage(pair.Value, true);
                            break;
                        }
                        
                        AddMessage(string.Format(Properties.Resources.DeployValidatorInvalidFolioFields, pair.Value, pair.Key), true);
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception while handling the reply is shown as an error and does not
                // propagate, so ValidationCompleted still runs.
                AddMessage(ex.Message, true);
            }
            finally
            {
            }
            // Runs whatever the outcome, because it sits outside the try block; errors added above
            // stop the automatic finish.
            ValidationCompleted();
        }

        #endregion

        /// <summary>
        /// Marks validation as done, so CanFinish now returns true, and stops the loader. The
        /// wizard finishes on its own only if AddMessage never recorded an error.
        /// </summary>
        private void ValidationCompleted()
        {
            MainHeading.Text = Properties.Resources.LoadPreprocessor_TitleFinished;
            _isDone = true;
            Loader.StopAnimation();
            _wizardContainer.OverrideButtonStates(false, false, true, false);
            if (!validationError)
            {
                _wizardContainer.InvokeFinish();
            }
        }
        /// <summary>
        /// Set to true by any error passed to AddMessage; ValidationCompleted reads it to decide
        /// whether to call InvokeFinish.
        /// </summary>
        bool validationError = false;
        private void AddMessage(string value, bool isError)
        {
            // Any error message blocks the automatic finish.
            if (isError) { validationError = true; }
            TextBlock tbMessage = new TextBlock() { Text = value };
            // Errors are drawn in a fixed red (ARGB 255, 200, 0, 0); other messages use the
            // application's TextFontColor resource.
            tbMessage.Foreground = (isError ? new SolidColorBrush(Color.FromArgb(255, 200, 0, 0)) : (SolidColorBrush)Application.Current.Resources["TextFontColor"]);
            tbMessage.FontFamily = (FontFamily)Application.Current.Resources["TextFontName"];
            tbMessage.FontSize = (double)Application.Current.Resources["TextFontSize"];
            tbMessage.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            ItemsStack.Children.Add(tbMessage);
        }

        /// <summary>
        /// Shortcut that adds a message not marked as an error.
        /// </summary>
        private void AddMessage(string value)
        {
            AddMessage(value, false);
        }

        #region Upgrade check

        /// <summary>
        /// Builds a Data element with one Act for each form that is not live: the start form and
        /// each activity form. It sends the element to CheckIfDeployed so the service can report
        /// which of them are already deployed.
        /// </summary>
        private void DoUpgradeCheck()
        {
            string processFqn = Helpers.General.GetProcessFQN();
            XElement dataElement = new XElement("Data");

            //Start event form of the process
            XElement processSettings = XElement.Parse("<Settings>" + MainApplicationControl.Process.SettingsData + "</Settings>");
            // The start form is added only when the process settings are not live; its Form
            // element is looked up under FormSettings first and then at the top level.
            if (!Helpers.General.IsActivityLive(processSettings))
            {
                XElement formElement = processSettings.XPathSelectElement("FormSettings/Form");
                if (formElement == null)
                {
                    formElement = processSettings.XPathSelectElement("Form");
                }
                if (formElement != null)
                {
                    XElement actElement = new XElement("Act");
                    actElement.SetAttributeValue("IsStart", true);
                    actElement.SetAttributeValue("FQN", processFqn);
                    // The Form element's text is itself XML, and it is parsed again to find the
                    // form ID.
                    XElement formXml = XElement.Parse(formElement.Value);
                    actElement.SetAttributeValue("Form", Helpers.General.GetFormId(formXml));
                    dataElement.Add(actElement);
                }
            }

            //User task forms of the activities
            foreach (var activity in MainApplicationControl.Process.Activities)
            {
                // Activities without form data are skipped.
                if (string.IsNullOrEmpty(activity.FormPluginData))
                    continue;

                XElement activitySettings = XElement.Parse("<Settings>" + activity.FormPluginData + "</Settings>");
                if (Helpers.General.IsActivityLive(activitySettings))
                    continue;

                XElement formElement = activitySettings.XPathSelectElement("FormSettings/Form");
                if (formElement != null)
                {
                    XElement actElement = new XElement("Act");
                    actElement.SetAttributeValue("IsStart", false);
                    // An activity is identified by the process FQN, a backslash and the activity
                    // name.
                    actElement.SetAttributeValue("FQN", processFqn + "\\" + activity.Name);
                    XElement formXml = XElement.Parse(formElement.Value);
                    actElement.SetAttributeValue("Form", Helpers.General.GetFormId(formXml));
                    dataElement.Add(actElement);
                }
            }

            // Reuses the client from OnActivate when one was created; otherwise it builds one from
            // the root URL and service path saved earlier.
            if (soapClient == null)
            {
                EndpointAddress soapClientEndpoint = new EndpointAddress(_rootUrl + _sharepointservice);
                BasicHttpBinding soapClientBinding = Helpers.General.GetWebServiceBinding(soapClientEndpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                soapClient = new SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.SharePoint15ServiceSoapClient(soapClientBinding, soapClientEndpoint);
            }
            // The handler is added before the async call starts, so the reply cannot be missed.
            soapClient.CheckIfDeployedCompleted += soapClient_CheckIfDeployedCompleted;
            soapClient.CheckIfDeployedAsync(dataElement.ToString(), hostServerConnectionString);
        }

        /// <summary>
        /// True only when the plugin XML's File is the forms plugin binary and its
        /// EventWizard/Class is FormsClientEvent; both are exact, case-sensitive matches.
        /// </summary>
        private static bool IsUserTaskPlugin(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            if (string.IsNullOrEmpty(activity.Plugin))
                return false;

            XElement pluginXml = XElement.Parse(activity.Plugin);
            XElement fileElement = pluginXml.XPathSelectElement("File");
            if (fileElement == null || !fileElement.Value.Equals("SourceCode.WebDesigner.DesignerPlugin.Forms.bin"))
                return false;

            XElement eventWizardElement = pluginXml.XPathSelectElement("EventWizard");
            if (eventWizardElement == null)
                return false;

            XElement classElement = eventWizardElement.XPathSelectElement("Class");
            return classElement != null && classElement.Value.Equals("SourceCode.WebDesigner.Authoring.ClientEvent.FormsClientEvent");
        }

        /// <summary>
        /// Replaces each Page2 popup plugin with a Summary element for Page3, placed after the
        /// Images element. The plugin XML is then written back to the activity.
        /// </summary>
        private void UpgradeSFUserTaskClient(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            if (string.IsNullOrEmpty(activity.Plugin))
                return;

            XElement pluginXml = XElement.Parse(activity.Plugin);
            foreach (XElement popupPlugin in pluginXml.XPathSelectElements("/PopupPlugins/PopupPlugin"))
            {
                if (popupPlugin.Value.Equals("SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page2"))
                {
                    // Assumes the plugin XML has an Images element, because AddAfterSelf is called
                    // on the XPath result without a null check.
                    popupPlugin.Remove();
                    XElement summary = new XElement("Summary", new XAttribute("Target", "Activity"));
                    summary.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                    summary.Add(new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page3")));
                    summary.Add(new XElement("Validator"));
                    summary.Add(new XElement("InitData"));
                    pluginXml.XPathSelectElement("/Images").AddAfterSelf(summary);
                }
            }

            // The plugin element is wrapped and its children are joined, so Plugin is rewritten
            // even when no Page2 entry was found.
            XDocument settingsDoc = XDocument.Parse("<Settings>" + pluginXml + "</Settings>");
            string pluginData = string.Empty;
            foreach (XElement element in settingsDoc.Root.Elements())
            {
                pluginData += element.ToString();
            }
            activity.Plugin = pluginData;
        }

        /// <summary>
        /// Handles the deploy check reply. Each returned Act is marked Legacy, either on the
        /// process settings for the start form or on the named activity, and then one warning lists
        /// them all.
        /// </summary>
        private void soapClient_CheckIfDeployedCompleted(object sender, SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.CheckIfDeployedCompletedEventArgs e)
        {
            // On an error no item is marked, and the message is shown through MainPage instead of
            // the message list.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = e.Error != null ? e.Error.Message : XElement.Parse(e.Result).Value;
                MainPage.ShowMessage(message, false);
                return;
            }

            XElement resultXml = XElement.Parse(e.Result);
            // Numbering starts at 1. For example, two returned Acts produce items 1 and 2 and
            // leave number at 3, so the check below shows the warning.
            int number = 1;
            StringBuilder legacyItems = new StringBuilder();
            foreach (XElement actElement in resultXml.Elements("Act"))
            {
                if (bool.Parse(actElement.Attribute("IsStart").Value))
                {
                    legacyItems.AppendLine(string.Format("\t{0}. {1}", number, Properties.Resources.StartEventText));

                    XElement processSettings = XElement.Parse("<Settings>" + MainApplicationControl.Process.SettingsData + "</Settings>");
                    // The Data element under the process settings holds the status; it is added if
                    // missing and overwritten if present.
                    XElement statusElement = processSettings.Element("Data");
                    if (statusElement == null)
                        processSettings.Add(new XElement("Data") { Value = "Legacy" });
                    else
                        statusElement.Value = "Legacy";

                    string settingsData = string.Empty;
                    // Only the children are written back, so the Settings wrapper added during
                    // parsing is not stored.
                    foreach (XElement element in processSettings.Elements())
                    {
                        settingsData += element.ToString();
                    }
                    MainApplicationControl.Process.SettingsData = settingsData;
                }
                else
                {
                    // Activity Acts must carry a Name attribute, which is matched exactly against
                    // activity names.
                    string activityName = actElement.Attribute("Name").Value;
                    legacyItems.AppendLine(string.Format("\t{0}. {1}", number, activityName));
                    SetUserTaskOnlineStatus(activityName, "Legacy");
                }
                number++;
            }

            // The warning is shown only if at least one Act was returned.
            if (number > 1)
            {
                string warning = Properties.Resources.UpgradeStartEventWarning;
                warning = warning + "\n" + legacyItems.ToString();
                MainPage.ShowMessage(warning, false);
            }
        }

        /// <summary>
        /// Sets the Data status element inside the form plugin data of every activity whose name
        /// matches exactly. It wraps the data in an Act root, so siblings parse, and then stores
        /// only the children.
        /// </summary>
        private void SetUserTaskOnlineStatus(string clientEventName, string onlineStatus)
        {
            foreach (var activity in MainApplicationControl.Process.Activities)
            {
                if (string.Equals(activity.Name, clientEventName))
                {
                    XElement actElement = XElement.Parse("<Act>" + activity.FormPluginData + "</Act>");
                    XElement statusElement = actElement.Element("Data");
                    if (statusElement == null)
                        actElement.Add(new XElement("Data") { Value = onlineStatus });
                    else
                        statusElement.Value = onlineStatus;

                    string formPluginData = string.Empty;
                    foreach (XElement element in actElement.Elements())
                    {
                        formPluginData += element.ToString();
                    }
                    activity.FormPluginData = formPluginData;
                }
            }
        }

        #endregion

    }
}
