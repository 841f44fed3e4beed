/*
 * Runs a wizard page where the user picks a process to call from an activity and sets its folio,
 * wait mode and identity options. Initialize reads the saved settings from the activity's wizard
 * event XML and the application's input data, then asks a SOAP service asynchronously for the
 * process list, and populateProcesses fills the combo box and selects an entry. BeforeNext holds
 * the wizard back until the field XML for the chosen process has been fetched: it starts
 * GetIPCProcessFieldsFromService, whose completion handler stores the XML or an error, marks the
 * fetch done and calls InvokeNext so that BeforeNext runs again. The flags _populatedProcessFields
 * and _processXmlFieldsSuccess carry state across these steps, and OnActivated and a new selection
 * reset them.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.EventsIcons;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.ServiceModel;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
#endregion

namespace SourceCode.WebDesigner.Designer.Events.IPC
{
    public partial class IPCPage1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region Private Fields

        /// <summary>
        /// Field XML of the selected process as returned by the on-demand service call, with the
        /// isWorkflowIntegrationProcess attribute removed from its root; it stays null until a
        /// fetch succeeds.
        /// </summary>
        private XDocument _xmlFields;
        /// <summary>
        /// Error text built by the completion handler when the field fetch fails; it is exposed
        /// through XmlFieldsCallbackError and not shown anywhere in this class.
        /// </summary>
        private string _xmlFieldsCallbackError;
        /// <summary>
        /// True once the field fetch for the current selection has completed, whether or not it
        /// succeeded; OnActivated, a new selection and BeforeNext (before it starts a fetch) set it
        /// back to false.
        /// </summary>
        private bool _populatedProcessFields;
        /// <summary>
        /// False only after a failed fetch, which makes BeforeNext fetch again; it starts true so
        /// that after OnActivated or a new selection only _populatedProcessFields decides whether
        /// to fetch.
        /// </summary>
        private bool _processXmlFieldsSuccess;
        /// <summary>
        /// Read from the root attribute of the returned field XML, and when true BeforeNext refuses
        /// to advance; a missing, empty or unparsable attribute leaves it false.
        /// </summary>
        private bool _isWorkflowIntegrated;
        
        /// <summary>
        /// Host wizard given through SetWizardContainer; it is used to override and reset button
        /// states and to re-run Next after the asynchronous fetch, so it must be set before
        /// BeforeNext runs.
        /// </summary>
        private WizardContainer _wizContainer;
        #endregion
        public bool contentTypeChanged;
        public bool IsBack;

        #region Properties

        public XDocument XmlFields
        {
            get { return _xmlFields; }
            private set { _xmlFields = value; }
        }

        public string XmlFieldsCallbackError
        {
            get { return _xmlFieldsCallbackError; }
            private set { _xmlFieldsCallbackError = value; }
        }

        #endregion

        #region Public Methods

        public IPCPage1()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        /// <summary>
        /// Display name of the activity, taken in Initialize and returned as PageHeading.
        /// </summary>
        private string activityName = string.Empty;
        /// <summary>
        /// savedChildProcess is the process name saved in the event XML and matched against list
        /// entries in populateProcesses; exportServer comes from the input data and is passed to
        /// both service calls; webSerUrl is the address both SOAP clients use.
        /// </summary>
        public string savedChildProcess = string.Empty, exportServer = string.Empty, webSerUrl = string.Empty;
        /// <summary>
        /// savedFolio may hold either an XML element or plain text, which Initialize tells apart by
        /// trying to parse it; addressURL is the WebServiceURL node of the event page details.
        /// </summary>
        private string savedFolio = string.Empty, addressURL = string.Empty;
        public bool _selectionChanged = true;

        /// <summary>
        /// Always true; the checks that block moving on are made in BeforeNext.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public void ApplyToActivity(Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        /// <summary>
        /// Each activation clears the fetched flag, so the next BeforeNext fetches the field XML
        /// again even if the selection has not changed.
        /// </summary>
        public void OnActivated()
        {
            _populatedProcessFields = false;
            _processXmlFieldsSuccess = true;
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return CallSubProcess.Resources.IPCPage1Heading; }
        }

        public string PageHeading
        {
            get
            {
                return this.activityName;
            }
        }

        public double RequiredHeight
        {
            get { return 239; }
        }

        public double RequiredWidth
        {
            get { return 558; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Example trace: on the first Next with a process selected, _populatedProcessFields is
        /// false, so the overlay is shown, the fetch starts and false is returned; the completion
        /// handler then sets the flag and calls InvokeNext, so this method runs again and, with a
        /// successful fetch and no workflow integration, returns true. If that fetch failed, the
        /// next call sees the success flag false and starts a new fetch.
        /// </summary>
        public bool BeforeNext()
        {
            if (cboProcess.SelectedItemData == null)
            {
                MainPage.ShowMessage(CallSubProcess.Resources.IPCPage1SelectSubProcess.ToString(), false);
                return false;
            }
            if (!_populatedProcessFields || !_processXmlFieldsSuccess)
            {
                // Reset before the fetch so that the flag reflects only the fetch being started
                // here.
                _populatedProcessFields = false;
                // The overlay blocks the page, and OnDragOver checks it, until the completion
                // handler collapses it.
                disableRectangle.Visibility = Visibility.Visible;
                GetIPCProcessFieldsFromService();
                return false;
            }
            // Reached only after a successful fetch, so the flag comes from the current field XML.
            if (_isWorkflowIntegrated)
            {
                MainPage.ShowMessage(CallSubProcess.Resources.IPCPage1InvalidWorkflow, false);
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new SOAP client for webSerUrl, choosing Transport security when the URI scheme
        /// is https in any case, subscribes populateProcessOnDemandFields and disables the wizard
        /// buttons while the call runs. The handler is kept in _eventHandler so the completion
        /// handler can unsubscribe it from this same client.
        /// </summary>
        private void GetIPCProcessFieldsFromService()
        {
            loader.StartAnimation();
            // Marks loading as begun so that UserControl_Loaded does not start the animation
            // again.
            loaded = true;
            EndpointAddress endPointAddress = null;
            BasicHttpBinding binding = null;
            try
            {
                endPointAddress = new EndpointAddress(webSerUrl);
                binding = GetWebServiceBinding(endPointAddress.Uri.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                _soapClient = new ServiceSoapClient(binding, endPointAddress);

                _eventHandler = populateProcessOnDemandFields;
                _soapClient.getIPCProcessFieldsOnDemandCompleted += _eventHandler; // setiing async call functionality
                _wizContainer.OverrideButtonStates(false, false, false, false);
                // The selected item data is the ProcSetId string stored by populateProcesses,
                // parsed to int here; int.Parse throws on non-numeric text, and the catch shows
                // that error.
                if (cboProcess != null && cboProcess.SelectedItemData != null)
                {
                    _soapClient.getIPCProcessFieldsOnDemandAsync(int.Parse(cboProcess.SelectedItemData.ToString()), exportServer, true);
                }
            }
            catch (Exception ex)
            {
                // Messages are suppressed once OnClose has set windowClosed.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (endPointAddress != null)
                    endPointAddress = null;
                if (binding != null)
                    binding = null;
            }
        }

        /// <summary>
        /// Runs when the asynchronous field call completes. A transport error or a result starting
        /// with "&lt;Error&gt;" becomes _xmlFieldsCallbackError with the success flag false; any
        /// other result is parsed into _xmlFields and checked for the workflow integration flag.
        /// </summary>
        private void populateProcessOnDemandFields(object sender, getIPCProcessFieldsOnDemandCompletedEventArgs e)
        {
            _processXmlFieldsSuccess = true;
            XElement errorResult = null;

            XElement xElement = null;
            try
            {
                // If e.Error is set, the || short-circuits and e.Result is not read; otherwise the
                // result is checked for the error prefix as text before any parsing.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string txtError = string.Empty;
                    if (e.Error != null)
                    {
                        txtError = CallSubProcess.Resources.UnableToGetDataFields + Environment.NewLine + Environment.NewLine + e.Error.Message;
                    }
                    else
                    {
                        // The text of the error element is placed after two line breaks under the
                        // resource message.
                        errorResult = XElement.Parse(e.Result);
                        txtError = CallSubProcess.Resources.UnableToGetDataFields + Environment.NewLine + Environment.NewLine + errorResult.Value;
                    }

                    _xmlFieldsCallbackError = txtError;
                    _processXmlFieldsSuccess = false;
                }
                else
                {
                    _xmlFields = XDocument.Parse(e.Result);
                    _isWorkflowIntegrated = false;
                    XAttribute attr = _xmlFields.Root.Attribute("isWorkflowIntegrationProcess");
                    if (null != attr && !string.IsNullOrEmpty(attr.Value))
                    {
                        // TryParse accepts "true" or "false" in any case; a value such as "yes"
                        // fails and leaves the flag false.
                        if (!bool.TryParse(attr.Value, out _isWorkflowIntegrated))
                            _isWorkflowIntegrated = false;

                        // Removed so that the stored document no longer carries the flag
                        // attribute.
                        _xmlFields.Root.Attribute("isWorkflowIntegrationProcess").Remove();
                    }
                }

                UpdateLayout();
                // Undoes the button override made before the call in
                // GetIPCProcessFieldsFromService.
                ResetButtonStates();
            }
            catch (Exception ex)
            {
                _processXmlFieldsSuccess = false;
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
                // When an exception is thrown here, the buttons are set explicitly rather than
                // reset.
                _wizContainer.OverrideButtonStates(true, false, false, true);
            }
            finally
            {
                if (xElement != null)
                    xElement = null;
                // The finally block always clears the overlay, stops the animation and detaches
                // the handler, so each fetch uses a fresh client and the handler is never attached
                // twice.
                disableRectangle.Visibility = Visibility.Collapsed;
                loader.StopAnimation();

                if (_soapClient != null)
                {
                    _soapClient.getIPCProcessFieldsOnDemandCompleted -= _eventHandler;
                    _soapClient = null;
                    _eventHandler = null;
                }
            }
            // Set after the finally block whatever the outcome; InvokeNext then re-enters
            // BeforeNext, which decides using the success and workflow flags.
            _populatedProcessFields = true;
            _wizContainer.InvokeNext();
        }

        private void ResetButtonStates()
        {
            // Null-checked because Dispose clears _wizContainer.
            if (_wizContainer != null)
            {
                _wizContainer.ResetButtonStates();
            }
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool TryFinish()
        {
            return true;
        }

        #endregion

        #region IWizardControl Members


        /// <summary>
        /// Ignores assignments and always returns the point (0,0).
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }
        /// <summary>
        /// Set by OnClose; the service callbacks and the field fetch check it to skip error
        /// messages after the wizard has closed.
        /// </summary>
        private bool windowClosed = false;
        public void OnClose()
        {
            windowClosed = true;
        }

        #endregion

        #region IContextBrowserImplementation Members

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get{ return false; }
            set { value = false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }


        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        #region IHelpIndex Members

        public int HelpId
        {
            get { return 10170; }
        }

        #endregion

        /// <summary>
        /// docWizardEventXML is the parsed WizardEventXml of the activity and supplies the saved
        /// IPC properties; docInputXML is the parsed application InputData and supplies
        /// ExportServer; Dispose clears both.
        /// </summary>
        public XDocument docWizardEventXML;
        public XDocument docInputXML;

        #region IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Sets labels from resources, loads the saved settings into the controls, then starts the
        /// process list request; the overlay stays visible until populateProcesses finishes. Any
        /// exception thrown while reading or parsing the settings is shown as a message, and the
        /// list request is then never made.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            EndpointAddress endPointAddress = null;
            BasicHttpBinding binding = null;
            try
            {
                this.activityName = activity.DisplayName;
                disableRectangle.Visibility = Visibility.Visible;
                txtFolio.EnableSimpleExpressions();
                this.lblFolio.Text = CallSubProcess.Resources.IPCPage1Folio;
                this.lblProcesses.Text = CallSubProcess.Resources.IPCPage1ProcessListHeader;
                lblProcessToCall.Text = CallSubProcess.Resources.IPCPage1ChooseSubProcess;
                lblHowToCallProcess.Text = CallSubProcess.Resources.IPCPage1HowProcessCalledHeader;
                rdbWaitForSubProcess.Content = CallSubProcess.Resources.IPCPage1WaitForSubProcessToComplete;
                rdbContinueParentProcess.Content = CallSubProcess.Resources.IPCPage1ContinueWithParentProcess;
                lblSpecifyAuthentication.Text = CallSubProcess.Resources.IPCPage2SpecifyIdentity;
                rdbImpersonateOriginator.Content = CallSubProcess.Resources.IPCPage2Originator;
                rdbIntegratedWindows.Content = CallSubProcess.Resources.IPCPage2UseIdentityOfK2;

                this.docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
                this.docInputXML = XDocument.Parse(MainApplicationControl.InputData);
                addressURL = MainApplication.SelectSingleNode(docWizardEventXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // Searches the children of all Property elements for a Name element with the value
                // ExportServer and takes its sibling Value; Single throws when there is no match
                // or more than one.
                exportServer = docInputXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ExportServer").Parent.Element("Value").Value;

                savedChildProcess = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/IPC/Property[Name='ProcessRunTime']/Value").Value.ToString();
                savedFolio = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/IPC/Property[Name='Folio']/Value").Value.ToString();

                // bool.Parse accepts only "True" or "False" in any case, with surrounding
                // whitespace allowed, and throws on anything else.
                rdbIntegratedWindows.IsChecked = bool.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/IPC/Property[Name='UseIntegrated']/Value").Value.ToString());
                rdbWaitForSubProcess.IsChecked = bool.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/IPC/Property[Name='Synchronous']/Value").Value.ToString());

                // Keeps the two wait-mode radio buttons opposite; IsChecked is a nullable bool,
                // and negating null gives null.
                rdbContinueParentProcess.IsChecked = !rdbWaitForSubProcess.IsChecked;

                if (!string.IsNullOrEmpty(savedFolio))
                {
                    try
                    {
                        // A folio saved as an XML expression is loaded as an element; if parsing
                        // fails, the text is set as a literal value.
                        txtFolio.SetValue(XElement.Parse(this.savedFolio));
                    }
                    catch
                    {
                        txtFolio.SetValue(this.savedFolio);
                    }
                }

                // An address not starting with http is treated as relative and prefixed with the
                // application root URL.
                if (!addressURL.ToLower().StartsWith("http", StringComparison.CurrentCulture))
                {
                    webSerUrl = MainApplicationControl.RootURL + addressURL;
                }

                endPointAddress = new EndpointAddress(webSerUrl);
                // Here https is detected by a lowercased prefix on the absolute URI, whereas
                // GetIPCProcessFieldsFromService compares the scheme; both pick Transport for
                // https.
                binding = GetWebServiceBinding(endPointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                rdbImpersonateOriginator.IsChecked = bool.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/IPC/Property[Name='Originator']/Value").Value.ToString());

                // A local client separate from _soapClient; its completion runs populateProcesses.
                ServiceSoapClient client = new ServiceSoapClient(binding, endPointAddress);
                client.getIPCProcessesCompleted += new EventHandler<getIPCProcessesCompletedEventArgs>(populateProcesses);
                client.getIPCProcessesAsync(exportServer);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (endPointAddress != null)
                    endPointAddress = null;
                if (binding != null)
                    binding = null;
            }
        }

        /// <summary>
        /// Each child of the result root becomes a combo item, with its text as the label and its
        /// ProcSetId attribute as the data. The entry whose name equals the saved process is
        /// selected; if none matches, the first item is selected when the list is not empty.
        /// </summary>
        private void populateProcesses(object sender, getIPCProcessesCompletedEventArgs e)
        {
            XElement xElement = null;
            XDocument doc = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string txtError = string.Empty;
                    if (e.Error != null)
                    {
                        txtError = CallSubProcess.Resources.UnableToGetProcesses + Environment.NewLine + Environment.NewLine + e.Error.Message;
                    }
                    else
                    {
                        xElement = XElement.Parse(e.Result);
                        txtError = CallSubProcess.Resources.UnableToGetProcesses + Environment.NewLine + Environment.NewLine + xElement.Value;
                    }

                    MainPage.ShowMessage(txtError, false);
                }
                else
                {
                    doc = XDocument.Parse(e.Result);
                    string enSavedProcessId = string.Empty;
                    foreach (XElement elementNode in doc.Root.Elements())
                    {
                        if (elementNode.Value == this.savedChildProcess)
                        {
                            // When several entries share the saved name, the last one seen wins.
                            enSavedProcessId = elementNode.Attribute("ProcSetId").Value;
                        }
                        this.cboProcess.AddItem(elementNode.Value, elementNode.Attribute("ProcSetId").Value);
                    }

                    if (!string.IsNullOrEmpty(enSavedProcessId))
                    {
                        this.cboProcess.SelectedItemData = enSavedProcessId;
                        this.cboProcess.Select();
                    }
                    else
                    {
                        if (this.cboProcess.ItemCount > 0)
                            this.cboProcess.SelectFirst();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Runs even after an error, so the page always becomes usable once the list call
                // ends.
                disableRectangle.Visibility = Visibility.Collapsed;
                loader.StopAnimation();
                loaded = true;
                if (xElement != null)
                    xElement = null;
                if (doc != null)
                    doc = null;
            }
        }


        /// <summary>
        /// Shared by both SOAP clients. Both size limits are int.MaxValue (2147483647), and each
        /// TimeSpan is given as hours, minutes and seconds, so the close, open, receive and send
        /// timeouts are 59, 53, 30 and 21 minutes.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding webServiceBinding = null;
            try
            {
                webServiceBinding = new BasicHttpBinding(securityMode);
                webServiceBinding.MaxBufferSize = int.MaxValue;
                webServiceBinding.MaxReceivedMessageSize = 2147483647;
                webServiceBinding.CloseTimeout = new TimeSpan(0, 59, 00);
                webServiceBinding.OpenTimeout = new TimeSpan(0, 53, 00);
                webServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 00);
                webServiceBinding.SendTimeout = new TimeSpan(0, 21, 00);
                // Sets again the same mode that was passed to the constructor.
                webServiceBinding.Security.Mode = securityMode;
                return webServiceBinding;
            }
            finally
            {
                if (webServiceBinding != null)
                    webServiceBinding = null;
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Reports the page as initialized at once, while the process list may still be loading in
        /// the background.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Implementation

        private bool _isDisposed;
        /// <summary>
        /// _soapClient and _eventHandler exist only during one field fetch:
        /// GetIPCProcessFieldsFromService sets them and the completion handler clears them.
        /// </summary>
        private ServiceSoapClient _soapClient;
        private EventHandler<getIPCProcessFieldsOnDemandCompletedEventArgs> _eventHandler;

        /// <summary>
        /// Gets whether this instance has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Dispose of this instance, using what you know about this instance and its components
        /// </summary>
        public void Dispose()
        {
            // Only drops references to the parsed documents, the host wizard and some controls.
            if (docWizardEventXML != null)
                docWizardEventXML = null;
            if (docInputXML != null)
                docInputXML = null;
            if (_wizContainer != null)
                _wizContainer = null;
            if (cboProcess != null)
                cboProcess = null;
            if (rdbImpersonateOriginator != null)
                rdbImpersonateOriginator = null;
            if (rdbIntegratedWindows != null)
                rdbIntegratedWindows = null;
        }

        #endregion

        /// <summary>
        /// A new selection invalidates any fetched field XML, so the next BeforeNext fetches fields
        /// for the newly chosen process.
        /// </summary>
        private void cboProcesses_Selected(object sender, EventArgs e)
        {
            _selectionChanged = true;
            _populatedProcessFields = false;
            _processXmlFieldsSuccess = true;
        }
        private bool loaded = false;
        /// <summary>
        /// Shows the loading animation on load unless a service call has already started or
        /// finished.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loaded)
                loader.StartAnimation();
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Passes the drag to the folio box only when the pointer, measured relative to txtFolio
        /// but bounded by this control's size, lies inside and the overlay is collapsed; otherwise
        /// null is returned.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dragdrop = null;
            Point point = e.GetPosition(txtFolio); ;
            if (point.X > 0 && point.X < this.ActualWidth && point.Y > 0 && point.Y <= this.ActualHeight && disableRectangle.Visibility == Visibility.Collapsed)
            {
                dragdrop = txtFolio.OnDragOver(dragData, e);
            }
            return dragdrop;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            return;
        }
    }
}
