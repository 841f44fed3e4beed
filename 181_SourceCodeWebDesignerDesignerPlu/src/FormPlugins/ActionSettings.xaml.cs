/*
 * Provides the wizard page for choosing what happens after a form in a workflow step is submitted:
 * show the workflow view at the top or bottom with a follow-up action (show a message, call a rule
 * or navigate to a form or URL), use an existing control, or configure it later. Init keeps the
 * previously saved settings XML, wires the radio buttons and starts two asynchronous service
 * calls. One call fills the rule combo box. The other fetches the server's current action data,
 * which IsActionsChanged compares with the saved XML to decide whether to ask the user to reload
 * from the server (LoadNewData) or to keep the saved settings (LoadSavedData). The radio Checked
 * handlers keep the enabled inputs, the required markers and the wizard button states consistent.
 * GetResultXml writes the choice back out in the same shape LoadSavedData reads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    public partial class ActionSettings : UserControl, IWizardControl, IDragDrop, IActivityContextParameter
    {
        #region Variables & Properties

        /// <summary>
        /// Returned unchanged by PageHeading.
        /// </summary>
        private string _heading = String.Empty;
        /// <summary>
        /// Id of the form being configured. It is the context browser parameter, the default
        /// preselection in the browse-forms popup and the form whose controls are reloaded after a
        /// form is picked.
        /// </summary>
        private string _formId = String.Empty;

        /// <summary>
        /// Set to true by populateActions only when the server returned action data without marker
        /// nodes and that data differs from the saved settings. It decides whether the reload
        /// prompt appears.
        /// </summary>
        private bool _newActions = false;

        /// <summary>
        /// Not set anywhere in this class. When true, populateActions does not load the saved
        /// settings in the unchanged case, so whatever the page already shows is kept.
        /// </summary>
        public bool FormChanged = false;
        /// <summary>
        /// True while the existing-control option is the active choice. The handlers for the other
        /// options reset it, and both loaders set it when they restore that option.
        /// </summary>
        public bool IsUseExistingControl = false;

        /// <summary>
        /// Root element parsed from the GetFormStateActionXml response. It is kept so that
        /// YesClickedForInsert can load it after the user answers the prompt.
        /// </summary>
        private XElement _elActions = null;
        /// <summary>
        /// Settings XML passed to Init, in the shape GetResultXml produces. It is read by
        /// populateActions, IsActionsChanged and NoClickedForInsert.
        /// </summary>
        private XElement _elSavedActions = null;

        private bool windowClosed = false;
        private bool _isDisposed = false;

        /// <summary>
        /// The member names are written as text into the ActionType element and matched
        /// case-insensitively on load, so renaming a member changes the stored format and stops
        /// older saved XML from matching.
        /// </summary>
        public enum ActionType
        {
            WorkflowView,
            UseExistingControl,
            ConfigureLater
        }

        /// <summary>
        /// Only meaningful when ActionType is WorkflowView. The name goes into the ActionCommand
        /// element in the same way that the ActionType names do.
        /// </summary>
        public enum ActionCommand
        {
            ShowMessage,
            CallARule,
            NavigateTo
        }

        /// <summary>
        /// Starts as a standalone container so the OverrideButtonStates calls made in Init and in
        /// the handlers have a target before the host calls SetWizardContainer. After that call,
        /// the overrides reach the real wizard. Every option except the existing-control one passes
        /// false, false, true, true; the existing-control option passes false, true, false, true.
        /// </summary>
        private WizardContainer _wizContainer = new WizardContainer();

        /// <summary>
        /// Created by SelectCategory_Click for the browse-forms popup and set back to null in
        /// OnProcessCategoryScreenClosed, so each click builds a fresh container.
        /// </summary>
        private WizardContainer _categoryWizardContainer = null;
        /// <summary>
        /// Popup returned by MainPage.ShowPopup. It is closed and detached from its child when the
        /// browse screen closes.
        /// </summary>
        private Popup _categoryPopup = null;
        /// <summary>
        /// Browse page inside the popup. Its FormName and FormId are read after the popup finishes.
        /// </summary>
        private SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls.BrowseFormsControl _categoryControl = null;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Prepares the three expression boxes: the message box accepts only typed input and the
        /// control box accepts only dropped input. Drops on the control box are routed to
        /// txtSelectControl_DragDropped. The radio and label captions come from resources, and the
        /// view position combo box gets the top and bottom entries with the first one selected, so
        /// ViewAt always has a value.
        /// </summary>
        public ActionSettings(string Heading, string FormId)
        {
            this._formId = FormId;

            this.InitializeComponent();
            // Simple-expression mode is switched on first, before the type-only and drop-only
            // limits are applied to the individual boxes.
            txtNavigateTo.EnableSimpleExpressions();
            txtSelectControl.EnableSimpleExpressions();
            txtShowMessage.EnableSimpleExpressions();
            txtShowMessage.TypeOnly();
            txtSelectControl.DropOnly();
            txtSelectControl.Watermark = Resources.DropControlWatermark;
            // Dispose removes this subscription with a new delegate, which works because delegates
            // that have the same target and method compare as equal.
            txtSelectControl.DragDropped += new EventHandler(txtSelectControl_DragDropped);

            txtNavigateTo.Watermark = Resources.ExpressionTypOrDropHere;

            this.frameHeader.Text = Resources.ActionSettings_FrameHeader;
            this.rdbOfTheForm.Content = Resources.ActionSettings_WorkflowViewAtTop;
            this.lblOfTheForm.Text = Resources.ActionSettings_OfTheForm;
            this.lblAfterSubmit.Text = Resources.ActionSettings_AfterSubmit;
            this.rdbShowMessage.Content = Resources.ActionSettings_ShowMessage;
            this.rdbCallARule.Content = Resources.ActionSettings_CallARule;
            this.rdbNavigateTo.Content = Resources.ActionSettings_NavigateTo;
            this.rdbUseAnExistingListControl.Content = Resources.ActionSettings_UseAnExistingControl;
            this.lblSelectControl.Text = Resources.ActionSettings_SelectControl;
            this.rdbConfigureLater.Content = Resources.ActionSettings_ConfigureLater;

            this._heading = Heading;

            // The data values "top" and "bottom" are what GetResultXml stores as ViewAt.
            // LoadSavedData selects by that data, and IsActionsChanged compares it with the
            // server's WorkflowStripLocation.
            cboViewAllignment.AddItem(Resources.Top, "top");
            cboViewAllignment.AddItem(Resources.Bottom, "bottom");
            cboViewAllignment.SelectFirst();
        }

        #endregion

        /// <summary>
        /// Together with the next four properties, this identifies the rule chosen before.
        /// populateStateRules uses the five source fields to reselect a matching rule and uses this
        /// definition guid to pick between several matches. It is empty when the saved rule has no
        /// definitionGuid attribute.
        /// </summary>
        public string SavedRuleID { get; set; }

        public string SavedSourceID { get; set; }

        public string SavedSourceType { get; set; }

        public string SavedType { get; set; }

        public string SavedInstanceGuid { get; set; }

        public string SavedSubFormGuid { get; set; }

        /// <summary>
        /// Set by both loaders and, as a side effect, by IsActionsChanged. It is not read inside
        /// this class.
        /// </summary>
        public ActionSettings.ActionType SavedActionType { get; set; }

        /// <summary>
        /// The order matters here: the saved XML must be stored before the service calls start,
        /// because populateActions reads it when its response arrives. The Checked handlers are
        /// attached here and not in the constructor, so each call to Init adds another subscription
        /// to every radio. The session value comes from the Value of the SmartObjectServer property
        /// in the host's InputData XML.
        /// </summary>
        public void Init(string FormId, string FormName, string StateId, string StateName, XElement elSaved, DateTime ModifiedDate, string ActivityName)
        {
            SourceCode.WebDesigner.DesignerPlugin.Forms.Service.FormsWebServiceSoapClient ruleSvc = null;
            SourceCode.WebDesigner.DesignerPlugin.Forms.Service.FormsWebServiceSoapClient svc = null;
            string session = String.Empty;

            // Must be assigned before GetFormStateActionXmlAsync below, since populateActions
            // compares the server data against this element.
            _elSavedActions = elSaved;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            rdbOfTheForm.Checked += new RoutedEventHandler(rdbOfTheForm_Checked);
            this.rdbShowMessage.Checked += new RoutedEventHandler(rdbShowMessage_Checked);
            this.rdbCallARule.Checked += new RoutedEventHandler(rdbCallARule_Checked);
            this.rdbNavigateTo.Checked += new RoutedEventHandler(rdbNavigateTo_Checked);
            this.rdbUseAnExistingListControl.Checked += new RoutedEventHandler(rdbUseAnExistingListControl_Checked);
            this.rdbConfigureLater.Checked += new RoutedEventHandler(rdbConfigureLater_Checked);

            // Applies the show-message layout directly. The handlers ignore their arguments, so
            // passing null works. It also fills the message box with the default text if the box
            // is empty, which gives the page a starting state before either response arrives.
            this.rdbShowMessage_Checked(null, null);

            XDocument doc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
            XElement ele = doc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']");
            session = ele.Element("Value").Value;

            // The service address is built from the application's root URL. The binding uses
            // transport security when the address starts with https, and the check ignores case
            // because the URI is lower-cased first.
            EndpointAddress _ep = new EndpointAddress(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
            BasicHttpBinding _b = Helpers.General.GetWebServiceBinding(_ep.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            // Two separate clients are used, one for each call, so each client carries only its
            // own completion handler.
            ruleSvc = new FormsWebServiceSoapClient(_b, _ep);
            svc = new FormsWebServiceSoapClient(_b, _ep);

            EventHandler<GetFormStateRulesXmlCompletedEventArgs> _completedEvent = new EventHandler<GetFormStateRulesXmlCompletedEventArgs>(populateStateRules);
            ruleSvc.GetFormStateRulesXmlCompleted += _completedEvent;
            ruleSvc.GetFormStateRulesXmlAsync(FormId, FormName, StateId, StateName, session, true);

            EventHandler<GetFormStateActionXmlCompletedEventArgs> _completedEvent2 = new EventHandler<GetFormStateActionXmlCompletedEventArgs>(populateActions);
            svc.GetFormStateActionXmlCompleted += _completedEvent2;
            // The two responses can arrive in either order. If the rules arrive first, the Saved*
            // properties are still unset and the first rule gets selected. The loaders then set
            // the combo box selection to the saved rule themselves, so the saved rule is applied
            // in both orders.
            svc.GetFormStateActionXmlAsync(FormId, FormName, StateId, StateName, session, ModifiedDate, ActivityName);
        }

        /// <summary>
        /// Handles the user accepting the server's action data in the reload prompt. The handler
        /// unsubscribes first so the message box no longer calls back into this page.
        /// </summary>
        private void YesClickedForInsert(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= new EventHandler(YesClickedForInsert);
            this.LoadNewData(this._elActions);
        }

        /// <summary>
        /// Handles the user declining the reload prompt, so the settings saved with the workflow
        /// are restored instead.
        /// </summary>
        private void NoClickedForInsert(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).NoClicked -= new EventHandler(NoClickedForInsert);
            this.LoadSavedData(this._elSavedActions);
        }

        /// <summary>
        /// Switches all after-submit inputs together. The individual command handlers call this
        /// with true and then disable the inputs that do not belong to their command. The view
        /// position combo box is not covered here and is set by each handler.
        /// </summary>
        private void EnableAfterSubmit(bool enable)
        {
            this.rdbShowMessage.IsEnabled = enable;
            this.txtShowMessage.IsEnabled = enable;
            this.rdbCallARule.IsEnabled = enable;
            this.cboCallARule.IsEnabled = enable;
            this.rdbNavigateTo.IsEnabled = enable;
            this.txtNavigateTo.IsEnabled = enable;
            this.SelectCategory.IsEnabled = enable;
        }

        /// <summary>
        /// Loads data from repo if found.
        /// </summary>
        /// <param name="elSaved"></param>
        private void LoadSavedData(XElement elSaved)
        {
            // A missing element or a missing ActionType child counts as "nothing saved" and only
            // seeds the default message. Checking a radio below fires its Checked handler, which
            // clears the other boxes, so each value is assigned after its radio is checked.
            // Setting the value first would get it wiped.
            if ((elSaved != null) && (elSaved.XPathSelectElement("ActionType") != null))
            {
                XElement elActionType = elSaved.XPathSelectElement("ActionType");
                XElement elValue = elSaved.XPathSelectElement("Value");

                //Workflow View
                if (elActionType.Value.Equals(ActionSettings.ActionType.WorkflowView.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // ActionCommand and ViewAt are read without null checks, so a saved
                    // WorkflowView entry must contain both.
                    string ActionCommand = elSaved.XPathSelectElement("ActionCommand").Value;

                    SavedActionType = ActionSettings.ActionType.WorkflowView;
                    // Checking this radio runs rdbOfTheForm_Checked, which re-applies whichever
                    // sub-option is currently checked. The specific sub-option is then checked
                    // below.
                    this.rdbOfTheForm.IsChecked = true;

                    this.cboViewAllignment.SelectedItemData = elSaved.XPathSelectElement("ViewAt").Value;
                    this.cboViewAllignment.Select();

                    if (ActionCommand.Equals(ActionSettings.ActionCommand.CallARule.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        this.rdbCallARule.IsChecked = true;

                        XElement elRule = elValue.Element("Rule");

                        // definitionGuid is optional and becomes an empty string. SourceID,
                        // SourceType, Type, InstanceGuid and SubFormGuid must all be present under
                        // Rule.
                        SavedRuleID = (elRule.Attribute("definitionGuid") != null) ? elRule.Attribute("definitionGuid").Value : String.Empty;
                        SavedSourceID = elRule.Element("SourceID").Value;
                        SavedSourceType = elRule.Element("SourceType").Value;
                        SavedType = elRule.Element("Type").Value;
                        SavedInstanceGuid = elRule.Element("InstanceGuid").Value;
                        SavedSubFormGuid = elRule.Element("SubFormGuid").Value;

                        // Selects by the saved Rule element. populateStateRules may still move the
                        // selection if its response arrives later.
                        this.cboCallARule.SelectedItemData = elRule;
                        this.cboCallARule.Select();
                    }
                    else if (ActionCommand.Equals(ActionSettings.ActionCommand.NavigateTo.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        this.rdbNavigateTo.IsChecked = true;
                        // The navigate value is stored as serialized expression XML in the
                        // element's text, so it is parsed back into an element. An empty value
                        // leaves the box blank.
                        if (!String.IsNullOrEmpty(elValue.Value))
                        {
                            this.txtNavigateTo.SetValue(XElement.Parse(elValue.Value));
                        }
                    }
                    else if (ActionCommand.Equals(ActionSettings.ActionCommand.ShowMessage.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        this.rdbShowMessage.IsChecked = true;
                        if (!String.IsNullOrEmpty(elValue.Value))
                        {
                            //Catch the error as the message may be of type text and not xml.
                            try  
                            {  
                                this.txtShowMessage.SetValue(XElement.Parse(elValue.Value));
                            }
                            catch  
                            {  
                                this.txtShowMessage.SetValue(elValue.Value);
                            }  
                        }
                    }
                }
                else
                {
                    //CONFIGURE LATER
                    if (elActionType.Value.Equals(ActionSettings.ActionType.ConfigureLater.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        SavedActionType = ActionSettings.ActionType.ConfigureLater;
                        this.rdbConfigureLater.IsChecked = true;
                    }
                    //USE EXISTING CONTROL
                    else if (elActionType.Value.Equals(ActionSettings.ActionType.UseExistingControl.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Restores the existing-control choice together with the button overrides
                        // for that option, matching what rdbUseAnExistingListControl_Checked would
                        // set.
                        IsUseExistingControl = true;
                        _wizContainer.OverrideButtonStates(false, true, false, true);
                        SavedActionType = ActionSettings.ActionType.UseExistingControl;
                        this.rdbUseAnExistingListControl.IsChecked = true;
                        if (!String.IsNullOrEmpty(elValue.Value))
                        {
                            this.txtSelectControl.SetValue(XElement.Parse(elValue.Value));
                        }
                    }
                }
            }
            else 
            {
                // Nothing saved, so the message box gets the default message.
                this.txtShowMessage.SetValue(Resources.DefaultShowMessageText);               
            }               
        }

        /// <summary>
        ///  Loads Data from Server.
        /// </summary>
        /// <param name="newData"></param>
        private void LoadNewData(XElement newData)
        {
            // Reads the server's flat shape. It expects WorkflowStripLocation, WFMessage,
            // WFAfterSubmitEventID, WFAfterSubmitData/Rule, WFNavigateURL (with FormId and
            // FormName, or URL) and WFUseExistingControl (with ControlName, FormID, ControlID,
            // ViewName, ViewID and SourceInstanceID). When a strip location is present, the
            // choices are tried in this order: message, rule, navigate, existing control, and
            // finally configure later. When the location is empty, only the existing-control case
            // is applied. The top-level child elements are read without null checks, so they must
            // all be present.
            if (newData != null)
            {
                // A non-empty strip location means the workflow view option is active. Its value
                // is expected to be one of the combo box data values, "top" or "bottom".
                if (!String.IsNullOrEmpty(newData.XPathSelectElement("WorkflowStripLocation").Value))
                {
                    this.cboViewAllignment.SelectedItemData = newData.XPathSelectElement("WorkflowStripLocation").Value;
                    this.cboViewAllignment.Select();

                    if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFMessage").Value))
                    {
                        this.rdbShowMessage.IsChecked = true;

                        //Catch the error as the message may be of type text and not xml.
                        try  
                        {  
                            // The same parse-then-fall-back-to-text rule as in LoadSavedData,
                            // because the server message may also be plain text.
                            this.txtShowMessage.SetValue(XElement.Parse(newData.XPathSelectElement("WFMessage").Value));
                        }
                        catch  
                        {  
                            this.txtShowMessage.SetValue(newData.XPathSelectElement("WFMessage").Value);
                        } 
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFAfterSubmitEventID").Value)) 
                        {
                            this.rdbCallARule.IsChecked = true;
                            XElement elCallARuleElementData = newData.Element("WFAfterSubmitData");

                            // The rule comes from WFAfterSubmitData/Rule and needs the same five
                            // child elements as a saved rule. The Saved* properties are filled so
                            // that populateStateRules can reselect it.
                            SavedRuleID = (elCallARuleElementData.Element("Rule").Attribute("definitionGuid") != null) ? elCallARuleElementData.Element("Rule").Attribute("definitionGuid").Value : String.Empty;
                            SavedSourceID = elCallARuleElementData.Element("Rule").Element("SourceID").Value;
                            SavedSourceType = elCallARuleElementData.Element("Rule").Element("SourceType").Value;
                            SavedType = elCallARuleElementData.Element("Rule").Element("Type").Value;
                            SavedInstanceGuid = elCallARuleElementData.Element("Rule").Element("InstanceGuid").Value;
                            SavedSubFormGuid = elCallARuleElementData.Element("Rule").Element("SubFormGuid").Value;

                            this.cboCallARule.SelectedItemData = elCallARuleElementData.Element("Rule");
                            this.cboCallARule.Select();
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFNavigateURL").Value))
                            {
                                this.rdbNavigateTo.IsChecked = true;

                                // A form target is rebuilt as a form-template expression, so the
                                // box shows the form as a token. A target without a form id falls
                                // back to the plain URL text, and if neither child exists the box
                                // is left empty.
                                if (newData.XPathSelectElement("WFNavigateURL/FormId") != null)
                                {
                                    string formId = newData.Element("WFNavigateURL").Element("FormId").Value;
                                    string formName = newData.Element("WFNavigateURL").Element("FormName").Value;
                                    // For example, FormName Orders with FormId abc gives a
                                    // template of
                                    // System.String~Forms~Orders~Orders~Form|Orders|abc.
                                    string navXml = getExpressionXML(formName, formId);

                                    this.txtNavigateTo.SetValue(XElement.Parse(navXml));
                                }
                                else
                                {
                                   if (newData.XPathSelectElement("WFNavigateURL/URL") != null)
                                    {
                                        this.txtNavigateTo.SetValue(newData.Element("WFNavigateURL").Element("URL").Value);
                                    }
                                }
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFUseExistingControl").Value))
                                {
                                    IsUseExistingControl = true;
                                    _wizContainer.OverrideButtonStates(false, true, false, true);
                                    SavedActionType = ActionSettings.ActionType.UseExistingControl;
                                    this.rdbUseAnExistingListControl.IsChecked = true;

                                    string controlName = newData.Element("WFUseExistingControl").Element("ControlName").Value;
                                    string FormGuid = newData.Element("WFUseExistingControl").Element("FormID").Value;
                                    string controlId = newData.Element("WFUseExistingControl").Element("ControlID").Value;
                                    string viewName = newData.Element("WFUseExistingControl").Element("ViewName").Value;
                                    string viewGuid = newData.Element("WFUseExistingControl").Element("ViewID").Value;
                                    string sourceInstanceId = newData.Element("WFUseExistingControl").Element("SourceInstanceID").Value;

                                    // Rebuilds the dropped-control expression from the separate
                                    // server fields. The layout matches the one IsActionsChanged
                                    // splits when it compares against saved data.
                                    string elExpressionXml = getExistingControlExpressionXML(controlName, viewName, viewGuid, controlId, sourceInstanceId, FormGuid);
                                    this.txtSelectControl.SetValue(XElement.Parse(elExpressionXml));
                                }
                                else
                                {
                                    // The strip location is set but none of the four commands has
                                    // data, so the page falls back to configure later.
                                    SavedActionType = ActionSettings.ActionType.ConfigureLater;
                                    this.rdbConfigureLater.IsChecked = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a strip location, only an existing control is restored. Otherwise
                    // the page keeps its current state.
                    if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFUseExistingControl").Value))
                    {
                        IsUseExistingControl = true;
                        _wizContainer.OverrideButtonStates(false, true, false, true);
                        SavedActionType = ActionSettings.ActionType.UseExistingControl;
                        this.rdbUseAnExistingListControl.IsChecked = true;

                        string controlName = newData.Element("WFUseExistingControl").Element("ControlName").Value;
                        string FormGuid = newData.Element("WFUseExistingControl").Element("FormID").Value;
                        string controlId = newData.Element("WFUseExistingControl").Element("ControlID").Value;
                        string viewName = newData.Element("WFUseExistingControl").Element("ViewName").Value;
                        string viewGuid = newData.Element("WFUseExistingControl").Element("ViewID").Value;
                        string sourceInstanceId = newData.Element("WFUseExistingControl").Element("SourceInstanceID").Value;

                        string elExpressionXml = getExistingControlExpressionXML(controlName, viewName, viewGuid, controlId, sourceInstanceId, FormGuid);
                        this.txtSelectControl.SetValue(XElement.Parse(elExpressionXml));
                    }
                }
            }
            else 
            {
                //As this node if empty the xml will return the empty string, but if object is null then use this.
                if (!String.IsNullOrEmpty(newData.XPathSelectElement("WFUseExistingControl").Value))
                {
                    IsUseExistingControl = true;
                    _wizContainer.OverrideButtonStates(false, true, false, true);
                    SavedActionType = ActionSettings.ActionType.UseExistingControl;
                    this.rdbUseAnExistingListControl.IsChecked = true;

                    string controlName = newData.Element("WFUseExistingControl").Element("ControlName").Value;
                    string FormGuid = newData.Element("WFUseExistingControl").Element("FormID").Value;
                    string controlId = newData.Element("WFUseExistingControl").Element("ControlID").Value;
                    string viewName = newData.Element("WFUseExistingControl").Element("ViewName").Value;
                    string viewGuid = newData.Element("WFUseExistingControl").Element("ViewID").Value;
                    string sourceInstanceId = newData.Element("WFUseExistingControl").Element("SourceInstanceID").Value;

                    string elExpressionXml = getExistingControlExpressionXML(controlName, viewName, viewGuid, controlId, sourceInstanceId, FormGuid);
                    this.txtSelectControl.SetValue(XElement.Parse(elExpressionXml));
                }
                else
                {
                    this.txtShowMessage.SetValue(Resources.DefaultShowMessageText);
                }
            }
        }

        /// <summary>
        /// Runs when the workflow view option is chosen. It re-applies the layout of the checked
        /// sub-option, and treats the case where neither message nor rule is checked as navigate.
        /// It then turns off the control box, restores the default button overrides and clears any
        /// dropped control.
        /// </summary>
        void rdbOfTheForm_Checked(object sender, RoutedEventArgs e)
        {
            this.cboViewAllignment.IsEnabled = true;

            if (this.rdbShowMessage.IsChecked.Value)
            {
                rdbShowMessage_Checked(null, null);
            }
            else if (this.rdbCallARule.IsChecked.Value)
            {
                rdbCallARule_Checked(null, null);
            }
            else
            {
                rdbNavigateTo_Checked(null, null);
            }

            this.txtSelectControl.IsEnabled = false;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            // The default message is only seeded when the message command is the active one.
            if (txtShowMessage.IsEmpty())
            {
                if (this.rdbShowMessage.IsChecked.Value)
                {
                    this.txtShowMessage.SetValue(Resources.DefaultShowMessageText);
                }
            }

            this.txtSelectControl.SetValue(String.Empty);
        }

        /// <summary>
        /// Hides every required marker and disables all inputs, then empties the three expression
        /// boxes. The rule combo box keeps its selection, but GetResultXml writes no value for this
        /// option.
        /// </summary>
        void rdbConfigureLater_Checked(object sender, RoutedEventArgs e)
        {
            this.reqShowMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.reqCallARule.Visibility = System.Windows.Visibility.Collapsed;
            this.reqNavigateTo.Visibility = System.Windows.Visibility.Collapsed;
            this.reqSelectControl.Visibility = System.Windows.Visibility.Collapsed;
            this.cboViewAllignment.IsEnabled = false;
            this.EnableAfterSubmit(false);
            this.txtSelectControl.IsEnabled = false;
            IsUseExistingControl = false;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            this.txtNavigateTo.SetValue(String.Empty);
            this.txtShowMessage.SetValue(String.Empty);
            this.txtSelectControl.SetValue(String.Empty);
        }

        /// <summary>
        /// The control box is deliberately not cleared. txtSelectControl_DragDropped checks this
        /// radio right after a drop, and clearing the box here would wipe the control that was just
        /// dropped.
        /// </summary>
        void rdbUseAnExistingListControl_Checked(object sender, RoutedEventArgs e)
        {
            this.reqShowMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.reqCallARule.Visibility = System.Windows.Visibility.Collapsed;
            this.reqNavigateTo.Visibility = System.Windows.Visibility.Collapsed;
            this.reqSelectControl.Visibility = System.Windows.Visibility.Visible;
            this.cboViewAllignment.IsEnabled = false;
            this.EnableAfterSubmit(false);
            this.txtSelectControl.IsEnabled = true;
            IsUseExistingControl = true;
            // The existing-control option uses its own button override set, which BeforeNext
            // relies on together with its empty-box check.
            _wizContainer.OverrideButtonStates(false, true, false, true);

            this.txtNavigateTo.SetValue(String.Empty);
            this.txtShowMessage.SetValue(String.Empty);
        }

        /// <summary>
        /// The browse-forms button is enabled only for the navigate command, since it is what fills
        /// the navigate box. The message box and the control box are emptied.
        /// </summary>
        void rdbNavigateTo_Checked(object sender, RoutedEventArgs e)
        {
            this.reqShowMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.reqCallARule.Visibility = System.Windows.Visibility.Collapsed;
            this.reqNavigateTo.Visibility = System.Windows.Visibility.Visible;
            this.reqSelectControl.Visibility = System.Windows.Visibility.Collapsed;
            this.EnableAfterSubmit(true);
            this.txtSelectControl.IsEnabled = false;
            this.txtShowMessage.IsEnabled = false;
            this.cboCallARule.IsEnabled = false;
            this.txtNavigateTo.IsEnabled = true;
            this.SelectCategory.IsEnabled = true;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            this.txtShowMessage.SetValue(String.Empty);
            this.txtSelectControl.SetValue(String.Empty);
        }

        /// <summary>
        /// Only the rule combo box stays enabled. Its current selection is kept, so a rule chosen
        /// earlier survives switching away from this command and back.
        /// </summary>
        void rdbCallARule_Checked(object sender, RoutedEventArgs e)
        {
            this.reqShowMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.reqCallARule.Visibility = System.Windows.Visibility.Visible;
            this.reqNavigateTo.Visibility = System.Windows.Visibility.Collapsed;
            this.reqSelectControl.Visibility = System.Windows.Visibility.Collapsed;
            this.EnableAfterSubmit(true);
            this.txtSelectControl.IsEnabled = false;
            this.txtShowMessage.IsEnabled = false;
            this.cboCallARule.IsEnabled = true;
            this.txtNavigateTo.IsEnabled = false;
            this.SelectCategory.IsEnabled = false;
            IsUseExistingControl = false;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            // Two statements share this line: both the navigate box and the message box are
            // emptied.
            this.txtNavigateTo.SetValue(String.Empty);            this.txtShowMessage.SetValue(String.Empty);
            this.txtSelectControl.SetValue(String.Empty);
        }

        /// <summary>
        /// Unlike the other command handlers, this one refills the message box with the default
        /// text when it is empty, so switching to the message command always shows a starting
        /// message.
        /// </summary>
        void rdbShowMessage_Checked(object sender, RoutedEventArgs e)
        {
            this.reqShowMessage.Visibility = System.Windows.Visibility.Visible;
            this.reqCallARule.Visibility = System.Windows.Visibility.Collapsed;
            this.reqNavigateTo.Visibility = System.Windows.Visibility.Collapsed;
            this.reqSelectControl.Visibility = System.Windows.Visibility.Collapsed;
            this.EnableAfterSubmit(true);
            this.txtSelectControl.IsEnabled = false;
            this.txtShowMessage.IsEnabled = true;
            this.cboCallARule.IsEnabled = false;
            this.txtNavigateTo.IsEnabled = false;
            this.SelectCategory.IsEnabled = false;
            IsUseExistingControl = false;
            _wizContainer.OverrideButtonStates(false, false, true, true);

            if (txtShowMessage.IsEmpty())
            {
                this.txtShowMessage.SetValue(Resources.DefaultShowMessageText);
            }

            this.txtNavigateTo.SetValue(String.Empty);
            this.txtSelectControl.SetValue(String.Empty);
        }

        /// <summary>
        /// Writes the form that LoadSavedData reads. With workflow view and show message chosen,
        /// the result is an ActionSettings element with ActionType WorkflowView, ViewAt top or
        /// bottom, ActionCommand ShowMessage and Value holding the message text. Configure later
        /// writes only the ActionType element.
        /// </summary>
        public XElement GetResultXml()
        {
            XElement elSaveData = new XElement("ActionSettings");
            XElement elActionType = new XElement("ActionType");

            elSaveData.Add(elActionType);

            // Each radio's nullable IsChecked value is converted through its text form, "True" or
            // "False", before it is tested.
            if (bool.Parse(this.rdbOfTheForm.IsChecked.ToString()))
            {
                elActionType.Value = ActionSettings.ActionType.WorkflowView.ToString();
                // ViewAt takes the combo box data value, not the display text, so it stays "top"
                // or "bottom" whatever language the resources use.
                elSaveData.Add(new XElement("ViewAt", this.cboViewAllignment.SelectedItemData.ToString()));

                XElement elActionCommand = new XElement("ActionCommand");
                elSaveData.Add(elActionCommand);

                if (bool.Parse(this.rdbShowMessage.IsChecked.ToString()))
                {
                    elActionCommand.Value = ActionSettings.ActionCommand.ShowMessage.ToString();
                    elSaveData.Add(new XElement("Value", this.txtShowMessage.GetText()));
                }
                else if (bool.Parse(this.rdbCallARule.IsChecked.ToString()))
                {
                    elActionCommand.Value = ActionSettings.ActionCommand.CallARule.ToString();
                    // The rule is stored as a nested Rule element, which is why LoadSavedData
                    // reads it with Element("Rule"). The navigate and control values are stored as
                    // XML text instead.
                    elSaveData.Add(new XElement("Value", XElement.Parse(this.cboCallARule.SelectedItemData.ToString())));
                }
                else if (bool.Parse(this.rdbNavigateTo.IsChecked.ToString()))
                {
                    elActionCommand.Value = ActionSettings.ActionCommand.NavigateTo.ToString();
                    // The navigate expression goes in as a string, so it ends up as escaped text
                    // inside Value and is parsed back on load.
                    elSaveData.Add(new XElement("Value", this.txtNavigateTo.GetXml()));
                }
            }
            else
            {
                if (bool.Parse(this.rdbUseAnExistingListControl.IsChecked.ToString()))
                {
                    elActionType.Value = ActionSettings.ActionType.UseExistingControl.ToString();
                    elSaveData.Add(new XElement("Value", this.txtSelectControl.GetXml()));
                }
                else if (bool.Parse(this.rdbConfigureLater.IsChecked.ToString()))
                {
                    elActionType.Value = ActionSettings.ActionType.ConfigureLater.ToString();
                }
            }

            return elSaveData;
        }

        /// <summary>
        /// A service error or a result starting with "&lt;Error&gt;" is shown as a message, using
        /// the text content of that error element. Otherwise the combo box is rebuilt with one
        /// entry per child rule. A rule matches when all five saved source fields are equal,
        /// ignoring case. Among several matches, the first one that also has the saved
        /// definitionGuid wins; otherwise the last match stays selected. For example, rules A (guid
        /// g1) and B (guid g2) with the same fields and a saved guid of g2 select A first and then
        /// B.
        /// </summary>
        private void populateStateRules(object sender, GetFormStateRulesXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = String.Empty;
                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }

                MainPage.ShowMessage(message, false);
            }
            else
            {
                XElement result = XElement.Parse(e.Result);
                this.cboCallARule.ClearItems();

                bool foundRule = false;
                bool isSameRule = false;

                foreach (XElement rule in result.Elements())
                {
                    // The display name is shown, and the whole rule element is kept as the item
                    // data, so GetResultXml can serialize it back unchanged.
                    cboCallARule.AddItem(rule.Element("DisplayName").Value, rule);

                    // When the Saved* properties are still unset, comparing against null is false
                    // for every rule, so nothing matches and the fallback below selects the first
                    // rule.
                    if (
                            rule.Element("SourceID").Value.Equals(SavedSourceID, StringComparison.OrdinalIgnoreCase) &&
                            rule.Element("SourceType").Value.Equals(SavedSourceType, StringComparison.OrdinalIgnoreCase) &&
                            rule.Element("Type").Value.Equals(SavedType, StringComparison.OrdinalIgnoreCase) &&
                            rule.Element("InstanceGuid").Value.Equals(SavedInstanceGuid, StringComparison.OrdinalIgnoreCase) &&
                            rule.Element("SubFormGuid").Value.Equals(SavedSubFormGuid, StringComparison.OrdinalIgnoreCase) &&
                            !isSameRule
                       )
                    {
                        foundRule = true;
                        cboCallARule.SelectedItemData = rule;
                        cboCallARule.Select();

                        if ((rule.Attribute("definitionGuid") != null) &&
                            rule.Attribute("definitionGuid").Value.Equals(SavedRuleID, StringComparison.OrdinalIgnoreCase))
                        {
                            // After an exact guid match, later rules with the same source fields
                            // no longer move the selection.
                            isSameRule = true;
                        }
                    }
                }

                // Without a match, the first rule is selected, so a call-rule choice always has a
                // value whenever the server returned any rules.
                if (!foundRule)
                {
                    if (cboCallARule.ItemCount > 0)
                    {
                        this.cboCallARule.SelectFirst();
                    }
                }
            }
        }

        /// <summary>
        /// On an error, the message is shown and execution still reaches the decision below with
        /// _newActions left as it was. In that case the saved settings load unless FormChanged is
        /// set.
        /// </summary>
        private void populateActions(object sender, GetFormStateActionXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = String.Empty;
                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }

                MainPage.ShowMessage(message, false);
            }
            else
            {
                _elActions = XElement.Parse(e.Result);

                // An ActionType element with no value, or any element named Older, marks the
                // server data as not to be offered, so the prompt is skipped and the saved
                // settings load instead.
                if (this._elActions.HasElements)
                {
                    bool bHasErrorNodes = false;
                    foreach (XElement el in _elActions.Elements())
                    {
                        if (el.Name == "ActionType" && string.IsNullOrEmpty(el.Value))
                        {
                            bHasErrorNodes = true;
                            break;
                        }
                        else if (el.Name == "Older")
                        {
                            bHasErrorNodes = true;
                            break;
                        }
                    }

                    // The prompt is offered only when the server data is usable and
                    // IsActionsChanged finds a difference from the saved settings.
                    if (!bHasErrorNodes && this.IsActionsChanged(this._elActions, this._elSavedActions))
                    {
                        this._newActions = true;
                    }
                }
                else
                {
                    this._newActions = false;
                }
            }

            if (this._newActions)
            {
                // The second argument asks for a yes/no box. Yes loads the server data and No
                // keeps the saved data, through the two handlers attached next.
                MessageBoxControl msg = MainPage.ShowMessage(Resources.ActionSettingsRepopulateMessage, true);
                msg.YesClicked += new EventHandler(YesClickedForInsert);
                msg.NoClicked += new EventHandler(NoClickedForInsert);

            }
            else
            {
                // When nothing changed and the form has not been marked as changed, the saved
                // settings are restored.
                if (!FormChanged)
                {
                    this.LoadSavedData(this._elSavedActions);
                }
            }

        }

        /// <summary>
        /// Returns true at the first difference found. It returns false when either side lacks
        /// ActionType, which means "no change" and not "unknown". ActionType, ActionCommand, ViewAt
        /// versus WorkflowStripLocation, the message and the form guid are compared exactly,
        /// including case. Only the navigate form name is compared ignoring case.
        /// </summary>
        private bool IsActionsChanged(XElement elActions, XElement elSaved)
        {
            if ((elSaved != null) && (elSaved.XPathSelectElement("ActionType") != null) &&
                (elActions != null) && (elActions.XPathSelectElement("ActionType") != null))
            {
                XElement elSavedActionType = elSaved.XPathSelectElement("ActionType");
                if (elSavedActionType.Value != elActions.XPathSelectElement("ActionType").Value)
                    return true;

                XElement elSavedValue = elSaved.XPathSelectElement("Value"); //get action's value

                if (elSavedActionType.Value.Equals(ActionSettings.ActionType.WorkflowView.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    string ActionCommand = elSaved.XPathSelectElement("ActionCommand").Value;
                    SavedActionType = ActionSettings.ActionType.WorkflowView;

                    // A server ActionCommand that is empty is not treated as a difference, so only
                    // a non-empty command that differs counts.
                    if (!String.IsNullOrEmpty(elActions.XPathSelectElement("ActionCommand").Value))
                    {
                        if (ActionCommand != elActions.XPathSelectElement("ActionCommand").Value)
                            return true;
                    }

                    if (elSaved.XPathSelectElement("ViewAt").Value != elActions.XPathSelectElement("WorkflowStripLocation").Value)
                        return true;

                    if (ActionCommand.Equals(ActionSettings.ActionCommand.CallARule.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // definitionGuid falls back to an empty string when absent, as in the load
                        // paths.
                        if (((string)elSavedValue.Element("Rule").Attribute("definitionGuid") ?? String.Empty) != elActions.XPathSelectElement("WFAfterSubmitEventID").Value)
                            return true;
                    }
                    else if (ActionCommand.Equals(ActionSettings.ActionCommand.NavigateTo.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // A navigate comparison happens only when something was saved and the
                        // server sent a WFNavigateURL element. A plain-URL server value has no
                        // FormId or FormName, so it compares as empty strings.
                        if (!String.IsNullOrEmpty(elSavedValue.Value) && elActions.Element("WFNavigateURL") != null)
                        {

                            #region Handle Form Template
                            // extract Form Name and Form GUID from the 'Form' assign function.

                            string formTemplateName = "";
                            string formTemplateGUID = "";

                            XElement elExpression = (elSavedValue.Value != null) ? XElement.Parse(elSavedValue.Value) : null;
                            if (elExpression != null)
                            {
                                XElement elTemplate = elExpression.XPathSelectElement("ExpressionField/Template");
                                if (elTemplate != null)
                                {
                                    // Splitting the template on '|' separates the name and the
                                    // guid. For System.String~Forms~Orders~Orders~Form|Orders|abc,
                                    // parts[1] is Orders and parts[2] is abc. Fewer than three
                                    // parts leave both as empty strings.
                                    string[] parts = elTemplate.Value.Split('|');

                                    if (parts.Length > 2)
                                    {
                                        formTemplateName = parts[1];
                                        formTemplateGUID = parts[2];
                                    }
                                }
                            }

                            string formSavedName = "";
                            string formSavedGUID = "";

                            XElement elNav = elActions.Element("WFNavigateURL");
                            if (elNav != null)
                            {
                                formSavedName = (elNav.Element("FormName") != null) ? elNav.Element("FormName").Value : "";
                                formSavedGUID = (elNav.Element("FormId") != null) ? elNav.Element("FormId").Value : "";
                            }

                            // compare saved form name and guid with the ones that have just loaded
                            if ((formSavedGUID != formTemplateGUID) ||
                                (!String.Equals(formSavedName, formTemplateName, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                return true;
                            }

                            #endregion
                        }
                    }
                    else if (ActionCommand.Equals(ActionSettings.ActionCommand.ShowMessage.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty saved message is never reported as a difference. Otherwise the
                        // saved text must equal WFMessage exactly.
                        if (!String.IsNullOrEmpty(elSavedValue.Value) && elSavedValue.Value != elActions.XPathSelectElement("WFMessage").Value)
                            return true;
                    }
                }
                else if (elSavedActionType.Value.Equals(ActionSettings.ActionType.UseExistingControl.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // Parses the saved control expression and checks each ExpressionField element
                    // against the server's WFUseExistingControl fields.
                    if (!String.IsNullOrEmpty(elSavedValue.Value))
                    {
                        XElement elExpressionXml = XElement.Parse(elSavedValue.Value);
                        foreach (XElement el in elExpressionXml.Elements())
                        {
                            if (el.Name.ToString().ToLowerInvariant() == "expressionfield")
                            {
                                XElement elTemplate = el.Element("Template");
                                // The fifth '~' segment is the part beginning with Control|, laid
                                // out by getExistingControlExpressionXML. Split on '|', indexes 3
                                // to 7 are the view id, control id, control name, source instance
                                // id and form id. This relies on none of the substituted values
                                // containing '~' or '|', since either would shift the indexes.
                                string[] template = elTemplate.Value.Split('~')[4].Split('|');
                                if (elActions.XPathSelectElement("WFUseExistingControl/ViewID").Value != template[3])
                                    return true;

                                if (elActions.XPathSelectElement("WFUseExistingControl/ControlID").Value != template[4])
                                    return true;

                                if (elActions.XPathSelectElement("WFUseExistingControl/ControlName").Value != template[5])
                                    return true;

                                if (elActions.XPathSelectElement("WFUseExistingControl/SourceInstanceID").Value != template[6])
                                    return true;

                                if (elActions.XPathSelectElement("WFUseExistingControl/FormID").Value != template[7])
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the form-template expression used for navigate targets. The name appears as the
        /// text and inside the template, and the guid appears only as the last '|' segment. Values
        /// are inserted raw inside CDATA sections.
        /// </summary>
        private string getExpressionXML(string FormName, string FormGuid)
        {
            StringBuilder result = new StringBuilder("<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\"><Default><![CDATA[]]></Default><ExpressionField Type=\"template\"><Text><![CDATA[{PAGENAME}]]></Text><TemplateName><![CDATA[{PAGENAME}]]></TemplateName><Template><![CDATA[System.String~Forms~{PAGENAME}~{PAGENAME}~Form|{PAGENAME}|{PAGEGUID}]]></Template><ImageName>Forms/Form16.png</ImageName><DesigntimeValue><![CDATA[]]></DesigntimeValue></ExpressionField></Expression>");
            result.Replace("{PAGENAME}", FormName);
            result.Replace("{PAGEGUID}", FormGuid);
            return result.ToString();
        }

        /// <summary>
        /// Fills the control-template expression. The template segment Control|View -
        /// Control|View|view id|control id|control name|source instance id|form id is the layout
        /// that IsActionsChanged reads by position. The placeholders are replaced one after
        /// another, so a value that itself contains a later placeholder's text would be replaced
        /// again.
        /// </summary>
        private string getExistingControlExpressionXML(string ControlName, string ViewName, string ViewGuid, string ControlGuid, string SourceInstanceID, string FormGuid)
        {
            StringBuilder result = new StringBuilder("<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\"><Default><![CDATA[]]></Default><ExpressionField Type=\"template\"><Text><![CDATA[{CONTROLNAME}]]></Text><TemplateName><![CDATA[{CONTROLNAME}]]></TemplateName><Template><![CDATA[System.String~Forms~{CONTROLNAME}~{CONTROLNAME}~Control|{VIEWNAME} - {CONTROLNAME}|{VIEWNAME}|{VIEWID}|{CONTROLID}|{CONTROLNAME}|{SOURCEINSTANCEID}|{FORMID}]]></Template><ImageName>Forms/DropdownList16.png</ImageName><DesigntimeValue><![CDATA[]]></DesigntimeValue></ExpressionField></Expression>");

            result.Replace("{CONTROLNAME}", ControlName);
            result.Replace("{FORMID}", FormGuid);
            result.Replace("{SOURCEINSTANCEID}", SourceInstanceID);
            result.Replace("{CONTROLID}", ControlGuid);
            result.Replace("{VIEWNAME}", ViewName);
            result.Replace("{VIEWID}", ViewGuid);

            return result.ToString();
        }
 
        #region IWizardControl Members

        public void ApplyToActivity(Activity activity)
        {
            
        }

        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Blocks moving forward while the existing-control option is chosen and no control has
        /// been dropped.
        /// </summary>
        public bool BeforeNext()
        {
            if (this.rdbUseAnExistingListControl.IsChecked.Value)
            {
                if (this.txtSelectControl.IsEmpty())
                {
                    MainPage.ShowMessage(Resources.SelectControl, false);
                    return false;
                }               
            }

            return true;
        }

        /// <summary>
        /// WaitForAsynchronousIsComplete returns false, so this is not expected to be called.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            //no need to implement this for ActionSettings            
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// Together with ContextBrowserParameter, this asks the host's context browser for controls
        /// of the form in _formId. Those entries are the drag sources that OnDragOver accepts.
        /// </summary>
        public string ContextBrowserType
        {
            get { return "Controls"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return 10164; }
        }

        /// <summary>
        /// Validates only when showMessages is true; with false it always returns true. The first
        /// missing required input produces a message and a false result. With workflow view chosen,
        /// the message, rule or navigate input is checked for the active command; otherwise only
        /// the existing-control box is checked.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (this.rdbOfTheForm.IsChecked.Value)
            {
                if (showMessages)
                {
                    if (this.rdbShowMessage.IsChecked.Value && this.txtShowMessage.IsEmpty())
                    {
                        MainPage.ShowMessage(String.Format(Resources.RequiredField, Resources.ActionSettings_ShowMessage), false);
                        return false;
                    }
                }

                if (showMessages)
                {
                    // A call-rule choice counts as missing when the combo box has no selected item
                    // data, for example when the server returned no rules.
                    if (this.rdbCallARule.IsChecked.Value && this.cboCallARule.SelectedItemData == null)
                    {
                        MainPage.ShowMessage(String.Format(Resources.RequiredField, Resources.ActionSettings_CallARule), false);
                        return false;
                    }
                }

                if (showMessages)
                {
                    if (this.rdbNavigateTo.IsChecked.Value && this.txtNavigateTo.IsEmpty())
                    {
                        MainPage.ShowMessage(String.Format(Resources.RequiredField, Resources.ActionSettings_NavigateTo), false);
                        return false;
                    }
                }
            }
            else
            {
                if (showMessages)
                {
                    if (this.rdbUseAnExistingListControl.IsChecked.Value && this.txtSelectControl.IsEmpty())
                    {
                        MainPage.ShowMessage(String.Format(Resources.RequiredField, Resources.ActionSettings_SelectControl), false);
                        return false;
                    }
                }
            }
            
            return true;
        }

        bool _isMinMaxButtonEnabled = false;

        public bool IsMinMaxButtonEnabled
        {
            set { _isMinMaxButtonEnabled = false; }
            get { return _isMinMaxButtonEnabled; }
        }

        public Point Location
        {
            set { }
            get { return new Point(); }
        }

        /// <summary>
        /// Reports initialization as finished straight away and on the same call, so the host does
        /// not wait for the service responses started in Init.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {
        }

        public void OnClose()
        {
            this.windowClosed = true;
        }

        public void OnDeactivated()
        {
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageTitle
        {
            get { return Resources.ActionSettings; }
        }

        public string PageHeading
        {
            get { return _heading; }
        }

        public double RequiredHeight
        {
            get { return this.Height; }
        }

        public double RequiredWidth
        {
            get { return this.Width + 8; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; ; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// Replaces the default container from the field initializer, so later button overrides and
        /// the context browser reload go to the host's wizard.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool TryFinish()
        {
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Marks the page as disposed and detaches the drop handler attached in the constructor.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true; 
            this.txtSelectControl.DragDropped -= new EventHandler(txtSelectControl_DragDropped);
        }

        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The pointer position is taken relative to the control box and tested against this page's
        /// actual size. Only templates whose ExtraData starts with Control before the first '|' are
        /// accepted, and then the box decides the drop itself. Returning null means this page does
        /// not accept the drag.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Uses the coordinates of the mouse rather than a mouse over event

            Point p = e.GetPosition(this.txtSelectControl);

            if (p.X > 0 && p.X < this.ActualWidth && p.Y > 0 && p.Y <= this.ActualHeight)
            {
                if ((dragData as ContextRuleTemplate).ExtraData.Split('|')[0].Equals("Control", StringComparison.OrdinalIgnoreCase))
                {
                    return this.txtSelectControl.OnDragOver(dragData, e);
                }
            }

            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A drop into the control box selects the existing-control option. Its handler enables the
        /// box and clears the other inputs while keeping the dropped control.
        /// </summary>
        void txtSelectControl_DragDropped(object sender, EventArgs e)
        {
            this.rdbUseAnExistingListControl.IsChecked = true;
        }

        /// <summary>
        /// On load, the default button overrides are restored unless the existing-control option
        /// was already chosen, since that option uses a different override set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.rdbUseAnExistingListControl.IsChecked.Value)
            {
                _wizContainer.OverrideButtonStates(false, false, true, true);
            }
        }
        #endregion

        #region IActivityContextParameter Members

        public string ContextBrowserParameter
        {
            get { return _formId; }
        }

        #endregion

        /// <summary>
        /// The browse popup preselects the form in the current navigate expression when that
        /// expression has a template. Otherwise, including when the box is empty, it preselects
        /// this page's own form. An exception while building the page is shown as a message, and
        /// the popup is still opened afterwards.
        /// </summary>
        private void SelectCategory_Click(object sender, RoutedEventArgs e)
        {
            _categoryWizardContainer = new WizardContainer();

            try
            {
                string selectedFormId = string.Empty;

                if (!this.txtNavigateTo.IsEmpty())
                {
                    XElement elExpressionXml = XElement.Parse(this.txtNavigateTo.GetXml());

                    XElement elTemplate = elExpressionXml.XPathSelectElement("ExpressionField/Template");
                    if (elTemplate != null)
                        selectedFormId = Helpers.General.GetFormId(XElement.Parse(this.txtNavigateTo.GetXml()));
                    else
                    selectedFormId = this._formId;
                }
                else
                {
                    selectedFormId = this._formId;
                }

                _categoryControl = new SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls.BrowseFormsControl(-1, selectedFormId);
                
                _categoryWizardContainer.AddPage(_categoryControl);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }

            // The popup is shown and given a drag panel before the Closed handler is attached, so
            // the container must not close synchronously here.
            _categoryPopup = MainPage.ShowPopup(_categoryWizardContainer, null, true);

            _categoryWizardContainer.SetIcon(new SaveProcessIcon());

            // set up a drag drop panel for the popup

            Panel _dragdropPanel = MainPage.GetPopupDragPanel(_categoryPopup);
            _categoryWizardContainer.SetDragPanel(_dragdropPanel);
            

            _categoryWizardContainer.Closed += new EventHandler(OnProcessCategoryScreenClosed);
        }

        /// <summary>
        /// If the user finished the browse page, the navigate box gets a form field for the chosen
        /// form and the context browser reloads this form's controls. In every case, the container
        /// is disposed and the popup is closed and detached, with both fields set back to null for
        /// the next click.
        /// </summary>
        private void OnProcessCategoryScreenClosed(object sender, EventArgs e)
        {
            _categoryWizardContainer.Closed -= new EventHandler(OnProcessCategoryScreenClosed);

            if (_categoryWizardContainer.Finished)
            {
                this.txtNavigateTo.SetValue(Helpers.General.FormField(this._categoryControl.FormName, this._categoryControl.FormId));

                _wizContainer.ContextBrowser.LoadContextBrowser("Controls", false, false, this._formId);                             
            }

            _categoryWizardContainer.Dispose();
            _categoryPopup.IsOpen = false;
            _categoryPopup.Child = null;
            _categoryWizardContainer = null;
            _categoryPopup = null;
        }
    }
}
