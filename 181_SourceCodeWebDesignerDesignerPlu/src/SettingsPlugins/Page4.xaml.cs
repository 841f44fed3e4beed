/*
 * Acts as the wizard's last page, summarising the collected settings and publishing them through
 * the forms web service. OnActivate joins every page's result XML into one Settings element in
 * elResult, builds the summary text from the distinct change types, and sets _publishedForm to say
 * whether a publish is still due. TryFinish then starts PublishFormChanges asynchronously and
 * returns false. On success the completion handler clears _publishedForm and calls InvokeFinish,
 * so the repeated TryFinish returns true. OnActivate must therefore run before TryFinish, because
 * PublishFormChanges reads elResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using System.Text;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins
{
    public partial class Page4 : UserControl, IExtendedPlugin, IDisposable, IPluginHideOnFirstRun
    {

        private string _objectData = String.Empty;
        private string connectionString = String.Empty;
        /// <summary>
        /// Kept so the completion handler is subscribed only once across repeated finishes and can
        /// be detached again in Dispose.
        /// </summary>
        private EventHandler<PublishFormChangesCompletedEventArgs> _publishFormChangesCompletedEventArgs;
        private FormsWebServiceSoapClient soapClient;
        /// <summary>
        /// Holds the Settings element built in OnActivate; it stays null until then, so
        /// PublishFormChanges would throw if called first.
        /// </summary>
        private XElement elResult;
        /// <summary>
        /// True means a publish is still pending. TryFinish blocks the finish while this is true,
        /// and only a successful service reply or OnActivate's single-disable case sets it false.
        /// </summary>
        private bool _publishedForm = true;
        private WizardContainer _wizardContainer;

        public Page4()
        {
            InitializeComponent();

            // XPathSelectElement returns null when no Property named SmartObjectServer exists, so
            // a missing entry throws here during construction.
            XDocument doc = XDocument.Parse(MainApplicationControl.InputData);
            connectionString = doc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;

            EndpointAddress endAddress = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
            System.ServiceModel.Channels.Binding binding = Helpers.General.GetWebServiceBinding(endAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            soapClient = new FormsWebServiceSoapClient(binding, endAddress);
        }

        /// <summary>
        /// CanFinish returns this flag, so Finish stays unavailable until OnActivate has built the
        /// summary; BeforeBack resets it.
        /// </summary>
        bool active = false;

        #region IExtendedPlugin Members

        public bool BeforeBack()
        {
            // Clears the summary so leaving the page shows no stale text; OnActivate rebuilds it
            // on return.
            this.summaryControl.InformationText = String.Empty;
            active = false;
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {

        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Runs twice on a normal publish. With _publishedForm true, the first call starts the
        /// service call and returns false. The success handler sets the flag false and calls
        /// InvokeFinish, so the second call returns true. When OnActivate already cleared the flag,
        /// the first call returns true and no service call is made.
        /// </summary>
        public bool TryFinish()
        {
            if (_publishedForm)
            {
                PublishFormChanges();
            }

            return !_publishedForm ;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }


        public bool CanFinish(bool showMessage)
        {
            return active;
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
            return new XElement("ProcessName", Helpers.General.GetProcessFQN()).ToString();
        }

        public int HelpId
        {
            get { return -1; }
        }

        public void Initialize(string xmlData, string objectData)
        {
            this._objectData = objectData;    
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// The argument is cast with "as", so anything other than an
        /// OnPluginInitializationCompleted becomes null and the invocation throws.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        private void PublishFormChanges()
        {
            // The null check ensures the handler is added at most once; without it, each retry
            // after a failed publish would subscribe again and the handler would run several times
            // per reply.
            if (_publishFormChangesCompletedEventArgs == null)
            {
                _publishFormChangesCompletedEventArgs = new EventHandler<PublishFormChangesCompletedEventArgs>(PublishFormChangesCompleted);
                soapClient.PublishFormChangesCompleted += _publishFormChangesCompletedEventArgs;
            }

            // All wizard buttons are disabled while the call runs; ResetButtonStates in OnActivate,
            // or closing the message of a failed call, turns them back on.
            this._wizardContainer.OverrideButtonStates(false, false, false, false);

            // Sends the serialized Settings element and the SmartObjectServer value. The call
            // returns immediately, and the overlay and loader block the page until
            // PublishFormChangesCompleted runs.
            soapClient.PublishFormChangesAsync(elResult.ToString(), connectionString);
            rectOverlay.Visibility = Visibility.Visible;
            loader.Visibility = Visibility.Visible;
        }

        void PublishFormChangesCompleted(object sender, PublishFormChangesCompletedEventArgs e)
        {
            // Two kinds of failure are handled: a transport fault in e.Error, or a reply string
            // starting with "<Error>". The order matters, because reading Result on a faulted call
            // raises the fault, and the short-circuit avoids that.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string strError = String.Empty;
                if (e.Error != null)
                {
                    strError = e.Error.Message;
                }
                else
                {
                    // Uses the text content of the error element, so a reply of "<Error>Form
                    // locked</Error>" shows "Form locked".
                    strError = XElement.Parse(e.Result).Value;
                }
                // The overlay and disabled buttons stay in place until the user closes the
                // message, which then lets them retry Finish.
                MainPage.ShowMessage(strError,false).Closed += delegate(object sndr, EventArgs args)
                {
                    rectOverlay.Visibility = Visibility.Collapsed;
                    loader.Visibility = Visibility.Collapsed;
                    this._wizardContainer.ResetButtonStates();
                };
                return;
            }
            // Must come before InvokeFinish so the TryFinish it triggers sees no pending publish
            // and returns true instead of publishing again.
            _publishedForm = false;
            this._wizardContainer.InvokeFinish();
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            // A throwaway "Temp" parent lets the parsed Settings element be picked back out by
            // name below.
            elResult = new XElement("Temp");
            string str = String.Empty;
            foreach (object page in allPages)
            {
                // GetResultXml is called again for each use, so pages with no result XML are
                // skipped and the rest are concatenated in page order.
                if (page is IPlugin && !string.IsNullOrEmpty((page as IPlugin).GetResultXml()))
                {
                    try
                    {
                        str += (page as IPlugin).GetResultXml();
                    }
                    catch (Exception)
                    {
                        str += (page as IPlugin).GetResultXml();
                        elResult.Add(XElement.Parse("<root>" + (page as IPlugin).GetResultXml() + "</root>"));
                    }
                    
                }
            }

            // The concatenated fragments may hold several top-level elements, so they are wrapped
            // in Settings to parse as one document; malformed page XML throws here.
            elResult.Add(XElement.Parse("<Settings>" + str + "</Settings>"));

            elResult = elResult.Element("Settings");

            List<Change> changes = Helpers.General.GetAllChanges(allPages);
            StringBuilder sbInformation = new StringBuilder();
            bool rulesChanged = false;
            List<ChangeType> changeList = new List<ChangeType>();

            // Only the first change of each type adds a line. For example, two CreateState changes
            // for states "A" and "B" produce a line for "A" only.
            foreach (Change change in changes)
            {
                if (changeList.Contains(change.Type))
                {
                    continue;
                }
                else
                {
                    changeList.Add(change.Type);
                }

                // StartRuleChanged and StartActionPositionChanged share one message. If both
                // occur, the second one falls through to the switch, hits the default case and
                // adds nothing.
                if (rulesChanged == false && (change.Type == ChangeType.StartRuleChanged || change.Type == ChangeType.StartActionPositionChanged))
                {
                    rulesChanged = true;
                    // These rule messages need RuleSettings/SelectedRule/Rule/DisplayName in the
                    // collected settings; if any part of that path is absent, .Value throws.
                    sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_RuleChanged, elResult.XPathSelectElement("RuleSettings/SelectedRule/Rule/DisplayName").Value));
                    sbInformation.Append(Environment.NewLine);
                    sbInformation.Append(Environment.NewLine);
                }
                else
                {
                    switch (change.Type)
                    {
                        case ChangeType.CreateState:
                            sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_State_Create, change.ExtraData));
                            sbInformation.Append(Environment.NewLine);
                            sbInformation.Append(Environment.NewLine);
                            break;
                        case ChangeType.MakeStateDefault:
                            sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_MakeStateDefault, change.ExtraData));
                            sbInformation.Append(Environment.NewLine);
                            sbInformation.Append(Environment.NewLine);
                            break;
                        case ChangeType.ActionBindingsChanged:
                            sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_BindingChanged, elResult.XPathSelectElement("RuleSettings/SelectedRule/Rule/DisplayName").Value));
                            sbInformation.Append(Environment.NewLine);
                            sbInformation.Append(Environment.NewLine);
                            break;
                        case ChangeType.StartActionRuleDisabled:
                            sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_SelectedRuleDisabled, elResult.XPathSelectElement("RuleSettings/SelectedRule/Rule/DisplayName").Value));
                            sbInformation.Append(Environment.NewLine);
                            sbInformation.Append(Environment.NewLine);
                            break;
                        case ChangeType.ActionsEnabledDisabled:
                            string actionName = elResult.XPathSelectElement("RuleSettings/SelectedRule/Rule/DisplayName").Value;
                            sbInformation.Append(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_ActionsEnableDisable, actionName));
                            sbInformation.Append(Environment.NewLine);
                            sbInformation.Append(Environment.NewLine);
                            break;
                        default:
                            break;
                    }
                }
            }

            // A publish is due unless exactly one change exists and it is a disable. One
            // StartActionDisabled change skips the service call, while zero changes, or that
            // change plus any other, still publish.
            this._publishedForm = true;
            if (changes.Count == 1)
            {
                if (changes[0].Type == ChangeType.StartActionDisabled || changes[0].Type == ChangeType.StartActionRuleDisabled)
                {
                    this._publishedForm = false;
                }
            }
            
            // The summary is always framed by the header and check-in text, even when no change
            // adds a line.
            this.summaryControl.InformationText = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_Header + Environment.NewLine + Environment.NewLine 
                + sbInformation.ToString() 
                + SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.Summary_CheckInForm;

            // Both steps come last so Finish becomes possible only once elResult and
            // _publishedForm are ready for TryFinish.
            active = true;

            this._wizardContainer.ResetButtonStates();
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

        /// <summary>
        /// Returning false means the host does not wait on this page; the publish wait is handled
        /// by the overlay and button overrides.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the web service client and its completion handler
        /// </summary>
        public void Dispose()
        {
            // Clean up delegate memory
            if (soapClient != null)
            {
                // Detaching before Abort means the handler cannot run against this page after
                // disposal. Setting soapClient to null makes a second Dispose do nothing.
                if (_publishFormChangesCompletedEventArgs != null)
                {
                    soapClient.PublishFormChangesCompleted -= _publishFormChangesCompletedEventArgs;
                }
                soapClient.Abort();
                soapClient = null;
            }
        }

        #endregion

        #region IPluginHideOnFirstRun Members

        public bool HidePageOnFirstLoad
        {
            get { return false; }
        }

        #endregion
    }
}
