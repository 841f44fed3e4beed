/*
 * Implements a wizard page where the user picks a record hold for an activity's event. Initialize
 * reads the saved hold id from the activity's event XML, the site URL from the container's
 * required metadata and the web service URL, then starts an asynchronous holds request.
 * populateHolds fills the combo box from the reply, preselects the saved id, and cancels the
 * wizard on a repeated hold name or an empty list. TryFinish insists on a selection, and
 * ApplyToActivity writes the chosen id into the same parsed event document and stores it on the
 * activity. SetWizardContainer must run before Initialize, which reads the container's metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SourceCode.WebDesigner.Designer.Events.HoldRecord
{
    public partial class HoldRecord : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        #region Constructor
        public HoldRecord()
        {
            InitializeComponent();
        }
        #endregion

        #region Local Vars
        /// <summary>
        /// Set by SetWizardContainer. Initialize reads its RequiredEventMetaData, and populateHolds
        /// and the key handlers call InvokeCancel or InvokeNext on it, so it must be set before any
        /// of them run.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose. Once true, Initialize and populateHolds stop showing messages, including
        /// messages from a reply that arrives late, but populateHolds still calls InvokeCancel.
        /// </summary>
        private bool windowClosed;

        /// <summary>
        /// Parsed from the activity in Initialize and edited in place by ApplyToActivity, so
        /// Initialize must run before ApplyToActivity.
        /// </summary>
        private XDocument docWizardEventXML;

        /// <summary>
        /// Read from the application's input data only while it is empty, so later Initialize calls
        /// reuse the first value.
        /// </summary>
        private string smoConnectionString = string.Empty;

        /// <summary>
        /// Hold id saved with the activity. When it is non-empty, populateHolds preselects the item
        /// with this id.
        /// </summary>
        private string SPRecordHold = string.Empty;

        private string webSerUrl = string.Empty;
        private string recordCenter = string.Empty;

        /// <summary>
        /// True while the holds request is pending, so UserControl_Loaded leaves the loader
        /// animation running.
        /// </summary>
        private bool _isLoading = false;
        #endregion

        #region Interface Implementation
        /// <summary>
        /// This page has no asynchronous completion check: this returns false, and
        /// BeginAsynchronousIsComplete never calls its callback.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Always accepts the page. The requirement that a hold be chosen is enforced in TryFinish
        /// instead.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Writes the selected hold's id, which is the data given to AddItem, into the SPRecordHold
        /// value. Any exception, such as a missing node, is shown as a message and leaves the
        /// activity's XML unchanged.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XElement holdUrl = null;
            try
            {
                // This is the same path Initialize reads: the Property whose Name child is
                // SPRecordHold, three Property levels below EventItemProperties.
                holdUrl = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property/Property[Name='SPRecordHold']/Value");
                holdUrl.Value = cboHolds.SelectedItemData.ToString();
                // The whole document is reserialized, so the activity keeps all its other event
                // settings.
                activity.WizardEventXml = docWizardEventXML.ToString();
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (holdUrl != null)
                {
                    holdUrl = null;
                }
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return string.Empty; }
        }

        public double RequiredHeight
        {
            get { return 299; }
        }

        public double RequiredWidth
        {
            get { return 558; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            return true;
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

        /// <summary>
        /// Returns false with the localized prompt while no hold is selected. Any exception is also
        /// shown and returns false.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                if (cboHolds.SelectedItemData == null)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.HoldRecordSelectHoldMessage.ToString(), false);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                return false;
            }
        }

        public System.Windows.Point Location
        {
            get
            {
                return new System.Windows.Point();
            }
            set
            {
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Reports completion at once, even though the holds list is still loading asynchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Sets the buffer and received-message limits to Int32.MaxValue (2147483647 bytes), with
        /// timeouts of 59, 53, 30 and 21 minutes for close, open, receive and send. Initialize
        /// passes Transport for https URLs and None otherwise.
        /// </summary>
        static internal BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding httpBinding = null;
            try
            {
                httpBinding = new BasicHttpBinding(securityMode);
                httpBinding.MaxBufferSize = System.Int32.MaxValue;
                httpBinding.MaxReceivedMessageSize = 2147483647;
                httpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                httpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                httpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                httpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                httpBinding.Security.Mode = securityMode;
                return httpBinding;
            }
            finally
            {
                if (httpBinding != null)
                {
                    httpBinding = null;
                }
            }
        }

        /// <summary>
        /// Fills the labels and loads the saved settings and URLs. It starts the loader and sends
        /// the holds request, and populateHolds later completes the work. Any exception here is
        /// shown as a message unless the window was closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument xdoc = null;
            EndpointAddress endpoint = null;
            BasicHttpBinding binding = null;
            try
            {
                txtHold.Text = Events.Resources.HoldRecordFieldHolds;
                txtHoldHeader.Text = Events.Resources.HoldRecordHeader;
                txtName.Text = Events.Resources.HoldRecordFieldName;
                txtValue.Text = Events.Resources.HoldRecordFieldValue;

                //parse events
                docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
                // Saved hold id, which populateHolds uses to preselect an item.
                SPRecordHold =
                    MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property/Property[Name='SPRecordHold']/Value").Value.ToString();


                string holdsURL = string.Empty;
                xdoc = XDocument.Parse(_wizardContainer.RequiredEventMetaData);
                // Site URL that is passed to the service as the argument of the holds request.
                holdsURL = MainApplication.SelectSingleNode(xdoc.Root, "/Properties/Property[Name='SPSUrl']/Value").Value;

                string[] val = MainApplication.SelectSingleNode(xdoc.Root, "/Properties/Property[Name='SPSUrl']/Value").Value.Split('/');
                // GetUpperBound(0) is the last index, so this takes the text after the final '/'.
                // A URL ending in '/' yields an empty string.
                recordCenter = val[val.GetUpperBound(0)];

                string tmpUrl = string.Empty;
                tmpUrl = MainApplication.SelectSingleNode(docWizardEventXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // A URL that does not start with "http" (case-insensitive) is treated as relative
                // and prefixed with RootURL; for example, "/svc/x.asmx" becomes RootURL +
                // "/svc/x.asmx". An "https" URL also matches and is kept as is.
                if (!tmpUrl.ToLower().StartsWith("http"))
                {
                    this.webSerUrl = MainApplication.MainApplicationControl.RootURL + tmpUrl;
                }
                else
                {
                    this.webSerUrl = tmpUrl;
                }

                // Set before the animation starts, so a Loaded event raised during the request
                // does not stop it.
                _isLoading = true;
                Loader.StartAnimation();

                endpoint = new EndpointAddress(webSerUrl);
                // The security mode follows the endpoint scheme: Transport for https and None for
                // http.
                binding = GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                SilverlightServiceSoapClient client = new SilverlightServiceSoapClient(binding, endpoint);

                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    XDocument inputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    // Finds the input-data Property whose Name child is "SmartObjectServer" and
                    // takes its Value sibling. Single throws if there is no such Property or more
                    // than one, and the catch below shows that error.
                    smoConnectionString =
                        inputData.Root.Elements("Property").Elements()
                            .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")
                            //Get the parent element 
                            .Parent.Element("Value").Value;
                }
                // Attaches the connection string to the client's calls through
                // CustomHeaderBehavior.
                client.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                // The handler is attached before the call is started, so the completion result
                // reaches populateHolds.
                client.getSharePointRecordHoldsCompleted += new EventHandler<getSharePointRecordHoldsCompletedEventArgs>(populateHolds);
                client.getSharePointRecordHoldsAsync(holdsURL);
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (xdoc != null)
                {
                    xdoc = null;
                }
                if (endpoint != default(EndpointAddress))
                {
                    endpoint = null;
                }
                if (binding != null)
                {
                    binding = null;
                }
            }
        }
        #endregion

        #region Local Method
        /// <summary>
        /// Handles the holds reply. A call error, or a result that starts with "&lt;Error&gt;", is
        /// shown as a message. Otherwise the result is XML whose root children each carry a hold
        /// name as text and its id in an "id" attribute.
        /// </summary>
        private void populateHolds(object sender, getSharePointRecordHoldsCompletedEventArgs e)
        {
            XDocument xdoc = null;
            XElement errVal = null;
            Dictionary<string, string> idAndValue = null;
            try
            {
                // Because of short-circuiting, e.Result is read only when e.Error is null.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errMsg = string.Empty;

                    if (e.Error != null)
                    {
                        errMsg = e.Error.Message;
                    }
                    else
                    {
                        // The error text is the whole text content of the "<Error>" element.
                        errVal = XElement.Parse(e.Result);
                        errMsg = errVal.Value;
                    }
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errMsg, false);
                }
                else
                {
                    // Empties the list and resets any selection to the "please select" text before
                    // refilling.
                    cboHolds.ClearItems();
                    if (cboHolds.SelectedItemData != null)
                    {
                        if (cboHolds.SelectedItemData != null)
                        {
                            cboHolds.SelectedItemText = Events.Resources.PleaseSelect;
                            cboHolds.SelectedItemData = null;
                        }
                    }
                    _isLoading = false;
                    xdoc = XDocument.Parse(e.Result);
                    idAndValue = new Dictionary<string, string>();
                    bool dup = false;
                    // Duplicates are detected by display name. The first repeated name stops the
                    // loop, and items already added stay. For example, names A, B, A add A and B,
                    // then set dup and cancel the wizard.
                    foreach (XElement xel in xdoc.Root.Elements())
                    {
                        if (!idAndValue.ContainsValue(xel.Value))
                        {
                            cboHolds.AddItem(xel.Value, xel.Attribute("id").Value);
                            idAndValue.Add(xel.Attribute("id").Value, xel.Value);
                        }
                        else
                        {
                            dup = true;
                            break;
                        }

                        // Preselects the item whose id exactly matches the saved id
                        // (case-sensitive).
                        if (SPRecordHold != string.Empty && xel.Attribute("id").Value == SPRecordHold)
                        {
                            cboHolds.SelectedItemData = SPRecordHold;
                            cboHolds.SelectedItemText = xel.Value;
                        }
                    }

                    if (dup)
                    {
                        if (!windowClosed)
                        {
                            Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
                        }
                        // The wizard is cancelled even after the window has closed; only the
                        // message is skipped.
                        _wizardContainer.InvokeCancel();
                    }

                    // Also true when the reply's root has no child elements.
                    if (cboHolds.ItemCount == 0)
                    {
                        if (!windowClosed)
                        {
                            Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.HoldRecordNoHolds.Replace("{0}", recordCenter), false);
                        }
                        _wizardContainer.InvokeCancel();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Runs after every outcome, including errors, so the loader always stops.
                Loader.StopAnimation();
                if (xdoc != null)
                {
                    xdoc = null;
                }
                if (errVal != null)
                {
                    errVal = null;
                }
                if (idAndValue != null)
                {
                    idAndValue = null;
                }
            }
        }

        /// <summary>
        /// Stops the animation unless Initialize has a holds request pending.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_isLoading)
                Loader.StopAnimation();
        }
        #endregion

        #region Dispose Method
        /// <summary>
        /// Drops references and disposes the combo box. Setting cboHolds to null makes a later
        /// Dispose call skip it.
        /// </summary>
        public void Dispose()
        {
            if (_wizardContainer != null)
            {
                _wizardContainer = null;
            }

            if (docWizardEventXML != null)
            {
                docWizardEventXML = null;
            }
            if (cboHolds != null)
            {
                cboHolds.Dispose();
                cboHolds = null;
            }
        }
        #endregion

        #region Key Presses
        /// <summary>
        /// Pressing Enter here, or anywhere on the control through UserControl_KeyDown, advances
        /// the wizard.
        /// </summary>
        private void cboHolds_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        #endregion
    }
}
