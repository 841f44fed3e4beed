/*
 * Wizard page that collects the Active Directory domain and organizational unit (location) for a
 * create-user event and writes them back into Page1's property list when the page is applied.
 * Initialize reads the web service URL from Page1's event XML and the SmartObject server value
 * from the application input, then builds a SOAP client. For each value not yet stored, it asks
 * the service for a default asynchronously. The browse buttons request root AD items, and the
 * completion handler opens an ADBrowser popup whose selection, child-expansion and refresh events
 * call back into this page and the same client. Shared fields such as _adType, _refreshed and
 * dataFieldPopup carry state from a request to its completion handler, and SetPages must run
 * before Initialize because most members read _page1.
 */
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateUser {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.MVC;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service;
    using SourceCode.WebDesigner.Designer.Events.Controls;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using static Sourcecode.WebDesigner.Designer.Page;
    using static Sourcecode.WebDesigner.Designer.MainApplication;

    public partial class Page4 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop {
        /// <summary>
        /// DOMAIN is also the Name of the domain entry in Page1's property list, while the location
        /// entry uses the literal "Location". ORGANIZATIONALUNIT is compared with the browse target
        /// and the refresh sender to choose OU mode.
        /// </summary>
        public const string ORGANIZATIONALUNIT = "OrganizationalUnit";
        public const string DOMAIN = "Domain";

        string _itemName = string.Empty;
        /// <summary>
        /// _addressURL holds the URL as read from Page1's event XML; _webSerUrl is the resolved
        /// address the endpoint is built from.
        /// </summary>
        private string _webSerUrl = string.Empty;
        private string _addressURL = string.Empty;

        /// <summary>
        /// Raw XML of the latest root domain or root OU listing, stored by getRootItems when a
        /// browser is opened for that type.
        /// </summary>
        string _rootDomainXMLString = string.Empty;
        string _rootOUXMLString = string.Empty;

        /// <summary>
        /// Endpoint, binding and client are built once in Initialize and reused by every later
        /// service call, so those calls depend on Initialize having got that far.
        /// </summary>
        EndpointAddress _address;
        BasicHttpBinding _binding;
        /// <summary>
        /// Parsed application input data; only its SmartObjectServer property is read.
        /// </summary>
        XDocument _docInputXML;

        /// <summary>
        /// Holds the browse target last chosen (DOMAIN or ORGANIZATIONALUNIT). getRootItems,
        /// ShowData and the selection handler read it to decide which cache and which text box
        /// receive a result.
        /// </summary>
        string _adType = string.Empty;

        ActiveDirectoryWebServiceSoapClient _soapClient;

        /// <summary>
        /// Marks a root request started from the browser's refresh, so its completion rebuilds the
        /// open tree instead of opening a new popup; getRootItems clears it again.
        /// </summary>
        bool _refreshed;
        /// <summary>
        /// Set in OnClose; most handlers check it before showing a message box.
        /// </summary>
        bool windowClosed;

        WizardContainer _wizContainer;

        string _childXML = string.Empty;

        /// <summary>
        /// True between OnActivated and BeforeBack; TryFinish checks the text boxes while it is
        /// true and the stored property values otherwise.
        /// </summary>
        private bool IsActive;

        public string _selectedItem = string.Empty;

        private string activityName = string.Empty;

        XDocument _itemXML;

        private Page1 _page1;

        // tracks disposed state
        private bool _isDisposed;

        private string smoConnectionString = string.Empty;

        /// <summary>
        /// Defaults returned by the service when Page1 held no value; ApplyToActivity and TryFinish
        /// fall back to them when the matching field is empty.
        /// </summary>
        private string _defaultDomain = string.Empty;

        private string _detaultOU = string.Empty;

        /// <summary>
        /// Set when Initialize finishes setup and when a browse reply arrives; the browse buttons
        /// clear it while a request is pending.
        /// </summary>
        public bool loaded;

        /// <summary>
        /// Currently open AD browser, or null when none is open; refresh and child-item replies
        /// write into it.
        /// </summary>
        private ADBrowser dataFieldPopup;

        public Page4() {
            InitializeComponent();
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return true; }
        }

        #region IEventWizardControl Members

        /// <summary>
        /// Copies the page state into Page1's property list and the process reference fields, then
        /// stores Page1's event XML on the activity. Each Single call throws unless exactly one
        /// matching property exists; any exception is shown as a message instead of propagating.
        /// </summary>
        public void ApplyToActivity(Activity activity) {
            try {

                //Save Domain
                if (!txtDomain.IsEmpty()) {
                    _page1._propertyList.Single(tmp => tmp.Element("Name").Value == Page4.DOMAIN).Element("Value").Value = txtDomain.GetXml();
                } else {
                    _page1._propertyList.Single(tmp => tmp.Element("Name").Value == Page4.DOMAIN).Element("Value").Value = _defaultDomain;
                }

                //Save Location
                if (! txtOU.IsEmpty()) {
                    _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value = (txtOU.GetXml());
                } else {
                    _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value = (_detaultOU);
                }

                //Save Reference
                ReferenceField refField = new ReferenceField();
                refField.Name = _page1.txtUserReference.GetText();

                refField.Type = "ADUser";

                //Need to keep the XML just in case the page is closed prematurely.
                bool found = false;
                // Every existing reference field with the same name is replaced by the new object,
                // and it is appended only when none matches. For example, applying twice with the
                // name NewUser leaves a single NewUser entry.
                for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++) {
                    if (MainApplicationControl.Process.ReferenceFields[i].Name == refField.Name) {
                        MainApplicationControl.Process.ReferenceFields[i] = refField;
                        found = true;
                    }
                }
                if (!found) {
                    MainApplicationControl.Process.ReferenceFields.Add(refField);
                }

                // The activity receives Page1's whole event XML as a string.
                activity.WizardEventXml = _page1._xDocEventData.ToString();
            } catch (Exception ex) {
                if (!windowClosed) {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Going back marks the page inactive, so TryFinish then checks the stored property values
        /// rather than the text boxes.
        /// </summary>
        public bool BeforeBack() {
            this.IsActive = false;
            return true;
        }

        public bool BeforeNext() {

            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {

        }

        public string ContextBrowserHeading {
            get { return ""; }
        }

        public string ContextBrowserType {
            get { return "Wizards"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop {
            get { return true; }
        }

        public bool ForceAllowBackButton() {
            return false;
        }

        public bool ForceAllowNextButton() {
            return false;
        }

        public int HelpId {
            get { return -1; }
        }

        /// <summary>
        /// Always reports complete; the required-field checks are made in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages) {
            return true;
        }

        public bool IsMinMaxButtonEnabled {
            get {
                return false;
            }
            set {
                value = false;
            }
        }

        public Point Location {
            get {
                return new Point();
            }
            set {
            }
        }

        /// <summary>
        /// Reports initialization as finished at once, before any default-domain or default-OU
        /// reply has arrived.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) {
            onInitializationCompleted(this);
        }

        public void OnActivated() {
            IsActive = true;
        }

        /// <summary>
        /// After this, failures and validation results are no longer shown in most handlers.
        /// </summary>
        public void OnClose() {
            windowClosed = true;
        }

        public void OnDeactivated() {

        }

        public void OnPageSizeMaximized(Size newSize) {

        }

        public void OnPageSizeRestored() {

        }

        public string PageHeading {
            get {
                return this.activityName;
            }
        }

        public string PageTitle {
            get { return ActiveDirectory.Resources.CreateUserPage4WizardHeader; }
        }

        public double RequiredHeight {
            get { return 165; }
        }

        public double RequiredWidth {
            get { return 566; }
        }

        public bool RequiresContextBrowser {
            get { return true; }
        }

        public bool RequiresIcon {
            get { return true; }
        }

        public bool RequiresUsersSearch {
            get { return false; }
        }

        public void SetDragPanel(Panel panel) {

        }

        public void SetWizardContainer(WizardContainer wizardContainer) {
            _wizContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser {
            get { return true; }
        }

        /// <summary>
        /// Builds one message listing every missing required field and returns false when any is
        /// missing. While the page is active, the text boxes are checked. Otherwise a field counts
        /// as missing only if both its stored property value and the service default are empty. For
        /// example, an active page with both boxes empty shows the domain line, a blank line, then
        /// the location line.
        /// </summary>
        public bool TryFinish() {
            StringBuilder message = new StringBuilder();

            if (IsActive && txtDomain.IsEmpty()) {
                // The field label, with its colons removed, replaces {0} in the required-field
                // template.
                message.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Domain.Replace(":", "")) + Environment.NewLine);
            } else if (!IsActive) {
                if (string.IsNullOrEmpty(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == Page4.DOMAIN).Element("Value").Value) && string.IsNullOrEmpty(_defaultDomain)) {
                    message.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Domain.Replace(":", "")) + Environment.NewLine);
                }
            }

            if (IsActive && txtOU.IsEmpty()) {
                if (message.Length > 0) {
                    message.Append(Environment.NewLine);
                }
                message.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Location.Replace(":", "")) + Environment.NewLine);
            } else if (!IsActive) {
                if (string.IsNullOrEmpty(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value) && string.IsNullOrEmpty(_detaultOU)) {
                    message.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Location.Replace(":", "")) + Environment.NewLine);
                }
            }

            if (message.Length > 0) {
                if (!windowClosed) {
                    MainPage.ShowMessage(message.ToString(), false);
                }
                return false;
            } else {
                return true;
            }
        }

        public bool WaitForAsynchronousIsComplete() {
            return false;
        }

        #endregion

        #region IEventWizardControl Members

        /// <summary>
        /// Sets up the two expression text boxes, resolves the web service address, creates the
        /// SOAP client and loads stored or default values. It reads _page1 and its event XML first,
        /// so SetPages must already have been called. Any failure is shown as a message. The
        /// finally block always hides this page's loader and overlay, even while default requests
        /// are still pending.
        /// </summary>
        public void Initialize(Process process, Activity activity) {
            try {

                txtDomain.ExpressionType = "System.String";
                txtDomain.EnableExtendedStringDragDrop();
                txtOU.ExpressionType = "System.String";
                txtOU.EnableExtendedStringDragDrop();

                if (!loaded) {
                    loader.StartAnimation();
                }
                _docInputXML = XDocument.Parse(MainApplicationControl.InputData);
                _addressURL = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(_page1._xDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value;

                // Single throws unless exactly one input property is named SmartObjectServer; its
                // value is passed to the default domain and OU requests.
                smoConnectionString = _docInputXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                //if not and our url, append our root url to it
                if (!_addressURL.ToLower().StartsWith("http")) {
                    // A URL not starting with http (compared case-insensitively) is appended to
                    // the application's root URL, while an absolute URL is used unchanged.
                    _webSerUrl = MainApplicationControl.RootURL + _addressURL;
                } else {
                    _webSerUrl = _addressURL;
                }

                //endpointaddress object
                _address = new EndpointAddress(_webSerUrl);

                // HTTPS endpoints get transport security and all others get none, so the binding
                // matches the resolved scheme.
                _binding = GetWebServiceBinding(_address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                _soapClient = new ActiveDirectoryWebServiceSoapClient(_binding, _address);
                // The root-items handler is subscribed once here, and every browse and refresh
                // request completes through getRootItems.
                _soapClient.getRootADItemsCompleted += new EventHandler<getRootADItemsCompletedEventArgs>(getRootItems);

                lblHeader.Text = ActiveDirectory.Resources.CreateUserPage4Header;
                lblDomain.Text = ActiveDirectory.Resources.CreateUserPage4Domain;
                lblLocation.Text = ActiveDirectory.Resources.CreateUserPage4Location;

                txtDomain.EnableSimpleExpressions();
                txtOU.EnableSimpleExpressions();

                loaded = true;

                // For the domain and for the location, an empty stored value starts an
                // asynchronous default request. A stored value is restored directly, and Page1's
                // loader is released at once.
                if (_page1 != null && _page1._propertyList != null) {
                    string domain = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == Page4.DOMAIN).Element("Value").Value;
                    string location = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value;

                    if (string.IsNullOrEmpty(domain)) {

                        _soapClient.getDefaultDomainCompleted += new EventHandler<getDefaultDomainCompletedEventArgs>(getDefaultDomainCompleted);
                        _soapClient.getDefaultDomainAsync(smoConnectionString);

                    } else {
                        try {
                            // A stored value is first tried as an XML expression; if parsing
                            // throws, the raw text is set as a plain string.
                            txtDomain.SetValue(XElement.Parse(domain));
                        } catch {
                            txtDomain.SetValue(domain);
                        }
                        if (_page1 != null) {
                            _page1.loader.StopAnimation();
                            _page1.disableRectangle.Visibility = Visibility.Collapsed;
                            _page1.loaded = true;
                        }
                        if (_wizContainer != null) {
                            _wizContainer.ResetButtonStates();
                        }
                    }
                    if (string.IsNullOrEmpty(location)) {

                        _soapClient.getDefaultOUCompleted += new EventHandler<getDefaultOUCompletedEventArgs>(getDefaultOUCompleted);
                        _soapClient.getDefaultOUAsync(smoConnectionString);

                    } else {
                        try {
                            txtOU.SetValue(XElement.Parse(location));
                        } catch {
                            txtOU.SetValue(location);
                        }
                        if (_page1 != null) {
                            _page1.loader.StopAnimation();
                            _page1.disableRectangle.Visibility = Visibility.Collapsed;
                            _page1.loaded = true;
                        }
                        if (_wizContainer != null) {
                            _wizContainer.ResetButtonStates();
                        }
                    }

                }

            } catch (Exception ex) {
                if (!windowClosed) {
                    MainPage.ShowMessage(ex.Message, false);
                }
            } finally {
                loader.StopAnimation();
                loader.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
            }
        }

        public void SetPages(List<IWizardControl> eventWizardPages) {
            // Keeps the first wizard page; the cast throws if that page is not a Page1.
            _page1 = (Page1)eventWizardPages[0];
        }

        #endregion

        #region IDisposable members

        public bool IsDisposed {
            get { return _isDisposed; }
        }

        public void Dispose() {

        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e) {

        }

        /// <summary>
        /// Forwards a drag to whichever text box is under the pointer, but only while no service
        /// request has the overlay visible. Position is taken relative to each box: X and Y must be
        /// above zero, X below the width and Y at most the height. For example, a point at (10, 5)
        /// inside a 200 by 24 domain box goes to txtDomain, and a point outside both boxes returns
        /// null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e) {
            IDragDrop control = null;

            if (disableRectangle.Visibility == Visibility.Collapsed) {
                Point point1 = e.GetPosition(txtDomain);
                Point point2 = e.GetPosition(txtOU);

                if (point1.X > 0 && point1.X < this.txtDomain.ActualWidth && point1.Y > 0 && point1.Y <= this.txtDomain.ActualHeight) {
                    control = this.txtDomain.OnDragOver(dragData, e);
                } else if (point2.X > 0 && point2.X < this.txtOU.ActualWidth && point2.Y > 0 && point2.Y <= this.txtOU.ActualHeight) {
                    control = this.txtOU.OnDragOver(dragData, e);
                }
            }
            return control;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) {

        }

        #endregion

        #region UI Events

        /// <summary>
        /// If Initialize has already finished when the control loads, this clears the loader and
        /// overlay that Initialize may have started.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (loaded) {
                loader.StopAnimation();
                disableRectangle.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the loader and overlay and records DOMAIN as the browse target before requesting
        /// root items; getRootItems later hides the overlay and opens the browser.
        /// </summary>
        private void OpenDomain_Click(object sender, RoutedEventArgs e) {
            loaded = false;
            if (!loaded) {
                loader.StartAnimation();
            }
            disableRectangle.Visibility = Visibility.Visible;
            _adType = Page4.DOMAIN;
            CallADWebService(Page4.DOMAIN);
        }

        private void OpenOU_Click(object sender, RoutedEventArgs e) {
            loaded = false;
            if (!loaded) {
                loader.StartAnimation();
            }
            disableRectangle.Visibility = Visibility.Visible;
            _adType = Page4.ORGANIZATIONALUNIT;
            CallADWebService(Page4.ORGANIZATIONALUNIT);
        }

        #endregion

        #region Web Service

        /// <summary>
        /// Builds a BasicHttpBinding with the given security mode, size limits of Int32.MaxValue
        /// and fixed close, open, receive and send timeouts given in minutes. The finally block
        /// clears only the local variable after the return value has been taken, so the caller
        /// still receives the binding.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode) {
            BasicHttpBinding returnValue = null;
            try {
                returnValue = new BasicHttpBinding(securityMode);
                returnValue.MaxBufferSize = Int32.MaxValue;
                returnValue.MaxReceivedMessageSize = Int32.MaxValue;
                returnValue.CloseTimeout = new TimeSpan(0, 59, 0);
                returnValue.OpenTimeout = new TimeSpan(0, 53, 0);
                returnValue.ReceiveTimeout = new TimeSpan(0, 30, 0);
                returnValue.SendTimeout = new TimeSpan(0, 21, 0);
                returnValue.Security.Mode = securityMode;
                return returnValue;
            } finally {
                if (returnValue != null) {
                    returnValue = null;
                }
            }
        }

        /// <summary>
        /// Handles the default-domain reply. A transport error, or a result that starts with
        /// &lt;Error&gt;, is reported: the exception message in the first case, the text of the
        /// parsed error element in the second. For example, &lt;Error&gt;Access
        /// denied&lt;/Error&gt; shows Access denied. Error is checked first, so Result is not read
        /// on a failed call. On success the result fills txtDomain and becomes _defaultDomain. The
        /// finally block always releases Page1's loader and resets the wizard buttons, even on
        /// failure.
        /// </summary>
        private void getDefaultDomainCompleted(object sender, getDefaultDomainCompletedEventArgs e) {
            XElement xe = null;
            try {

                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string results = string.Empty;
                    if (e.Error != null) {
                        results = e.Error.Message;
                    } else {
                        xe = XElement.Parse(e.Result);
                        results = xe.Value;
                    }
                    //show the error message
                    if (!windowClosed) {
                        MainPage.ShowMessage(results, false);
                    }
                } else {
                    txtDomain.SetValue(e.Result);
                    _defaultDomain = e.Result;
                }

            } catch (Exception gle) {
                if (!windowClosed) {
                    MainPage.ShowMessage(gle.Message, false);
                }
            } finally {
                if (xe != null) {
                    xe = null;
                }
                if (_page1 != null) {
                    _page1.loader.StopAnimation();
                    _page1.disableRectangle.Visibility = Visibility.Collapsed;
                    _page1.loaded = true;
                }
                if (_wizContainer != null) {
                    _wizContainer.ResetButtonStates();
                }
            }
        }

        /// <summary>
        /// Same flow as getDefaultDomainCompleted, applied to the default OU: errors are shown, a
        /// success fills txtOU and _detaultOU, and Page1's loader and the wizard buttons are reset
        /// in every case.
        /// </summary>
        private void getDefaultOUCompleted(object sender, getDefaultOUCompletedEventArgs e) {
            XElement xe = null;

            try {
                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string results = string.Empty;
                    if (e.Error != null) {
                        results = e.Error.Message;
                    } else {
                        xe = XElement.Parse(e.Result);
                        results = xe.Value;
                    }
                    //show the error message
                    if (!windowClosed) {
                        MainPage.ShowMessage(results, false);
                    }
                } else {
                    txtOU.SetValue(e.Result);
                    _detaultOU = e.Result;
                }
            } catch (Exception gle) {
                if (!windowClosed) {
                    MainPage.ShowMessage(gle.Message, false);
                }
            } finally {
                if (xe != null) {
                    xe = null;
                }
                if (_page1 != null) {
                    _page1.loader.StopAnimation();
                    _page1.disableRectangle.Visibility = Visibility.Collapsed;
                    _page1.loaded = true;
                }
                if (_wizContainer != null) {
                    _wizContainer.ResetButtonStates();
                }
            }
        }

        /// <summary>
        /// Handles the reply to every root-items request, setting loaded first. On success, a
        /// normal request stores the XML in the cache for _adType and opens a new browser through
        /// ShowData. A refresh request instead rebuilds the tree of the open browser, if there is
        /// one. The finally block hides the overlay and clears _refreshed, so the next request is
        /// treated as normal.
        /// </summary>
        private void getRootItems(object sender, getRootADItemsCompletedEventArgs e) {
            XElement xe = null;
            try {
                loaded = true;

                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string results = string.Empty;
                    if (e.Error != null) {
                        results = e.Error.Message;
                    } else {
                        xe = XElement.Parse(e.Result);
                        results = xe.Value;
                    }
                    MainPage.ShowMessage(results, false);
                } else {
                    if (!_refreshed) {
                        if (_adType == Page4.DOMAIN) {
                            _rootDomainXMLString = e.Result;
                            ShowData(e.Result);
                        } else {
                            _rootOUXMLString = e.Result;
                            ShowData(e.Result);
                        }
                    } else {
                        //Refresh
                        if (dataFieldPopup != null) {
                            dataFieldPopup.buildTreeView(e.Result);
                        }
                    }
                }
            } catch (Exception gle) {
                if (!windowClosed) {
                    MainPage.ShowMessage(gle.Message, false);
                }
            } finally {
                if (xe != null) {
                    xe = null;
                }
                loader.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
                _refreshed = false;
            }

        }

        /// <summary>
        /// Stores a successful root OU listing in _rootOUXMLString without opening a browser;
        /// errors are shown as messages.
        /// </summary>
        private void getRootOUItems(object sender, getRootADItemsCompletedEventArgs e) {
            XElement xe = null;
            try {

                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string results = string.Empty;
                    if (e.Error != null) {
                        results = e.Error.Message;
                    } else {
                        xe = XElement.Parse(e.Result);
                        results = xe.Value;
                    }
                    MainPage.ShowMessage(results, false);
                } else {
                    _rootOUXMLString = e.Result;
                }

            } catch (Exception gle) {
                if (!windowClosed) {
                    MainPage.ShowMessage(gle.Message, false);
                }
            } finally {
                if (xe != null) {
                    xe = null;
                }
            }
        }

        /// <summary>
        /// Handles a child-items reply from the browser: a success fills the browser's list view
        /// with the returned XML, errors are shown, and the overlay is hidden either way.
        /// </summary>
        private void getChildrenItems(object sender, getChildrenCompletedEventArgs e) {
            XElement xe = null;
            try {
                loaded = true;

                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string results = string.Empty;
                    if (e.Error != null) {
                        results = e.Error.Message;
                    } else {
                        xe = XElement.Parse(e.Result);
                        results = xe.Value;
                    }

                    MainPage.ShowMessage(results, false);
                } else {
                    dataFieldPopup.buildListView(e.Result);
                }

            } catch (Exception gle) {
                if (!windowClosed) {
                    MainPage.ShowMessage(gle.Message, false);
                }
            } finally {
                if (xe != null) {
                    xe = null;
                }
                loader.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
            }

        }
        #endregion

        #region WizardPage Code

        /// <summary>
        /// Opens an ADBrowser in a popup for the current _adType. Its selection, item-choice and
        /// refresh events are wired back to this page, and its tree starts from the root XML and
        /// the current domain text.
        /// </summary>
        private void ShowData(string xmlString) {

            dataFieldPopup = new ADBrowser();
            dataFieldPopup.SelectionChanged += new EventHandler(BuildChildItems);
            dataFieldPopup.SelectedItem += new EventHandler(dataFieldPopup_SelectedItem);
            dataFieldPopup.RefreshClicked += new EventHandler(RefreshRootItems);

            dataFieldPopup.BuildTreeView(_adType, xmlString, txtDomain.GetText());

            WizardContainer popContainer = new WizardContainer();
            popContainer.AddPage(dataFieldPopup);

            var popup = MainPage.ShowPopup(popContainer, null, true);
            var popupPanel = MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(popupPanel);

            // The closed handler is declared before it is assigned so it can unsubscribe itself. A
            // cancelled popup is always torn down. A finished one is torn down only if the
            // browser's IsComplete(true) passes; otherwise it stays open with the handler still
            // attached. Teardown nulls dataFieldPopup, so later refresh replies find no browser.
            EventHandler closedDel = null;
            closedDel = delegate {
                if (popContainer.Finished) {
                    if (dataFieldPopup.IsComplete(true)) {
                        dataFieldPopup.Dispose();
                        dataFieldPopup = null;
                        popContainer.Dispose();
                        popup.IsOpen = false;
                        popup.Child = null;
                        popContainer.Closed -= closedDel;
                        closedDel = null;

                        popContainer = null;
                        popup = null;
                    }
                } else {
                    dataFieldPopup.Dispose();
                    dataFieldPopup = null;
                    popContainer.Dispose();
                    popup.IsOpen = false;
                    popup.Child = null;
                    popContainer.Closed -= closedDel;
                    closedDel = null;

                    popContainer = null;
                    popup = null;
                }

            };
            popContainer.Closed += closedDel;
        }

        /// <summary>
        /// The sender's string form is parsed as XML, and its Description element is written to the
        /// domain or OU box according to _adType. A sender whose text is not such XML throws here.
        /// </summary>
        private void dataFieldPopup_SelectedItem(object sender, EventArgs e) {
            _itemXML = XDocument.Parse(sender.ToString());
            if (_adType == Page4.DOMAIN) {
                txtDomain.SetValue(_itemXML.Root.Element("Description").Value);
            } else {
                txtOU.SetValue(_itemXML.Root.Element("Description").Value);
            }

        }

        /// <summary>
        /// Sets _refreshed before the call so getRootItems rebuilds the open tree. OU mode is
        /// chosen only when the sender string equals ORGANIZATIONALUNIT; any other value requests
        /// domains.
        /// </summary>
        private void RefreshRootItems(object sender, EventArgs e) {
            _refreshed = true;
            if (sender.ToString() == Page4.ORGANIZATIONALUNIT) {
                _soapClient.getRootADItemsAsync(ADBrowserMode.OrganizationalUnit, txtDomain.GetText());
            } else {
                _soapClient.getRootADItemsAsync(ADBrowserMode.Domain, txtDomain.GetText());
            }
        }

        /// <summary>
        /// Requests the children of the item the browser identifies by its sender string;
        /// getChildrenItems passes the result to the browser's list view.
        /// </summary>
        private void BuildChildItems(object sender, EventArgs e) {
            _soapClient.getChildrenCompleted += new EventHandler<getChildrenCompletedEventArgs>(getChildrenItems);
            _soapClient.getChildrenAsync(sender.ToString());
        }

        /// <summary>
        /// Starts a root-items request in OU or domain mode and passes the current domain text. The
        /// reply arrives in getRootItems, which reads the _adType the caller set beforehand.
        /// </summary>
        private void CallADWebService(string ADType) {
            if (ADType == Page4.ORGANIZATIONALUNIT) {
                _soapClient.getRootADItemsAsync(ADBrowserMode.OrganizationalUnit, txtDomain.GetText());
            } else {
                _soapClient.getRootADItemsAsync(ADBrowserMode.Domain, txtDomain.GetText());
            }
        }
        #endregion


    }
}
