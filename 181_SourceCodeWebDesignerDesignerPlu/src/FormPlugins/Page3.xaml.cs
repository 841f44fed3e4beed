/*
 * This is the closing page of a wizard. It collects the settings XML produced by the other pages
 * and shows a readable summary of the changes recorded on Page1. When the wizard finishes, it
 * sends those settings to a forms SOAP web service. OnActivate rebuilds the shared elResult
 * element and sets _isDisplayed, which is what CanFinish reports. TryFinish then starts an
 * asynchronous publish, and its completion handler sets _publishedForm and asks the container to
 * finish again. During the call, StartLoading and EndLoading disable the wizard buttons and show
 * an overlay, and Dispose detaches the completion handler and aborts the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.Text;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    public partial class Page3 : UserControl, IExtendedPlugin, IPluginHideOnFirstRun
    {
        private WizardContainer _wizardContainer;
        private ClientWizardControl _clientWizardControl;
        private string _objectData = string.Empty;

        private string _connectionString = string.Empty;
        /// <summary>
        /// Kept in a field so the completion handler is subscribed only once, however many times
        /// publishing is retried, and so Dispose can detach that same delegate instance.
        /// </summary>
        private EventHandler<PublishClientFormChangesCompletedEventArgs> _publishClientFormChangesCompletedEventArgs;
        private FormsWebServiceSoapClient _soapClient;

        private string _activityDisplayName = string.Empty;
        private string _activityName = string.Empty;
        private string _formId = string.Empty;
        private string _formName = string.Empty;
        private string _formRule = string.Empty;
        private string _stateId = string.Empty;
        private string _stateName = string.Empty;
        /// <summary>
        /// Rebuilt from scratch on every OnActivate and serialized as the request body by
        /// PublishFormChanges, so OnActivate must have run before any publish is attempted.
        /// </summary>
        private XElement elResult;

        /// <summary>
        /// Set only after the service reports success; TryFinish and GetResultXml both depend on
        /// it.
        /// </summary>
        private bool _publishedForm;
        private bool _isDisplayed;
        /// <summary>
        /// Guards StartLoading and EndLoading so that repeated calls neither stack the wait state
        /// nor reset the buttons twice.
        /// </summary>
        private bool _busyLoading;

        public Page3()
        {
            InitializeComponent();
            HelperClasses.InputDataClass inputData = new HelperClasses.InputDataClass(MainApplication.MainApplicationControl.InputData);
            // The SMO connection string is read once here and passed with every publish request.
            _connectionString = inputData.SmoConnection;

            System.ServiceModel.EndpointAddress endpointAddress = new System.ServiceModel.EndpointAddress(MainApplication.MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");            
            // The binding's security mode follows the endpoint scheme: a root URL beginning with
            // https gives Transport security, and any other scheme gives None.
            System.ServiceModel.BasicHttpSecurityMode errorEventMode = endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") == true ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None;
            System.ServiceModel.BasicHttpBinding soapBinding = Helpers.General.GetWebServiceBinding(errorEventMode);
            _soapClient = new FormsWebServiceSoapClient(soapBinding, endpointAddress);
        }

        #region IPluginHideOnFirstRun Members

        public bool HidePageOnFirstLoad
        {
            get { return false; }
        }
        #endregion

        #region IWizardPlugin Members

        public bool BeforeBack()
        {
            // Leaving the page backwards clears the flag, so CanFinish stays false until
            // OnActivate runs again.
            _isDisplayed = false;
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void Initialize(Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// The first call starts an asynchronous publish and returns false, because _publishedForm
        /// is still unset. After a successful completion the handler calls InvokeFinish, and a
        /// later call then returns true without publishing again.
        /// </summary>
        public bool TryFinish()
        {
            if (_publishedForm == false)
            {
                PublishFormChanges();
            }

            return _publishedForm;
        }

        #endregion

        #region IPlugin Members

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public bool CanFinish(bool showMessage)
        {
            // Finish is allowed only while this page has been activated and not left through
            // BeforeBack.
            return _isDisplayed;
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public string GetResultXml()
        {
            // After a successful publish the result is the single element
            // <Published>true</Published>; before that it is an empty string.
            if(_publishedForm)
            {
                XElement elPublished = new XElement("Published", true);
                return elPublished.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public int HelpId
        {
            get { return -1; }
        }

        public void Initialize(string xmlData, string objectData)
        {
            _objectData = objectData;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as MainApplication.OnPluginInitializationCompleted)();
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            // Clearing the flag on every activation means that returning to this page and
            // finishing again publishes again.
            _publishedForm = false;
            bool selfConfigured = false;
            elResult = new XElement("Settings");
           
            Page1 page1 = null;
            string changeString = string.Empty;            
            
            // Every page except this one contributes its result XML. Page1 additionally supplies
            // the form name, the rule, the activity names, the self-configure choice and the
            // change list.
            foreach (object objPage in allPages)
            {
                if (objPage is ClientWizardControl)
                {
                    this._clientWizardControl = ((ClientWizardControl) objPage);
                }

                if (objPage is IPlugin)
                {
                    IPlugin plugin = objPage as IPlugin;
                    if (plugin.GetType() != typeof(Page3))
                    {
                        // Find the information captured on the first page
                        if (plugin.GetType() == typeof(Page1))
                        {
                            page1 = (objPage as Page1);
                            _formName = page1.FormName;
                            _formRule = (objPage as Page1).FormRule;
                            _activityName = page1.ActivityDetails.FQN;
                            _activityDisplayName = page1.ActivityDetails.DisplayName;
                            
                            // IsChecked is a nullable bool, so comparing it with true treats an
                            // indeterminate (null) radio button as not self-configured.
                            selfConfigured = page1.rdbSelfConfigureActions.IsChecked == true;
                            List<Change> changes = page1.Changes;
                            
                            changeString = DetectChanges(changes);
                        }

                        string configXml = plugin.GetResultXml();
                        if (!string.IsNullOrEmpty(configXml))
                        {
                            // A page may return several top-level elements, so the text is wrapped
                            // in a root element before parsing. For example, "<A/><B/>" becomes
                            // "<root><A/><B/></root>", and A and B are then appended to elResult.
                            XDocument xDoc = XDocument.Parse("<root>" + configXml + "</root>");
                            foreach (XElement item in xDoc.Root.Elements())
                            {
                                elResult.Add(item);
                            }
                        }
                    }
                }
            }
            
            HelperClasses.InputDataClass inputData = new HelperClasses.InputDataClass(MainApplication.MainApplicationControl.InputData);
            // These environment, activity, process and self-configured elements are always added
            // after the per-page results, even when no Page1 was found; in that case the activity
            // name fields keep their previous values.
            elResult.Add(new XElement("CurrentEnvironment", inputData.CurrentEnvironment));
            elResult.Add(new XElement("Activity", new XElement("Name", _activityName), new XElement("DisplayName", _activityDisplayName)));
            elResult.Add(new XElement("ProcessName", Helpers.General.GetProcessFQN()));
            elResult.Add(new XElement("SelfConfigured", selfConfigured));
            
            // The summary is the header, a blank line, then each change message (each already
            // followed by a blank line), and finally the check-in text.
            string summaryText = Resources.Summary_Header
                                + System.Environment.NewLine
                                + System.Environment.NewLine
                                + changeString
                                + Resources.Summary_CheckInForm;

            Summary.InformationText = summaryText;           
            
            _isDisplayed = true;
            // The container is asked to refresh its buttons after _isDisplayed becomes true, so
            // that the Finish state reflects CanFinish.
            _wizardContainer.ResetButtonStates();
        }

        /// <summary>
        /// Builds the summary text from the change list. Only the first change of each ChangeType
        /// is considered, so two CreateState changes produce a single line, formatted with the
        /// first change's ExtraData. Types listed without text are still recorded as seen.
        /// </summary>
        public string DetectChanges(List<Change> changes)
        {
            StringBuilder changeString = new StringBuilder();
            List<ChangeType> detectedChanges = new List<ChangeType>();
            bool ruleCheck = false;

            foreach (var change in changes)
            {             
                if (!detectedChanges.Contains(change.Type))
                {
                    detectedChanges.Add(change.Type);

                    switch (change.Type)
                    {
                        case ChangeType.MakeStateDefault:
                            break;
                        case ChangeType.StartActionDisabled:
                            break;
                        case ChangeType.LoadProcessActionPositionChanged:
                            break;
                        case ChangeType.LoadProcessActionDisabled:
                            break;
                        case ChangeType.LoadProcessActionRuleDisabled:
                            break;
                        case ChangeType.CreateState:
                            changeString.Append(string.Format(Resources.Summary_State_Create, change.ExtraData));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        case ChangeType.StartRuleChanged:
                            // StartRuleChanged and StartActionPositionChanged share ruleCheck, so
                            // at most one rule-changed message appears even when both types occur.
                            // The continue statement skips to the next change in the foreach loop.
                            if (ruleCheck) continue;
                            ruleCheck = true;
                            changeString.Append(string.Format(Resources.Summary_RuleChanged_ClientEvent, _formRule));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        case ChangeType.StartActionPositionChanged:
                            if (ruleCheck) continue;
                            ruleCheck = true;
                            changeString.Append(string.Format(Resources.Summary_RuleChanged_ClientEvent, _formRule));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        case ChangeType.ActionsEnabledDisabled:
                            bool disable = false;
                            bool enable = false;
                            // For this change type, ExtraData must hold a List of RuleItemControl;
                            // the cast fails for any other type.
                            foreach (var item in (List<General_Controls.RuleItemControl>)change.ExtraData)
                            {
                                // An item counts as disabled only when it is a workflow action and
                                // is not enabled. Every other item, including a disabled item that
                                // is not a workflow action, sets enable, so both messages can
                                // appear for one change.
                                if (item.IsWorkflowAction && !item.Enable)
                                    disable = true;
                                else
                                    enable = true;
                            }

                            if (disable)
                            {
                                string formRule = _formRule;
                                changeString.Append(string.Format(Resources.Summary_SelectedRuleDisabled_ClientEvent, formRule));
                                changeString.Append(System.Environment.NewLine);
                                changeString.Append(System.Environment.NewLine);
                            }

                            if (enable)
                            {
                                string formRule = _formRule;                                
                                changeString.Append(string.Format(Resources.Summary_ActionsEnableDisable, formRule));
                                changeString.Append(System.Environment.NewLine);
                                changeString.Append(System.Environment.NewLine);
                            }
                            break;
                        case ChangeType.ActionBindingsChanged:
                            // The whole list is checked, not only earlier entries, so a
                            // StartRuleChanged anywhere in the list suppresses this binding
                            // message, even if the rule change comes later.
                            if (changes.Any(x => x.Type.Equals(ChangeType.StartRuleChanged))) continue;
                            changeString.Append(string.Format(Resources.Summary_BindingChanged_ClientEvent, _formRule));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        case ChangeType.ActionWorklistBindingsChanged:
                            // This uses the same whole-list suppression as ActionBindingsChanged,
                            // because the rule-changed message already covers the form rule.
                            if (changes.Any(x => x.Type.Equals(ChangeType.StartRuleChanged))) continue;
                            changeString.Append(string.Format(Resources.Summary_ActionBindingsChanged_ClientEvent, _formRule));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        case ChangeType.StartActionRuleDisabled:
                            // This uses the same disabled-rule text as the ActionsEnabledDisabled
                            // case, but without inspecting ExtraData.
                            changeString.Append(string.Format(Resources.Summary_SelectedRuleDisabled_ClientEvent, _formRule));
                            changeString.Append(System.Environment.NewLine);
                            changeString.Append(System.Environment.NewLine);
                            break;
                        default:
                            break;
                    }
                }
            }

            return changeString.ToString();
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IExtendedPlugin Members


        public event EventHandler<KeyEventArgs> KeyDown;

        #endregion
       
        #region Supporting Methods

        /// <summary>
        /// Subscribes the completion handler on the first call only, shows the wait state, then
        /// sends the serialized elResult together with the SMO connection string. The result
        /// arrives in PublishFormChangesCompleted.
        /// </summary>
        private void PublishFormChanges()
        {
            if (_publishClientFormChangesCompletedEventArgs == null)
            {
                _publishClientFormChangesCompletedEventArgs = new EventHandler<PublishClientFormChangesCompletedEventArgs>(PublishFormChangesCompleted);
                _soapClient.PublishClientFormChangesCompleted += _publishClientFormChangesCompletedEventArgs;
            }

            StartLoading();
            _soapClient.PublishClientFormChangesAsync(elResult.ToString(), _connectionString);
        }

        private void PublishFormChangesCompleted(object sender, PublishClientFormChangesCompletedEventArgs e)
        {
            // Failure is either a transport or service exception, or a result string that starts
            // with an <Error> element.
            if(e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;
                if(e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    // For a service-reported error, the shown message is the text content of the
                    // <Error> element.
                    message = XElement.Parse(e.Result).Value;
                }

                Page.MainPage.ShowMessage(message, false);
                EndLoading();
                // Returning before _publishedForm is set leaves the page unpublished, so the next
                // TryFinish sends the request again.
                return;
            }
            else
            {
                if(!string.IsNullOrEmpty(e.Result))
                {
                    XElement clientDataItem = XElement.Parse(e.Result);
                }
            }
            
            // Marking success before InvokeFinish lets the resulting TryFinish call return true
            // instead of publishing a second time.
            _publishedForm = true;
            if (_clientWizardControl != null)
            {
                // The client wizard page is only present when one was found in allPages during
                // OnActivate; locking its system name follows a successful publish.
                _clientWizardControl.LockSystemName();
            }
          
            // The wait state is cleared before finishing so that the container's buttons are
            // restored first.
            EndLoading();
            _wizardContainer.InvokeFinish();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The completion handler is detached before the client is aborted, so a late response
        /// cannot reach a disposed page; the field is then cleared so that a second Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_soapClient != null)
            {
                if (_publishClientFormChangesCompletedEventArgs != null)
                {
                    _soapClient.PublishClientFormChangesCompleted -= _publishClientFormChangesCompletedEventArgs;
                }
                _soapClient.Abort();
                _soapClient = null;
            }
        }

        #endregion

        #region Wait state

        private void StartLoading()
        {
            if (!_busyLoading)
            {
                _busyLoading = true;
                // All four wizard buttons are disabled while the request is outstanding, which
                // blocks Back, Next, Finish and Cancel from interrupting the publish.
                _wizardContainer.OverrideButtonStates(false, false, false, false);
                ToggleWaitState(true);
            }
        }

        private void EndLoading()
        {
            if (_busyLoading)
            {
                _busyLoading = false;
                // The container recomputes the button states itself rather than restoring any
                // saved values.
                _wizardContainer.ResetButtonStates();
                ToggleWaitState(false);
            }
        }

        /// <summary>
        /// Toggles the wait state by showing or hiding the overlay and loading animation and dimming the layout
        /// </summary>
        /// <param name="wait"><c>true</c> to show the wait state</param>
        public void ToggleWaitState(bool wait)
        {
            if (wait)
            {
                loader.StartAnimation();
                rectOverlay.Visibility = Visibility.Visible;
                LayoutRoot.Opacity = 0.5D;

            }
            else
            {
                loader.StopAnimation();
                loader.Visibility = Visibility.Collapsed;
                rectOverlay.Visibility = Visibility.Collapsed;
                LayoutRoot.Opacity = 1.0D;
            }
        }

        #endregion

    }
}
