/*
 * Hosts one page of an event wizard that edits the mailbox-creation settings (user, server,
 * storage group and mailbox database) stored as XML on an activity. Initialize reads the saved
 * values from the activity's wizard XML, builds a SOAP client for the web service named in that
 * XML, and asks it for environment defaults. Expanding the twisty for the first time starts a
 * cascade of asynchronous calls, each launched from the previous one's completion handler:
 * servers, then storage groups (Exchange 2007 layout only), then mailbox databases. The _ex*
 * fields keep the saved or default values so each combo box can fall back to plain text when a
 * lookup fails. TryFinish checks the required fields, and ApplyToActivity writes the edited values
 * back into the same XML document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer;

using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.CreateMailbox
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Saved server, storage group and mailbox database values. Initialize reads them from the
        /// activity, the environment defaults fill only the blank ones, and the completion handlers
        /// reapply them whenever a lookup fails or a list is reloaded.
        /// </summary>
        private string _exServer = string.Empty;
        private string _exStorageGroup = string.Empty;
        private string _exMailboxDatabase = string.Empty;

        /// <summary>
        /// Display name of the activity, captured in Initialize and returned as the page heading.
        /// </summary>
        string activityName = string.Empty;
        /// <summary>
        /// SOAP client created in Initialize. Each lookup uses an Async method whose matching
        /// Completed handler below continues the cascade, so the client must exist before any
        /// value-changed handler fires.
        /// </summary>
        ExchangeSoapClient _exchangeService;
        /// <summary>
        /// Value of the SmartObjectServer property taken from the application's input data. It is
        /// sent to GetEnvironmentDefaultsAsync and handed to the endpoint's header behavior.
        /// </summary>
        string smoConnectionString = string.Empty;

        /// <summary>
        /// Starts true and is cleared only by SetupForExchange2010. That happens when the defaults
        /// report a version other than the two Exchange 2007 values, or when a storage-group reply
        /// has Support set to false.
        /// </summary>
        private bool _isExchange2007 = true;

        /// <summary>
        /// Record which loader animations should be running, so OnActivated can stop any animation
        /// whose request has already finished.
        /// </summary>
        bool _serverLoaderShouldBeAnimating, _storageLoaderShouldBeAnimating, _mailboxDatabaseLoaderShouldBeAnimating;
        /// <summary>
        /// Set on the first expansion of the twisty, so the server list is requested only once per
        /// page.
        /// </summary>
        bool _haveLoadedDropdownValues;

        public bool contentTypeChanged;
        public bool IsBack;

        public Page1()
        {
            InitializeComponent();
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Writes each control's current value into the matching Value element and serializes the
        /// whole document back onto the activity. _propertyList is a deferred query over
        /// _xDocEventData, so these edits land inside the document that is serialized at the end.
        /// Each Single throws if its property is missing or appears more than once.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            _propertyList
                .Single(tmp => tmp.Element("Name").Value == "UserName")
                .Element("Value").Value = txtUser.GetXml();

            // The mailbox database is read with GetValue, while the storage group and server below
            // use GetTextValue.
            _propertyList
                .Single(tmp => tmp.Element("Name").Value == "MailboxDatabaseName")
                .Element("Value").Value = MailboxDatabaseExpressionComboBox.GetValue();

            _propertyList
                .Single(tmp => tmp.Element("Name").Value == "StorageGroupName")
                .Element("Value").Value = StorageExpressionComboBox.GetTextValue();

            _propertyList
                .Single(tmp => tmp.Element("Name").Value == "ServerName")
                .Element("Value").Value = ServerExpressionComboBox.GetTextValue();

            // Requires Initialize to have parsed _xDocEventData; otherwise this dereferences null.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        /// <summary>
        /// Focus goes to the user field. The animation flags are then reconciled, so a loader whose
        /// request finished while the page was inactive does not keep spinning.
        /// </summary>
        public void OnActivated()
        {
            txtUser.SetFocus();

            if (!_serverLoaderShouldBeAnimating)
                loaderServer.StopAnimation();

            if (!_storageLoaderShouldBeAnimating)
                loaderStorageGroup.StopAnimation();

            if (!_mailboxDatabaseLoaderShouldBeAnimating)
                loaderMailboxDatabase.StopAnimation();
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Resource.CreateMailboxHeader; }
        }

        public string PageHeading
        {
            get { return activityName; }
        }

        public double RequiredHeight
        {
            get { return 165d; }
        }

        public double RequiredWidth
        {
            get { return 566d; }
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
        /// Builds one message listing every missing required field and refuses to finish if any are
        /// missing. The server, storage group and database are required only in the Exchange 2007
        /// layout; the user is always required.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder requiredFields = new StringBuilder();

            if (_isExchange2007)
            {                
                if (StorageExpressionComboBox.IsEmpty)
                {
                    // The field label loses its colon and is put in place of {0} in the template.
                    // For example, a label "Server:" becomes "Server" inside the message.
                    requiredFields.Append(Resource.RequiredField.Replace("{0}", Resource.CreateMailboxStorageGroup.Replace(":", "")) + Environment.NewLine);
                }

                if (MailboxDatabaseExpressionComboBox.IsEmpty)
                {
                    requiredFields.Append(Resource.RequiredField.Replace("{0}", Resource.CreateMailboxDatabase.Replace(":", "")) + Environment.NewLine);
                }

                if (ServerExpressionComboBox.IsEmpty)
                {
                    requiredFields.Append(Resource.RequiredField.Replace("{0}", Resource.CreateMailboxServer.Replace(":", "")) + Environment.NewLine);
                }
            }

            if (txtUser.IsEmpty())
            {
                requiredFields.Append(Resource.RequiredField.Replace("{0}", Resource.CreateMailboxUser.Replace(":", "")) + Environment.NewLine);
            }

            if (requiredFields.Length > 0)
            {
                // After OnClose, the check still fails but no message is shown.
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(requiredFields.ToString(), false);

                return false;
            }

            return true;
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

        /// <summary>
        /// Set by OnClose. Every message box in this page except the environment-defaults error
        /// checks it, so replies that arrive after the window closed fail silently.
        /// </summary>
        bool windowClosed = false;
        public void OnClose()
        {
            windowClosed = true;
        }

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

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public int HelpId
        {
            get { return -1; }
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Deferred sequence of the property elements under EventItemProperties. It is enumerated
        /// again on each Single call, so it always reflects the live document.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;

        /// <summary>
        /// Sets up the controls, loads the saved values and starts the first asynchronous call. The
        /// storage group and mailbox database controls are tied to the twisty and start collapsed.
        /// If the wizard XML cannot be parsed at all, the method returns after showing the error.
        /// Otherwise it continues even if reading a single property failed.
        /// </summary>
        public void Initialize(Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            string helpers = string.Empty;
            // These handlers continue the lookup cascade when the user picks a server or storage
            // group. The completion handlers detach and reattach them while they refill a list.
            ServerExpressionComboBox.ValueChangedHandler    = ServerValueChanged;
            StorageExpressionComboBox.ValueChangedHandler   = StorageGroupValueChanged;

            CreateMailTwisty.AssociatedControls.Add(StorageExpressionComboBox);
            CreateMailTwisty.AssociatedControls.Add(MailboxDatabaseExpressionComboBox);
            CreateMailTwisty.AssociatedControls.Add(reqStorageGroup);
            CreateMailTwisty.AssociatedControls.Add(lblStorageGroup);
            CreateMailTwisty.AssociatedControls.Add(reqMailBoxDatabase);
            CreateMailTwisty.AssociatedControls.Add(lblMailboxDatabase);

            // The handler is attached after Collapse, so this initial collapse does not start the
            // server lookup.
            CreateMailTwisty.Collapse();
            CreateMailTwisty.OnTwistyStateChanged += OnTwistyStateChanged;

            lblHeader.Text          = Resource.CreateMaiboxHelperText;
            lblMailboxDatabase.Text = Resource.CreateMailboxDatabase;
            lblUser.Text            = Resource.CreateMailboxUser;
            lblStorageGroup.Text    = Resource.CreateMailboxStorageGroup;
            lblServer.Text          = Resource.CreateMailboxServer;
            
            txtUser.ExpressionType = "System.String";

            txtUser.EnableExtendedStringDragDrop();

            XDocument xmlDoc;

            try
            {
                // The heading is taken before parsing, so it is set even when the XML turns out to
                // be invalid.
                activityName = activity.DisplayName;
                // Any missing or duplicate property in this block is only reported, and the method
                // carries on with the fields read so far; an unparsable document stops it.
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);

                _propertyList = _xDocEventData.Root.Element("EventItemProperties")
                    .Elements().Select(_prop => _prop);

                string UserName = _propertyList
                    .Single(tmp => tmp.Element("Name").Value == "UserName")
                    .Element("Value").Value;
                    
                _exMailboxDatabase = _propertyList
                    .Single(tmp => tmp.Element("Name").Value == "MailboxDatabaseName")
                    .Element("Value").Value;

                _exStorageGroup = _propertyList
                    .Single(tmp => tmp.Element("Name").Value == "StorageGroupName")
                    .Element("Value").Value;

                _exServer = _propertyList
                    .Single(tmp => tmp.Element("Name").Value == "ServerName")
                    .Element("Value").Value;

                // The stored user value is itself an XML fragment, which is parsed before it is
                // given to the field.
                if (!string.IsNullOrEmpty(UserName))
                    txtUser.SetValue(XElement.Parse(UserName));
            }
            catch (Exception exe)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exe.Message, false);
                // A failure after parsing leaves _xDocEventData set, so setup continues with
                // whichever fields were read before the exception.
                if (_xDocEventData == null)
                    return;
            }

            xmlDoc = null;
            // This lookup runs outside the try block, so a missing WebServiceURL node throws out
            // of Initialize.
            helpers = MainApplication.SelectSingleNode(_xDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
            var address = helpers;

            if (!helpers.ToLower().StartsWith("http"))
            {
                address = MainApplication.MainApplicationControl.RootURL + helpers;
            }

            var endpointAddress         = new EndpointAddress(address);
            // Transport security is used only when the resolved address uses https; plain http
            // gets no security.
            var httpSecurityMode        = endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
            var exchangeServiceBinding  = GetWebServiceBinding(httpSecurityMode);

            // Every completion handler is subscribed before the first call is made, so no reply
            // can arrive without a handler.
            _exchangeService = new ExchangeSoapClient(exchangeServiceBinding, endpointAddress);
            _exchangeService.GetExchangeServersCompleted        += GetExchangeServersCompleted;
            _exchangeService.GetMailboxDatabasesCompleted       += GetMailboxDatabasesCompleted;
            _exchangeService.GetStorageGroupsCompleted          += GetStorageGroupsCompleted;
            _exchangeService.GetEnvironmentDefaultsCompleted    += GetEnvironmentDefaultsCompleted;

            // The overlay blocks input until GetEnvironmentDefaultsCompleted hides it.
            disableRectangle.Visibility = Visibility.Visible;

            //Get the SmartObjectServer Credentails
            xmlDoc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
            // Finds the Name element whose value is "SmartObjectServer" and reads its sibling
            // Value. Single throws here if there is no such entry or more than one.
            smoConnectionString = xmlDoc.Root.Elements("Property").Elements().Single(
                tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

            // Saved values are shown as text first. The combo lists replace them only after the
            // matching lookup succeeds.
            if (!string.IsNullOrEmpty(_exMailboxDatabase))
                MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
            if (!string.IsNullOrEmpty(_exStorageGroup))
                StorageExpressionComboBox.SetValue(_exStorageGroup);
            if (!string.IsNullOrEmpty(_exServer))
                ServerExpressionComboBox.SetValue(_exServer);

            // The header behavior is added to the endpoint before the first call below is made.
            _exchangeService.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

            // The server loader is used as the busy indicator for the defaults request as well.
            loaderServer.StartAnimation();
            _serverLoaderShouldBeAnimating = true;
            _exchangeService.GetEnvironmentDefaultsAsync(smoConnectionString);
        }

        /// <summary>
        /// Switches the page to the layout without storage groups. The TryFinish checks and the
        /// cascade now skip storage groups. The mailbox database's required marker is removed from
        /// the twisty's control list, and the server's required marker is hidden. The storage group
        /// row is collapsed to zero height.
        /// </summary>
        private void SetupForExchange2010()
        {
            _isExchange2007 = false;
            CreateMailTwisty.AssociatedControls.Remove(reqMailBoxDatabase);
            reqServer.Visibility = System.Windows.Visibility.Collapsed;

            lblStorageGroup.Visibility = System.Windows.Visibility.Collapsed;
            reqStorageGroup.Visibility = System.Windows.Visibility.Collapsed;
            StorageExpressionComboBox.Visibility = System.Windows.Visibility.Collapsed;

            StorageGroupRow.Height = new GridLength(0);
            StorageGroupRowSpacing.Height = new GridLength(0);
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// The page has nothing left to load at this point, so it reports itself initialized to the
        /// host straight away.
        /// </summary>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #region Functionality

        #region IDisposable Members

        bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Runs only once, guarded by _isDisposed. It releases the combo boxes and closes the
        /// client unless it is already closing or closed. It then unsubscribes every completion
        /// handler, so no reply that arrives after disposal reaches this page.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                if (_wizContainer != null)
                    _wizContainer = null;

                if (_xDocEventData != null)
                    _xDocEventData = null;

                if (MailboxDatabaseExpressionComboBox != null)
                {
                    MailboxDatabaseExpressionComboBox.Dispose();
                    MailboxDatabaseExpressionComboBox = null;
                }

                if (ServerExpressionComboBox != null)
                {
                    ServerExpressionComboBox.Dispose();
                    ServerExpressionComboBox = null;
                }

                if (StorageExpressionComboBox != null)
                {
                    StorageExpressionComboBox.Dispose();
                    StorageExpressionComboBox = null;
                }

                if (_exchangeService != null)
                {
                    if (_exchangeService.State != CommunicationState.Closed && _exchangeService.State != CommunicationState.Closing)
                        _exchangeService.CloseAsync();

                    _exchangeService.GetExchangeServersCompleted -= GetExchangeServersCompleted;
                    _exchangeService.GetMailboxDatabasesCompleted -= GetMailboxDatabasesCompleted;
                    _exchangeService.GetStorageGroupsCompleted -= GetStorageGroupsCompleted;
                    _exchangeService.GetEnvironmentDefaultsCompleted -= GetEnvironmentDefaultsCompleted;
                }

                _isDisposed = true;
            }
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Offers the drag to each target in turn: user, mailbox database, storage group, then
        /// server. The first control that returns a target handles it, so this order decides the
        /// winner if targets overlap.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop page = null;
            page = ControlDragOverHelper.ControlDragOver(txtUser, dragData, e);
            if (page != null)
                return page;

            page = MailboxDatabaseExpressionComboBox.ControlDragOver(dragData, e);
            if (page != null)
                return page;

            page = StorageExpressionComboBox.ControlDragOver(dragData, e);
            if (page != null)
                return page;

            page = ServerExpressionComboBox.ControlDragOver(dragData, e);
            return page;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Enter moves the wizard forward. This relies on SetWizardContainer having been called
        /// first.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                _wizContainer.InvokeNext();
        }

        #region ExchangeSDK Dependent

        /// <summary>
        /// When the server combo holds a loaded, visible list, this requests the next level. In the
        /// 2007 layout that is the storage groups; otherwise it is the mailbox databases for the
        /// chosen server. If not, the lower combos drop back to text mode and any blank one gets
        /// its saved value again.
        /// </summary>
        private void ServerValueChanged()
        {
            if (ServerExpressionComboBox.ItemCount > 0 && ServerExpressionComboBox.ComboVisible)
            {
                if (_isExchange2007)
                {
                    _storageLoaderShouldBeAnimating = true;
                    loaderStorageGroup.StartAnimation();
                    _exchangeService.GetStorageGroupsAsync(ServerExpressionComboBox.GetTextValue());
                }
                else
                {
                    _mailboxDatabaseLoaderShouldBeAnimating = true;
                    loaderMailboxDatabase.StartAnimation();
                    _exchangeService.GetMailboxDatabasesAsync(ServerExpressionComboBox.GetTextValue(), StorageExpressionComboBox.GetTextValue());
                }
            }
            else
            {
                StorageExpressionComboBox.ComboVisible = false;
                MailboxDatabaseExpressionComboBox.ComboVisible = false;

                if(StorageExpressionComboBox.IsEmpty)
                    StorageExpressionComboBox.SetValue(_exStorageGroup);
                if(MailboxDatabaseExpressionComboBox.IsEmpty)
                    MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
            }
        }

        /// <summary>
        /// In the layout without storage groups, the first test is already true, so every change
        /// leads to a database lookup. In the 2007 layout, a loaded and visible storage group list
        /// is needed. The request is sent only when a server is named.
        /// </summary>
        private void StorageGroupValueChanged()
        {
            if (!_isExchange2007 || (StorageExpressionComboBox.ItemCount > 0 && StorageExpressionComboBox.ComboVisible))
            {
                if (CreateMailTwisty.Expanded)
                {
                    _mailboxDatabaseLoaderShouldBeAnimating = true;
                    loaderMailboxDatabase.StartAnimation();
                }
                if (!string.IsNullOrEmpty(ServerExpressionComboBox.GetTextValue()))
                    _exchangeService.GetMailboxDatabasesAsync(ServerExpressionComboBox.GetTextValue(), StorageExpressionComboBox.GetTextValue());
            }
            else
            {
                MailboxDatabaseExpressionComboBox.ComboVisible = false;

                if (MailboxDatabaseExpressionComboBox.IsEmpty)
                    MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
            }
        }

        /// <summary>
        /// Only the first expansion triggers a fetch. Later collapses and expansions reuse the
        /// lists already loaded.
        /// </summary>
        void OnTwistyStateChanged(bool isExpanded)
        {
            if (isExpanded && !_haveLoadedDropdownValues)
            {
                _haveLoadedDropdownValues = true;
                GetExchangeServers();
            }
        }

        /// <summary>
        /// Shows the overlay and starts the server loader before the request.
        /// GetExchangeServersCompleted, or the last lookup it chains to, hides them again.
        /// </summary>
        private void GetExchangeServers()
        {
            disableRectangle.Visibility = Visibility.Visible;
            this.loaderServer.StartAnimation();
            _serverLoaderShouldBeAnimating = true;
            _exchangeService.GetExchangeServersAsync();
        }

        /// <summary>
        /// Fills blank saved values with the server's defaults and chooses the page layout from the
        /// reported version. The combos are then cleared and shown as text, and stay that way until
        /// the twisty is first expanded and real lists are loaded.
        /// </summary>
        private void GetEnvironmentDefaultsCompleted(object sender, GetEnvironmentDefaultsCompletedEventArgs args)
        {
            // On a transport error, the full message and stack trace are shown. The text-mode
            // reset further down is skipped.
            if (args.Error != null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(args.Error.Message + "\r\n" + args.Error.StackTrace, false);
                disableRectangle.Visibility = Visibility.Collapsed;
                loaderServer.StopAnimation();
                _serverLoaderShouldBeAnimating = false;
                return;
            }

            XElement xDoc = XElement.Parse(args.Result);

            if (!CheckForAndHandleException(xDoc))
            {
                foreach (var element in xDoc.Elements())
                {
                    switch(element.Name.LocalName)
                    {
                        case "Server":
                            // A saved value always takes precedence; a default only fills a blank.
                            // For example, if the server was saved as "EX01" and the storage group
                            // is empty, only the storage group takes its default.
                            if (!string.IsNullOrEmpty(_exServer))
                                break;

                            _exServer = element.Value;
                            break;

                        case "StorageGroup":
                            if (!string.IsNullOrEmpty(_exStorageGroup))
                                break;

                            _exStorageGroup = element.Value;
                            break;

                        case "MailboxDatabase":
                            if (!string.IsNullOrEmpty(_exMailboxDatabase))
                                break;

                            _exMailboxDatabase = element.Value;
                            break;

                        case "Version":
                            // Any version other than these two exact strings, including an
                            // unrecognized one, switches to the layout without storage groups.
                            if (element.Value != "Exchange2007" && element.Value != "Exchange2007_SP1")
                                SetupForExchange2010();
                            break;
                    }
                }
            }

            // Reached whether or not the reply held an exception, so the overlay and loader are
            // always released here.
            disableRectangle.Visibility = Visibility.Collapsed;

            loaderServer.StopAnimation();
            _serverLoaderShouldBeAnimating = false;

            //ClearCombos
            ServerExpressionComboBox.ComboVisible   = false;
            // The lists are hidden and emptied before the values are set, so SetValue shows each
            // value as text rather than matching it against a stale list.
            StorageExpressionComboBox.ComboVisible  = false;
            MailboxDatabaseExpressionComboBox.ComboVisible = false;

            StorageExpressionComboBox.ClearItems();
            MailboxDatabaseExpressionComboBox.ClearItems();
            ServerExpressionComboBox.ClearItems();

            ServerExpressionComboBox.SetValue(_exServer);
            StorageExpressionComboBox.SetValue(_exStorageGroup);
            MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
        }

        /// <summary>
        /// Returns true when a reply holds nothing usable. That covers an Exception element (its
        /// Message is shown unless the window is closed) and an element with no text and no
        /// children, such as "&lt;Result/&gt;". Each caller answers true by resetting its combos to
        /// the saved text values.
        /// </summary>
        private bool CheckForAndHandleException(XElement doc)
        {
            XElement eEx = doc.Element("Exception");
            if (eEx != null)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(eEx.Element("Message").Value, false);
                return true;
            }

            if (doc.Value == "" && !doc.HasElements)
                return true;

            return false;
        }

        /// <summary>
        /// Fills the server list and continues the cascade with the selected server. The
        /// value-changed handler is detached while the list is rebuilt, so the rebuild does not
        /// start a second lookup. It is restored on every path out of this method.
        /// </summary>
        private void GetExchangeServersCompleted(object sender, GetExchangeServersCompletedEventArgs args)
        {
            ServerExpressionComboBox.ValueChangedHandler = null;
            ServerExpressionComboBox.ClearItems();

            // On a transport error, the server combo returns to text mode showing the saved value,
            // and the overlay is released.
            if (args.Error != null)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(args.Error.Message, false);
                ServerExpressionComboBox.ComboVisible = false;
                ServerExpressionComboBox.SetValue(_exServer);
                ServerExpressionComboBox.ValueChangedHandler = ServerValueChanged;
                loaderServer.StopAnimation();
                _serverLoaderShouldBeAnimating = false;
                disableRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            XElement doc = XElement.Parse(args.Result);
            // A reply with nothing usable resets all three levels to their saved text and stops
            // every loader. Otherwise, lower lists could stay tied to an earlier server.
            if (CheckForAndHandleException(doc))
            {
                ServerExpressionComboBox.ComboVisible = false;
                StorageExpressionComboBox.ComboVisible = false;
                MailboxDatabaseExpressionComboBox.ComboVisible = false;

                StorageExpressionComboBox.ClearItems();
                MailboxDatabaseExpressionComboBox.ClearItems();
                ServerExpressionComboBox.ClearItems();

                ServerExpressionComboBox.SetValue(_exServer);
                StorageExpressionComboBox.SetValue(_exStorageGroup);
                MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);

                loaderServer.StopAnimation();
                loaderStorageGroup.StopAnimation();
                loaderMailboxDatabase.StopAnimation();

                _serverLoaderShouldBeAnimating = false;
                _storageLoaderShouldBeAnimating = false;
                _mailboxDatabaseLoaderShouldBeAnimating = false;

                disableRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            ServerExpressionComboBox.ComboVisible = true;

            // Each child element's Name attribute is used as both the display text and the value.
            foreach (var el in doc.Elements().Select(el => el.Attribute("Name").Value))
            {
                ServerExpressionComboBox.AddItem(el, el);
            }

            // The saved server is selected if there is one; otherwise the first item in the list
            // is selected.
            if (!ExpressionComboBox.IsEmptyValue(_exServer))
            {
                ServerExpressionComboBox.SetValue(_exServer);
            }
            else
                ServerExpressionComboBox.SelectFirst();

            // Only the next request for the cascade is sent here. Its loader animates only while
            // the twisty is open. The overlay stays visible, because the next completion handler
            // is the one that hides it.
            if (ServerExpressionComboBox.ItemCount >= 1 && ServerExpressionComboBox.ComboVisible)
            {
                if (_isExchange2007)
                {
                    if (CreateMailTwisty.Expanded)
                    {
                        loaderStorageGroup.StartAnimation();
                        _storageLoaderShouldBeAnimating = true;
                    }
                    _exchangeService.GetStorageGroupsAsync(ServerExpressionComboBox.GetTextValue());
                }
                else
                {
                    if (CreateMailTwisty.Expanded)
                    {
                        _mailboxDatabaseLoaderShouldBeAnimating = true;
                        loaderMailboxDatabase.StartAnimation();
                    }
                    _exchangeService.GetMailboxDatabasesAsync(ServerExpressionComboBox.GetTextValue(), StorageExpressionComboBox.GetTextValue());
                }
            }
            else
            {
                // An empty server field opens the twisty so the user can enter a value. Because
                // _haveLoadedDropdownValues is already set, this expansion does not request the
                // server list again.
                if (ServerExpressionComboBox.IsEmpty)
                    CreateMailTwisty.Expand();

                disableRectangle.Visibility = Visibility.Collapsed;
            }

            ServerExpressionComboBox.ValueChangedHandler = ServerValueChanged;
            loaderServer.StopAnimation();
            _serverLoaderShouldBeAnimating = false;
        }

        private void GetStorageGroupsCompleted(object sender, GetStorageGroupsCompletedEventArgs args)
        {
            // Detached while the list is rebuilt. On the Support path it is reattached below; the
            // other path leaves it detached.
            StorageExpressionComboBox.ValueChangedHandler = null;
            StorageExpressionComboBox.ClearItems();
            StorageExpressionComboBox.ComboVisible = true;

            // This handler reads args.Result directly, without checking args.Error first as the
            // server handler does.
            XElement doc = XElement.Parse(args.Result);
            if (CheckForAndHandleException(doc))
            {
                StorageExpressionComboBox.ComboVisible = false;
                MailboxDatabaseExpressionComboBox.ComboVisible = false;
                StorageExpressionComboBox.ClearItems();
                MailboxDatabaseExpressionComboBox.ClearItems();
                StorageExpressionComboBox.SetValue(_exStorageGroup);
                MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
                loaderStorageGroup.StopAnimation();
                loaderMailboxDatabase.StopAnimation();
                _storageLoaderShouldBeAnimating = false;
                _mailboxDatabaseLoaderShouldBeAnimating = false;

                disableRectangle.Visibility = Visibility.Collapsed;
                return;
            }
            
            // The reply's Support attribute picks the path. It must be "true" or "false" in any
            // letter case, or bool.Parse throws.
            if (bool.Parse(doc.Attribute("Support").Value))
            {
                foreach (var el in doc.Elements().Select(el => el.Attribute("Name").Value))
                {
                    StorageExpressionComboBox.AddItem(el, el);
                }

                // If we have any new values in the exchange server that we didn't have before, then show the comboBox
                if (!StorageExpressionComboBox.ComboVisible)
                {
                    // ComboVisible was set true at the top of this method, so this block runs only
                    // if something since then turned it off. It then goes back to list mode when
                    // the current text is in the list or is blank.
                    string storageGroupItem = StorageExpressionComboBox.GetTextValue();
                    if (StorageExpressionComboBox.Items.ContainsKey(storageGroupItem) || string.IsNullOrEmpty(storageGroupItem))
                    {
                        StorageExpressionComboBox.ComboVisible = true;
                        StorageExpressionComboBox.SetValue(storageGroupItem);
                    }
                }

                // With no value chosen, the saved storage group is used if there is one; otherwise
                // the first item is selected.
                if (StorageExpressionComboBox.IsEmpty)
                {
                    StorageExpressionComboBox.ComboVisible = true;

                    if (!ExpressionComboBox.IsEmptyValue(_exStorageGroup))
                    {
                        StorageExpressionComboBox.SetValue(_exStorageGroup);
                    }
                    else
                        StorageExpressionComboBox.SelectFirst();
                }

                // A selected, visible storage group continues the cascade to mailbox databases.
                // Otherwise the cascade ends here and the overlay is released.
                if (StorageExpressionComboBox.ItemCount >= 1 && StorageExpressionComboBox.ComboVisible)
                {
                    if (CreateMailTwisty.Expanded)
                    {
                        loaderMailboxDatabase.StartAnimation();
                        _mailboxDatabaseLoaderShouldBeAnimating = true;
                    }
                    _exchangeService.GetMailboxDatabasesAsync(ServerExpressionComboBox.GetTextValue(), StorageExpressionComboBox.GetTextValue());
                }
                else
                    disableRectangle.Visibility = Visibility.Collapsed;

                StorageExpressionComboBox.ValueChangedHandler = StorageGroupValueChanged;
            }
            else
            {
                // When Support is false, the page switches to the layout without storage groups.
                // Databases are still requested, with whatever text the storage group combo holds.
                SetupForExchange2010();

                if (CreateMailTwisty.Expanded)
                {
                    loaderMailboxDatabase.StartAnimation();
                    _mailboxDatabaseLoaderShouldBeAnimating = true;
                }

                _exchangeService.GetMailboxDatabasesAsync(ServerExpressionComboBox.GetTextValue(), StorageExpressionComboBox.GetTextValue());
            }
            loaderStorageGroup.StopAnimation();
            _storageLoaderShouldBeAnimating = false;
        }

        /// <summary>
        /// Last step of the cascade. It fills the database list, picks a value and always releases
        /// the overlay. The flow mirrors the storage group handler: list mode is kept when the
        /// current text is in the list or is blank, and otherwise falls back to the saved value or
        /// the first item.
        /// </summary>
        private void GetMailboxDatabasesCompleted(object sender, GetMailboxDatabasesCompletedEventArgs args)
        {
            // The lookup may run again after each server or storage group change, so the old list
            // is cleared before the new items are added.
            MailboxDatabaseExpressionComboBox.ClearItems();
            MailboxDatabaseExpressionComboBox.ComboVisible = true;
            XElement doc = XElement.Parse(args.Result);
            if (CheckForAndHandleException(doc))
            {
                MailboxDatabaseExpressionComboBox.ComboVisible = false;
                MailboxDatabaseExpressionComboBox.ClearItems();
                MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
                loaderMailboxDatabase.StopAnimation();
                _mailboxDatabaseLoaderShouldBeAnimating = false;

                disableRectangle.Visibility = Visibility.Collapsed;
                return;
            }
            
            // As for servers and storage groups, each element's Name attribute serves as both the
            // text and the value.
            foreach (var el in doc.Elements().Select(el => el.Attribute("Name").Value))
            {
                MailboxDatabaseExpressionComboBox.AddItem(el, el);
            }

            // If we have any new values in the exchange server that we didn't have before, then show the comboBox
            if (!MailboxDatabaseExpressionComboBox.ComboVisible)
            {
                // Reached only if ComboVisible was turned off after it was set true at the top of
                // this method.
                string mailboxDatabaseItem = MailboxDatabaseExpressionComboBox.GetTextValue();
                if (MailboxDatabaseExpressionComboBox.Items.ContainsKey(mailboxDatabaseItem) || string.IsNullOrEmpty(mailboxDatabaseItem))
                {
                    MailboxDatabaseExpressionComboBox.ComboVisible = true;
                    MailboxDatabaseExpressionComboBox.SetValue(mailboxDatabaseItem);
                }
            }

            // A saved database name takes priority over the first entry in the list.
            if (MailboxDatabaseExpressionComboBox.IsEmpty)
            {
                MailboxDatabaseExpressionComboBox.ComboVisible = true;

                if (!ExpressionComboBox.IsEmptyValue(_exMailboxDatabase))
                {
                    MailboxDatabaseExpressionComboBox.SetValue(_exMailboxDatabase);
                }
                else
                    MailboxDatabaseExpressionComboBox.SelectFirst();
            }

            // The overlay is hidden whatever the outcome, because no further request follows from
            // here.
            loaderMailboxDatabase.StopAnimation();
            _mailboxDatabaseLoaderShouldBeAnimating = false;
            disableRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the binding used by the SOAP client, with the given security mode applied both in
        /// the constructor and on Security.Mode.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding basicHttpBinding = null;

            try
            {
                basicHttpBinding = new BasicHttpBinding(securityMode);
                // Both size limits are Int32.MaxValue (2147483647), so large lists of servers or
                // databases are not rejected for size.
                basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647;

                // The timeouts are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                basicHttpBinding.Security.Mode = securityMode;

                return basicHttpBinding;
            }
            finally
            {
                if (basicHttpBinding != null)
                {
                    basicHttpBinding = null;
                }
            }
        }

        #endregion
    }
}
