/*
 * Drives a wizard page where the user chooses whether a workflow starts from a SmartForm or some
 * other way, and keeps the rest of the wizard in step with that choice. Initialize reads the saved
 * settings, fills the form field, and asks the forms web service for the form's checkout state and
 * secondary item references. The radio handlers toggle the UI and call ConfigureWizardPages, which
 * removes or reinserts wizard pages and tracks them in _removedPages. Moving forward is
 * asynchronous: BeforeNext calls CanWizardConfigureFormAsync and returns false, the completion
 * handler requests a checkout, and that handler sets _canContinue and calls ContinueToNextPage so
 * the re-entered BeforeNext passes. SetWizardContainer must run before OnActivate, and Initialize
 * must run before anything that calls soapClient.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.DesignerPlugin.Forms;
using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.Xml.Linq;
using System.ComponentModel;
using System.Xml.XPath;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
#endregion

namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
    public partial class MainScreenSettingsPluginControl : UserControl, IExtendedPlugin, IPlugin, IDisposable
    {
        /// <summary>
        /// These three fields exist only while the form browser popup is open: btnSelectForm_Click
        /// creates them and OnFormBrowserWizardContainerClosed disposes and clears them.
        /// </summary>
        Popup _formPopup;
        BrowseFormsControl _formControl;
        WizardContainer _formBrowserWizardContainer;
        /// <summary>
        /// The hosting wizard, assigned once by SetWizardContainer; the radio handlers do nothing
        /// while it is still null.
        /// </summary>
        WizardContainer _wizardContainer;
        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// SMO connection string taken from the host input data and passed to every service call;
        /// it stays empty until Initialize runs.
        /// </summary>
        string _connectionStr;
        FormsWebServiceSoapClient soapClient;
        /// <summary>
        /// Reset to false on each activation and set from the Value attribute returned by
        /// CanWizardConfigureForm.
        /// </summary>
        bool? _canConfigureForm;
        /// <summary>
        /// Gate checked in BeforeNext. Completion handlers set it to true just before
        /// ContinueToNextPage, so the re-entered BeforeNext returns true without another round
        /// trip. OnActivate resets it, so each visit validates again.
        /// </summary>
        bool _canContinue;
        /// <summary>
        /// Set only when the checkout reply carries a CheckOut attribute other than "Failed".
        /// Together with _modifiedDate, it tells WizardContainer_OnCancelling to undo that
        /// checkout.
        /// </summary>
        bool _formCheckedOutByWizard;
        DateTime _modifiedDate;
        /// <summary>
        /// Snapshot of the form field taken when Other is chosen, so choosing SmartForm again
        /// restores the same form.
        /// </summary>
        string _formXml;
        /// <summary>
        /// Maps each removed page's original index to the page. ConfigureWizardPages reads its
        /// count to tell the states apart: 0 means nothing is removed, 1 means the page at index 1
        /// is removed, and 4 means the Page1 to Page4 containers are removed.
        /// </summary>
        Dictionary<int, IWizardControl> _removedPages;

        /// <summary>
        /// Static, so the value is shared across instances. FoundActionId holds the DefinitionID
        /// when the service returns exactly one Action; this class only clears FoundActionEnabled.
        /// </summary>
        internal static string FoundActionId { get; set; }
        internal static bool? FoundActionEnabled { get; set; }

        private XElement _secondaryItemReferences;

        /// <summary>
        /// The general settings that pertains to this wizard
        /// </summary>
        public XElement Settings { get; set; }

        #region ISecondaryProcessSelectionResult Members

        /// <summary>
        /// Filled either by the GetSecondaryItemReferences reply or by the form browser when it
        /// closes; whichever assigns last wins.
        /// </summary>
        public XElement SecondaryItemReferences
        {
            get
            {
                if (_secondaryItemReferences != null)
                    return this._secondaryItemReferences;
                else
                    return null;
            }
            set
            {
                _secondaryItemReferences = value;
            }
        }



        #endregion

        #region IExtendedPlugin Members

        /// <summary>
        /// Intentionally empty; the real setup happens in Initialize(string, string).
        /// </summary>
        public void Initialize(Activity activity)
        {
            
        }
        /// <summary>
        /// Initializes the web service client object
        /// </summary>
        void InitializeWebService()
        {
            string fullPath = MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx";
            EndpointAddress address = new EndpointAddress(fullPath);
            BasicHttpBinding binding = Helpers.General.GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            soapClient = new FormsWebServiceSoapClient(binding, address);
            // Every *Async call made on this client reports back through one of these handlers, so
            // they must be attached before the first call in Initialize.
            soapClient.GetFormCheckedOutToUserCompleted += new EventHandler<GetFormCheckedOutToUserCompletedEventArgs>(GetFormCheckedOutToUserCompleted);
            soapClient.CanWizardConfigureFormCompleted += new System.EventHandler<SourceCode.WebDesigner.DesignerPlugin.Forms.Service.CanWizardConfigureFormCompletedEventArgs>(CanWizardConfigureFormCompleted);
            soapClient.EnsureFormCheckedOutToCurrentUserCompleted += new System.EventHandler<SourceCode.WebDesigner.DesignerPlugin.Forms.Service.EnsureFormCheckedOutToCurrentUserCompletedEventArgs>(EnsureFormCheckedOutToCurrentUserCompleted);
            soapClient.CancelFormCheckOutCompleted += new System.EventHandler<SourceCode.WebDesigner.DesignerPlugin.Forms.Service.CancelFormCheckOutCompletedEventArgs>(CancelFormCheckOutCompleted);
            soapClient.GetSecondaryItemReferencesCompleted += new EventHandler<GetSecondaryItemReferencesCompletedEventArgs>(soapClient_GetSecondaryItemReferencesCompleted);
        }

        /// <summary>
        /// Clears the static action fields so that values found by an earlier instance do not carry
        /// over into this wizard.
        /// </summary>
        public MainScreenSettingsPluginControl()
        {
            InitializeComponent();
            frame.Text = "";
            lblForm.Text = "";
            this._connectionStr = string.Empty;
            _removedPages = new Dictionary<int, IWizardControl>();
            FoundActionEnabled = null;
            FoundActionId = null;
        }

        #region IPlugin Members
        /// <summary>
        /// The saved data is a fragment of sibling elements, so it is wrapped in a Settings root
        /// before parsing. The form is read from FormSettings/Form first, then from Form. Its Value
        /// holds escaped XML, which is parsed a second time into the expression field. Only when
        /// objectData is empty does the page fall back to the host's ObjectId and FormName
        /// properties.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // work out the language stuff here
            lblForm.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Form + ":";
            frame.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.SpecifyWorkflowStart;

            rdbOther.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.StartOther;
            rdbSmartForm.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.SmartForm;

            txbFormMessage.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.MessageFormWillBeCheckedOut;

            InitializeWebService();

            InputDataClass inputData = new InputDataClass(MainApplicationControl.InputData);
            this._connectionStr = inputData.SmoConnection;

            // For example, "<Data>Live</Data><Form>…</Form>" becomes
            // <Settings><Data>Live</Data><Form>…</Form></Settings>. An empty objectData gives an
            // empty Settings element, so no form is found.
            XElement settings = XElement.Parse("<Settings>" + objectData + "</Settings>");
            XElement settingsType = settings.Element("Data");
            // get defaultvalues from the settings
            if (settingsType != null && settingsType.Value.Equals("Legacy", StringComparison.OrdinalIgnoreCase))
            {
                // Legacy settings are kept whole in the static DefaultValue;
                // WizardContainer_OnCancelling writes them back to the process if the user
                // cancels.
                DefaultValue = settings;
            }
            XElement form = settings.XPathSelectElement("FormSettings/Form");
            // Falls back to a top-level Form element when FormSettings/Form is missing or has
            // empty text.
            if (form == null || string.IsNullOrEmpty(form.Value))
            {
                form = settings.Element("Form");
            }
            if (form != null)
            {
                txtForm.SetValue(XElement.Parse(form.Value));
            }
            else if (string.IsNullOrEmpty(objectData))
            {
                // Both properties must be non-empty; if either is missing, the field stays empty
                // and Other is selected below.
                string formId = inputData.GetPropertyValue("ObjectId");
                string formName = inputData.GetPropertyValue("FormName");
                if (!string.IsNullOrEmpty(formId) && !string.IsNullOrEmpty(formName))
                {
                    XElement field = Helpers.General.FormField(formName, formId);
                    txtForm.SetValue(field);
                }
            }

            if (!txtForm.IsEmpty())
            {
                // The icon is reset to the not-checked-out image; GetFormCheckedOutToUserCompleted
                // later replaces it with the real state.
                XElement formField = XElement.Parse(txtForm.GetXml());
                //Set to unchecked out image
                formField.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                string formName = Helpers.General.GetFormName(formField);
                Helpers.General.SetExpressionFieldTooltip(formField, txtForm, formName);
                //Set name and tooltip in the field
                txtForm.SetValue(formField);

                var formId = Helpers.General.GetFormId(formField);
                // The checkout lookup is sent whenever a form is set. The secondary references
                // lookup below is sent only when both the form id and the connection are
                // non-empty.
                soapClient.GetFormCheckedOutToUserAsync(formId, string.Empty, _connectionStr);

                if (!string.IsNullOrEmpty(formId) && !string.IsNullOrEmpty(_connectionStr))
                {
                    soapClient.GetSecondaryItemReferencesAsync(_connectionStr, formId);
                }
            }
            // A form present selects SmartForm, otherwise Other. Setting IsChecked raises the
            // Checked handlers, which do nothing until _wizardContainer is set.
            rdbSmartForm.IsChecked = !txtForm.IsEmpty();
            rdbOther.IsChecked = !rdbSmartForm.IsChecked;

            this.txtForm.DropOnly();
            this.txtForm.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.SelectForm;
        }

        /// <summary>
        /// Clears both gates so a return to this page re-validates through the service. It re-runs
        /// the Other handler to re-apply page removal and button states. It locks form selection
        /// when this is the wizard's only page and a form is already chosen.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            _canConfigureForm = false;
            _canContinue = false;
            if (rdbOther.IsChecked == true)
            {
                rdbOther_Checked(null, null);
            }

            // Dereferences _wizardContainer, so SetWizardContainer must already have been called.
            if (_wizardContainer.Pages.Count == 1 && !txtForm.IsEmpty())
            {
                DisableFromSelection();
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {

        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }

        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            // The argument must be an OnPluginInitializationCompleted; any other type makes the
            // as-cast yield null and the call throw. The callback runs at once, without waiting
            // for the service lookups started in Initialize.
            OnPluginInitializationCompleted ir = onInitializationCompleted as OnPluginInitializationCompleted;
            ir();
        }
        #endregion

        /// <summary>
        /// Greys out and disables form selection. The SmartForm radio is disabled only when no form
        /// is set, and rdbSmartForm_Checked checks that flag to fall back to Other.
        /// </summary>
        private void DisableFromSelection()
        {
            lblForm.Opacity = 0.5;
            txtForm.IsEnabled = false;
            btnSelectForm.IsEnabled = false;

            if (txtForm.IsEmpty())
            {
                rdbSmartForm.IsEnabled = false;
            }
        }


        /// <summary>
        /// Shows wizard pages whose ContextBrowserType is UserForm or SelectedForm
        /// (case-insensitive) only while a form is set, and hides them otherwise; other pages are
        /// left alone.
        /// </summary>
        private void UpdateWizardContainerPages()
        {
            bool formIsSet = true;
            if (this.txtForm.IsEmpty())
                formIsSet = false;

            foreach (IWizardControl ic in _wizardContainer.Pages)
            {
                PluginContainer container = ic as PluginContainer;
                if (container != null)
                {
                    if (StringComparer.OrdinalIgnoreCase.Equals(container.ContextBrowserType, "UserForm") ||
                        StringComparer.OrdinalIgnoreCase.Equals(container.ContextBrowserType, "SelectedForm"))
                    {
                        container.ShowPluginContainer = formIsSet;
                    }
                }
            }
        }

        private void rdbOther_Checked(object sender, RoutedEventArgs e)
        {
            //This method is called before the components are initialized.
            if (txtForm != null && required != null && _wizardContainer !=null)
            {
                btnSelectForm.IsEnabled = false;
                // Stores the form XML before clearing the field, so rdbSmartForm_Checked can
                // restore it.
                _formXml = txtForm.GetXml();
                txtForm.Clear();
                this.txtForm.Opacity = 0.5;
                this.txtForm.IsEnabled = false;
                this.txtForm.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.SelectForm;
                this.required.Opacity = 0.5;
                this.stackMessageContainer.Opacity = 0.5;

                // Removes the Page1 to Page4 containers, because they only apply to a form start.
                ConfigureWizardPages(false);

                // The two button-state calls differ only in the second flag: false when this is
                // the only page, true when more pages follow.
                if (_wizardContainer.Pages.Count == 1)
                {
                    _wizardContainer.OverrideButtonStates(false, false, true, true);
                }
                else
                {
                    _wizardContainer.OverrideButtonStates(false, true, true, true);
                }
            }    
        }

        private void rdbSmartForm_Checked(object sender, RoutedEventArgs e)
        {
            //This method is called before the components are initialized.
            if (txtForm != null && required != null && _wizardContainer != null)
            {
                btnSelectForm.IsEnabled = true;
                this.txtForm.Opacity = 1;
                this.txtForm.IsEnabled = true;
                this.required.Opacity = 1;
                this.stackMessageContainer.Opacity = 1;

                // A form picked before switching to Other comes back; with nothing stored, the
                // field stays empty.
                if (!string.IsNullOrEmpty(this._formXml))
                {
                    //Restores the selected form after switching to Smart form
                    txtForm.SetValue(XElement.Parse(_formXml));
                }

                // Reinserts the four form pages and then, with eight pages present, removes the
                // page at index 1.
                ConfigureWizardPages(true);

                // With a single page, selection is locked. If that left SmartForm disabled because
                // no form is set, checking Other runs rdbOther_Checked and undoes this handler's
                // page changes.
                if (_wizardContainer.Pages.Count > 1)
                {
                    _wizardContainer.OverrideButtonStates(false, true, false, true);
                }
                else if(_wizardContainer.Pages.Count == 1)
                {
                    DisableFromSelection();

                    //If no Smart forms allowed then the other option should be selected.
                    if (!rdbSmartForm.IsEnabled)
                    {
                        rdbOther.IsChecked = true;
                    }
                }
            }  
        }

        private void btnSelectForm_Click(object sender, RoutedEventArgs e)
        {
            // The browser gets the process category and the current form id, or an empty string
            // when no form is set, so it can preselect that form.
            _formControl = new BrowseFormsControl(MainApplicationControl.Process.CategoryId, (txtForm.IsEmpty() ? string.Empty : Helpers.General.GetFormId(XElement.Parse(txtForm.GetXml()))));
            
            _formBrowserWizardContainer = new WizardContainer();
            _formBrowserWizardContainer.SetIcon(new SaveProcessIcon());

            _formBrowserWizardContainer.AddPage(_formControl);
            _formBrowserWizardContainer.Closed += OnFormBrowserWizardContainerClosed;
            // The popup stays open until the wizard's Closed event reaches
            // OnFormBrowserWizardContainerClosed.
            _formPopup = MainPage.ShowPopup(_formBrowserWizardContainer, null, true);
        }

        void OnFormBrowserWizardContainerClosed(object sender, EventArgs e)
        {
            // Detaches first so the handler runs once per popup.
            _formBrowserWizardContainer.Closed -= OnFormBrowserWizardContainerClosed;

            // Only a finished browse replaces the form. It shows the checked-out icon if the
            // browser reports one, then asks the server for the authoritative checkout state.
            if (_formBrowserWizardContainer.Finished)
            {
                XElement formField = Helpers.General.FormField(_formControl.FormName, _formControl.FormId);
                if (_formControl.IsCheckedOut)
                {
                    formField.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                }
                txtForm.SetValue(formField);
                // A newly picked form replaces the legacy defaults, so cancelling no longer writes
                // the legacy settings back.
                DefaultValue = null;

                // Marking Page1 inactive makes it reload against the new form when it is next
                // shown.
                Page1 p1 = Helpers.General.GetPage<Page1>(_wizardContainer.Pages);
                if (p1 != null)
                {
                    //Tricks the plugin into registering the form selecting change
                    p1.IsActivated = false;
                }

                soapClient.GetFormCheckedOutToUserAsync(_formControl.FormId, string.Empty, _connectionStr);
            }
            // Copied whether or not the browse finished, so a cancelled browse still overwrites
            // the references with whatever the browser holds.
            SecondaryItemReferences = _formControl.SecondaryItemReferences;

            // Tears down the popup and drops every reference so the next click builds a fresh
            // browser.
            _formBrowserWizardContainer.Dispose();
            _formPopup.IsOpen = false;
            _formPopup.Child = null;
            _formBrowserWizardContainer = null;
            _formPopup = null;
        }

        private void CancelFormCheckOutCompleted(object sender, CancelFormCheckOutCompletedEventArgs e)
        {
            // Reached after WizardContainer_OnCancelling has kept the wizard open to undo the
            // checkout. The close is completed whether or not the undo reported an error.
            _wizardContainer.ForceClose();
        }

        /// <summary>
        /// Handles the checkout reply. A transport error or a result starting with "&lt;Error&gt;"
        /// shows a message and leaves _canContinue unchanged, so the wizard stays on this page.
        /// Otherwise the root's text is the holder's FQN, and the attributes CheckOut,
        /// ModifiedDate, IsCheckedOut and UserDisplayName describe the state.
        /// </summary>
        void EnsureFormCheckedOutToCurrentUserCompleted(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.Service.EnsureFormCheckedOutToCurrentUserCompletedEventArgs e)
        {
            string messageToDisplay;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                messageToDisplay = string.Empty;
                if (e.Error != null)
                {
                    messageToDisplay = e.Error.Message;
                }
                else
                {
                    messageToDisplay = XElement.Parse(e.Result).Value;
                }

                MainPage.ShowMessage(messageToDisplay, false);
            }
            else
            {
                XElement resultXml = XElement.Parse(e.Result);
                string checkedOutToUserFQN = resultXml.Value;
                XAttribute checkedOutToType = resultXml.Attribute("CheckOut");
                // A CheckOut attribute that is present and not "Failed" means this wizard made the
                // checkout. ModifiedDate is kept so a cancel can pass it back to
                // CancelFormCheckOutAsync.
                if (checkedOutToType != null && checkedOutToType.Value != "Failed")
                {
                    _formCheckedOutByWizard = true;
                    _modifiedDate = DateTime.Parse(resultXml.Attribute("ModifiedDate").Value);
                }
                // The field's icon and tooltip are rebuilt from the reply: the checked-out image
                // with the holder's name, or the plain image with the form name.
                XElement newForm = XElement.Parse(txtForm.GetXml());
                //Checked Out Successfully
                if (bool.Parse(resultXml.Attribute("IsCheckedOut").Value))
                {
                    string checkedOutToUserDisplayName = resultXml.Attribute("UserDisplayName").Value;

                    //Set to checked out image
                    newForm.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                    Helpers.General.SetExpressionFieldTooltip(newForm, txtForm, string.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.TooltipCheckedOutBy, checkedOutToUserDisplayName));

                    //Set name and tooltip in the field
                    txtForm.SetValue(newForm);

                }
                else
                {
                    //Set to unchecked out image
                    newForm.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                    string formName = Helpers.General.GetFormName(newForm);
                    Helpers.General.SetExpressionFieldTooltip(newForm, txtForm, formName);

                    //Set name and tooltip in the field
                    txtForm.SetValue(newForm);
                }

                // The holder's FQN is compared with the current user's, ignoring case. If someone
                // else holds the form, a message names them (display name when given, FQN
                // otherwise) and the wizard stays. If the current user holds it,
                // ContinueToNextPage re-enters BeforeNext, which now returns true.
                if (!checkedOutToUserFQN.Equals(Helpers.General.GetUserFQN(), StringComparison.OrdinalIgnoreCase))
                {
                    string checkedOutToUserName = checkedOutToUserFQN;
                    XAttribute checkedOutToUserNameAttribute = resultXml.Attribute("UserDisplayName");
                    if (checkedOutToUserNameAttribute != null)
                    {
                        checkedOutToUserName = checkedOutToUserNameAttribute.Value;
                    }
                    MainPage.ShowMessage(string.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormCheckedOutBy, checkedOutToUserName), false);
                    _canContinue = false;
                }
                else
                {
                    _canContinue = true;
                    _wizardContainer.ContinueToNextPage();
                }
            }
        }

        /// <summary>
        /// Handles the reply to BeforeNext's configurability check. The root's Value attribute says
        /// whether the form can be configured, and Reason is read only when it is false. Each child
        /// element must carry a parseable Enabled attribute, or bool.Parse throws.
        /// </summary>
        void CanWizardConfigureFormCompleted(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.Service.CanWizardConfigureFormCompletedEventArgs e)
        {
            string messageToDisplay;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                messageToDisplay = string.Empty;
                if (e.Error != null)
                {
                    messageToDisplay = e.Error.Message;
                }
                else
                {
                    messageToDisplay = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(messageToDisplay, false);
            }
            else
            {
                // Cleared before parsing, so a reply with zero or several actions leaves no stale
                // id from a previous check.
                FoundActionId = null;
                XElement resultElement = XElement.Parse(e.Result);

                if (resultElement != null)
                {
                    _canConfigureForm = bool.Parse(resultElement.Attribute("Value").Value);
                    string reason = null;
                    if (_canConfigureForm == false)
                    {
                        reason = resultElement.Attribute("Reason").Value;
                    }

                    List<bool> actionsEnableStates = new List<bool>();

                    foreach (XElement nextAction in resultElement.Elements())
                    {
                        actionsEnableStates.Add(bool.Parse(nextAction.Attribute("Enabled").Value));
                    }

                    // Page layout follows the answer: false removes the four form pages, true
                    // restores them.
                    ConfigureWizardPages((bool)_canConfigureForm);
                    _canContinue = false;

                    // When the form cannot be configured, the message depends on the reason:
                    // "Multiples" means several start actions, "NoUserEvents" means no start
                    // event, and anything else gives the generic text. The wizard then moves on
                    // without checking the form out.
                    if (_canConfigureForm == false)
                    {
                        string selectedFormName = Helpers.General.GetFormName(XElement.Parse(txtForm.GetXml()));
                        string message = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.CannotConfigureFormReasonUnkown;
                        if (reason.Equals("Multiples"))
                        {
                            message = string.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormMultipleStartActions, selectedFormName);
                        }
                        else if (reason.Equals("NoUserEvents"))
                        {
                            message = string.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormNoEventsStartEvent, selectedFormName);
                        }
                        MainPage.ShowMessage(message, false);
                        _canContinue = true;
                        _wizardContainer.ContinueToNextPage();
                    }
                    else
                    {
                        var startActions = resultElement.Elements("Action");

                        // For example, one Action element sets FoundActionId to its DefinitionID;
                        // two leave it null.
                        if (startActions.Count() == 1)
                        {
                            FoundActionId = startActions.ElementAt(0).Attribute("DefinitionID").Value; 
                        }

                        // FormId must be a GUID string here, or the Guid constructor throws before
                        // the checkout request is sent.
                        soapClient.EnsureFormCheckedOutToCurrentUserAsync(new Guid(FormId), _connectionStr);
                    }
                }

            }
        }


        #region IWizardControl Members

        /// <summary>
        /// With showMessage false it accepts without validating. Otherwise, when SmartForm is
        /// selected, a form with a non-empty name is required.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            if (showMessage == false)
                return true;

            if (rdbSmartForm.IsChecked.Value) //If Smartform options is selected, a form must be selected
            {
                bool bResult = true;
                if (txtForm.IsEmpty())
                    bResult = false;
                else
                    bResult = !string.IsNullOrEmpty(Helpers.General.GetFormName(XElement.Parse(txtForm.GetXml())));

                if (!bResult)
                {
                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormRequired, false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method is called to get the result of this plugin
        /// </summary>
        /// <returns>A XML string of the current plugins</returns>
        public string GetResultXml()
        {
            // The result is two sibling elements with no root, for example
            // <Data>Live</Data><Form>&lt;ExpressionField…</Form>. The form XML is stored as
            // escaped text, and "Live" keeps the Legacy branch in Initialize from firing on
            // reload.
            string dataValue = string.Empty;
            XElement Data = new XElement("Data");
            Data.Value = "Live";
            dataValue = Data.ToString();
            // With Other selected, the result is just <Data>Live</Data>, so the next Initialize
            // finds no form and selects Other again.
            if (rdbSmartForm.IsChecked.Value)
            {
                XElement FormElement = new XElement("Form", txtForm.GetXml());
                dataValue = dataValue + FormElement.ToString();
            }
            return dataValue;
        }

        /// <summary>
        /// Re-parsed from the field on each read; returns an empty string when no form is set.
        /// </summary>
        public string FormId
        {
            get
            {
                if (txtForm.IsEmpty())
                    return string.Empty;
                return Helpers.General.GetFormId(XElement.Parse(this.txtForm.GetXml()));
            }
        }

        public string FormName
        {
            get
            {
                if (txtForm.IsEmpty())
                    return string.Empty;

                return Helpers.General.GetFormName(XElement.Parse(this.txtForm.GetXml()));
            }
        }

        /// <summary>
        /// Returns the field's raw XML as it stands, with no empty check.
        /// </summary>
        public string FormValue
        {
            get
            {
                return txtForm.GetXml();
            }
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }


        #endregion

        #region IBrowserSelections Members

        /// <summary>
        /// This page uses no context browser, so it reports an empty type and does not require one.
        /// </summary>
        public string ContextBrowserType
        {
            get { return ""; }
        }

        public bool RequiresContextBrowser
        {
            // If the user must specify a xmlField for this property, then return true
            get { return false; }
        }

        #endregion

        //Will get set to either the defaults of the process or of the Legacy plugin.
        public static XElement DefaultValue { get; set; }

        #region IBeforeBackNext Members

        /// <summary>
        /// Going back never needs validation or a service call.
        /// </summary>
        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Moves wizard pages in and out, with _removedPages recording each page's original index.
        /// Without forms: any single page removed earlier is reinserted, then every PluginContainer
        /// topped by Page1 to Page4 is recorded and removed. With forms: the four are reinserted at
        /// their recorded indices, and if exactly eight pages are present, the page at index 1 is
        /// removed. Repeating the same choice changes nothing, because the count checks fail.
        /// </summary>
        private void ConfigureWizardPages(bool withForms)
        {
            bool updatePages = false;
            if (!withForms)
            {
                // Undoes the SmartForm-mode removal first, so the indices recorded below match the
                // full page list.
                if (_removedPages.Count == 1)
                {
                    var remove = _removedPages.First();
                    _wizardContainer.Pages.Insert(remove.Key, remove.Value);
                    _removedPages.Clear();
                }

                if (_removedPages.Count == 0)
                {
                    // Indices are counted over all pages, including non-plugin ones, so each key
                    // is the page's position in the complete list and keys increase as pages are
                    // walked.
                    int pageIndex = 0;
                    foreach (IWizardControl wPage in _wizardContainer.Pages)
                    {
                        if (wPage is PluginContainer)
                        {
#pragma warning disable 252,253
                            var plugin = (PluginContainer)wPage;
#pragma warning restore 252,253
                            if (plugin.TopPlugin is Page1)
                            {
                                _removedPages.Add(pageIndex, wPage);
                            }
                            else if (plugin.TopPlugin is Page2)
                            {
                                _removedPages.Add(pageIndex, wPage);
                            }
                            else if (plugin.TopPlugin is Page3)
                            {
                                _removedPages.Add(pageIndex, wPage);
                            }
                            else if (plugin.TopPlugin is Page4)
                            {
                                _removedPages.Add(pageIndex, wPage);
                            }
                        }
                        pageIndex = pageIndex + 1;
                    }
                    updatePages = true;
                }
            }
            else
            {
                // For example, with Page1 to Page4 recorded at 1 to 4, inserting them back at
                // those indices in the order they were recorded restores the original eight-page
                // order.
                if (_removedPages.Count == 4)
                {
                    foreach (var removed in _removedPages)
                    {
                        _wizardContainer.Pages.Insert(removed.Key, removed.Value);
                    }
                    _removedPages.Clear();
                }

                // Only an eight-page wizard with nothing removed loses its index 1 page. Any other
                // page count leaves the list as it is.
                if (_wizardContainer.Pages.Count == 8 && _removedPages.Count == 0)
                {
                    _removedPages.Add(1, _wizardContainer.Pages[1]);
                    updatePages = true;
                }
            }

            // Removal is done after the walk, so the page list is not changed while it is being
            // enumerated.
            if (updatePages)
            {
                foreach (var remove in _removedPages)
                {
                    _wizardContainer.Pages.Remove(remove.Value);
                }
            }
        }
        

        /// <summary>
        /// Returns false while waiting for the service. The completion handlers set _canContinue
        /// and call ContinueToNextPage, which calls this method again and passes the _canContinue
        /// check.
        /// </summary>
        public bool BeforeNext()
        {
            //If 'Other' is selected, is always true.
            if (rdbOther.IsChecked == true)
            {
                return true;
            }

            //Validate if Smartform is selected a Form must be set.
            if (txtForm.IsEmpty() || string.IsNullOrEmpty(FormId))
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormRequired, false);
                return false;
            }

            //This flag indicates if the form has been checked out already.
            if (_canContinue)
            {
                return true;
            }

            string processId = Helpers.General.GetProcessFQN();
            // Starts the chain: CanWizardConfigureFormCompleted, then
            // EnsureFormCheckedOutToCurrentUserAsync, then
            // EnsureFormCheckedOutToCurrentUserCompleted.
            soapClient.CanWizardConfigureFormAsync(processId, FormId, _connectionStr);

            return false;
        }



        #endregion

        #region IBeforeBackNext Members
        /// <summary>
        /// On success the whole reply element becomes SecondaryItemReferences; on error a message
        /// is shown and the previous value is kept.
        /// </summary>
        void soapClient_GetSecondaryItemReferencesCompleted(object sender, GetSecondaryItemReferencesCompletedEventArgs e)
        {
            string messageToDisplay;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                messageToDisplay = string.Empty;
                if (e.Error != null)
                {
                    messageToDisplay = e.Error.Message;
                }
                else
                {
                    messageToDisplay = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(messageToDisplay, false);
            }
            else
            {
                XElement resultElement = XElement.Parse(e.Result);
                this.SecondaryItemReferences = resultElement;
            }
        }

        #endregion

        /// <summary>
        /// Handles the checkout-state reply sent from Initialize and after a browse. "FormNotFound"
        /// clears the field; otherwise the icon and tooltip follow the reply.
        /// </summary>
        void GetFormCheckedOutToUserCompleted(object sender, GetFormCheckedOutToUserCompletedEventArgs e)
        {
            string messageToDisplay;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                messageToDisplay = string.Empty;
                if (e.Error != null)
                {
                    messageToDisplay = e.Error.Message;
                }
                else
                {
                    messageToDisplay = XElement.Parse(e.Result).Value;
                }

                MainPage.ShowMessage(messageToDisplay, false);
            }
            else
            {
                XElement form = XElement.Parse(txtForm.GetXml());
                XElement resultXml = XElement.Parse(e.Result);
                XAttribute error = resultXml.Attribute("Error");
                if (error != null && error.Value == "FormNotFound")
                {
                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormNotFound, false);
                    txtForm.Clear();
                }
                else
                {
                    bool isChecked = bool.Parse(resultXml.Attribute("IsCheckedOut").Value);
                    string userFQN = resultXml.Attribute("UserFQN").Value;
                    string userDisplayName = resultXml.Attribute("UserDisplayName").Value;

                    if (isChecked)
                    {
                        //Set to checked out image
                        form.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                        Helpers.General.SetExpressionFieldTooltip(form, txtForm, string.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.TooltipCheckedOutBy, userDisplayName));

                        //Set name and tooltip in the field
                        txtForm.SetValue(form);
                        // The warning that the form will be checked out is hidden when the form is
                        // already checked out.
                        stackMessageContainer.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        //Set to unchecked out image
                        form.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                        Helpers.General.SetExpressionFieldTooltip(form, txtForm, userDisplayName);

                        //Set name and tooltip in the field
                        txtForm.SetValue(form);
                        // It is shown only when the form is not checked out and the wizard has
                        // more than this one page.
                        if (this._wizardContainer.Pages.Count > 1)
                        {
                            stackMessageContainer.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call takes effect, so the cancel and close handlers are attached once.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            if (_wizardContainer == null)
            {
                this._wizardContainer = wizardContainer;
                _wizardContainer.OnCancelling += WizardContainer_OnCancelling;
                this._wizardContainer.Closed += WizardContainer_Closed;
            }
        }

        void WizardContainer_Closed(object sender, EventArgs e)
        {
            // DefaultValue is static, so it is cleared on close; otherwise the next wizard would
            // inherit these legacy defaults.
            DefaultValue = null;
        }

        /// <summary>
        /// If legacy defaults are still held, the form element is written back to the process
        /// wrapped in FormSettings. Unlike Initialize, only a missing FormSettings/Form triggers
        /// the fallback to Form. If this wizard checked the form out and did not finish, closing is
        /// held off, all buttons are disabled, and the checkout undo is requested;
        /// CancelFormCheckOutCompleted then force-closes.
        /// </summary>
        void WizardContainer_OnCancelling(object sender, WizardContainer.CancelArgs e)
        {
            if (DefaultValue != null)
            {
                XElement settings = DefaultValue;
                XElement settingsType = settings.Element("Data");
                // get defaultvalues from the settings
                if (settingsType != null && settingsType.Value.Equals("Legacy", StringComparison.OrdinalIgnoreCase))
                {
                    XElement form = settings.XPathSelectElement("FormSettings/Form");
                    if (form == null)
                    {
                        form = settings.Element("Form");
                    }
                    if (form != null)
                    {
                        MainApplicationControl.Process.SettingsData = "<FormSettings>" + form.ToString() + "</FormSettings>";
                    }
                }
            }

            if (!_wizardContainer.Finished && _formCheckedOutByWizard && !string.IsNullOrEmpty(FormId))
            {
                e.CloseWizard = false;
                _wizardContainer.OverrideButtonStates(false, false, false, false);
                soapClient.CancelFormCheckOutAsync(FormId, _connectionStr, _modifiedDate.ToString());
            }
        }

        public bool TryFinish()
        {
            // Finishing discards the legacy defaults, so a later cancel cannot write them back.
            DefaultValue = null;
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            // Reports that the host need not wait for pending asynchronous work.
            return false;
        }

        public int HelpId
        {
            get
            {
                return 10153;
            }
        }
        #endregion

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether data fields should be displayed in the main screen's context browser control.
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates whether reference fields should be displayed in the main screen's context browser control.
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        #region IDisposable Members

        private bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            // Aborts the service client rather than closing it and drops the reference. The
            // disposed flag is set even when no client was ever created.
            if (this.soapClient != null)
            {
                this.soapClient.Abort();
                this.soapClient = null;
            }

            _isDisposed = true;
        }

        #endregion
    }
}
