using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.CRM.Service;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using static Sourcecode.WebDesigner.Designer.WizardContainer;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    //abstract class to inherit from by all EventWizard pages.
    public abstract class BaseCrmItemPage : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        /// <summary>
        /// Caches the IsInCrm answer; the flag below records that the input document has already
        /// been examined, so the lookup runs only once per page.
        /// </summary>
        private bool _checkCurrentValueExists = false;
        private bool _checkCurrentValueExistsChecked = false;

        internal bool IsLoading { get; set; }
        internal bool WindowClosed { get; set; }
        internal Sourcecode.WebDesigner.Designer.WizardContainer CurrentWizardContainer { get; set; }

        private XDocument _docInputXML;
        internal XDocument DocInputXML
        {
            get
            {
                // Parsed lazily on first read from the host's input data; assigning null (as the
                // constructor does) makes the next read parse again.
                if (_docInputXML == null)
                {
                    _docInputXML = XDocument.Parse(MainApplicationControl.InputData);
                }
                return _docInputXML;
            }
            set { _docInputXML = value; }
        }
        internal IEnumerable<XElement> InputList { get; set; }
        internal XDocument XDocEventData { get; set; }

        public string WebServiceUrl { get; set; }
        public string Organization { get; set; }
        public string CRMServer { get; set; }
        public string EntityType { get; set; }
        public string ItemReference { get; set; }
        public bool IsDisposed { get; set; }

        public BaseCrmItemPage()
        {
            WebServiceUrl = string.Empty;
            Organization = string.Empty;
            CRMServer = string.Empty;
            EntityType = string.Empty;
            ItemReference = string.Empty;
            IsDisposed = false;

            IsLoading = false;
            WindowClosed = false;
            CurrentWizardContainer = null;
            DocInputXML = null;
            InputList = null;
            XDocEventData = null;
        }
        //VIRTUALS

        //this is used, by default, when directly "asking" the page if it is complete without waiting for the whole thing to simply happens
        //if the control requires some service call or whatever, it should then return false and call the method below
        public virtual bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        //This is used to check the wizard pages when about to do something like go to the next page
        //the function will call a service, for example, if required. Then, when done, it will trigger the OnFinishedMethod that was triggered at the time the pages were checked
        //internally OnFinishedMethod is PageFinishedChecking of the wizard container
        //passed by the method CheckPages, on Wizard container
        //in the normal case, we will get information by calling the service, because we cannot block the threads so, we do not return true or false after this have started
        //using IsComplete, when possible, is much better because we can immediately open the next page.
        public virtual void BeginAsynchronousIsComplete(bool showMessages, AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        //this is to return the help ID to navigate to either in Window or DIT
        public virtual int HelpId { get { return -1; } }

        //at the time the pages are shown, this property will indicate if we want to see data fileds to map to the context browser
        public virtual bool ShowDataFieldsInContextBrowser { get { return true; } }

        //at the time the pages are shown, this property will indicate if we want to see reference fields to map to the context browser
        public virtual bool ShowReferenceFieldsInContextBrowser { get { return true; } }

        //some wizard pages, when they reach a certain point where they will require a lot of freedom, will show a maximized/restored button
        //maximized screen will hide the help on the left and the button bar
        public virtual bool IsMinMaxButtonEnabled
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

        //called to notify the current page the size is now maximized
        public virtual void OnPageSizeMaximized(Size newSize)
        {
        }

        //called to notify the current page the size is now restored to non maximized
        public virtual void OnPageSizeRestored()
        {
        }

        public virtual bool IsComplete(bool showMessages)
        {
            return true;
        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            CurrentWizardContainer = wizardContainer;
        }
        public virtual void OnActivated()
        {
        }
        public virtual void OnDeactivated()
        {
        }
        public virtual string PageHeading
        {
            get
            {
                return activityName;
            }
        }
        public virtual double RequiredHeight
        {
            get
            {
                return Height - 5;
            }
        }
        public virtual double RequiredWidth
        {
            get
            {
                return Width + 7;
            }
        }
        public virtual bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }
        public virtual bool RequiresIcon
        {
            get
            {
                return true;
            }
        }
        public virtual bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }
        public virtual bool BeforeNext()
        {
            return true;
        }
        public virtual bool BeforeBack()
        {
            return true;
        }
        public virtual bool ForceAllowNextButton()
        {
            return false;
        }
        public virtual bool ForceAllowBackButton()
        {
            return false;
        }
        public virtual Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }
        public virtual void OnClose()
        {
            WindowClosed = true;
        }

        //Specific functions to the context browser
        public virtual bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }
        public virtual string ContextBrowserType
        {
            get
            {
                return "";
            }
        }
        public virtual string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }
        public virtual void SetDragPanel(Panel panel)
        {
        }
        
        private PageInitializationCompleted _onInitializationCompleted;

        /// <summary>
        /// Initialization finishes asynchronously: the callback is stored and invoked only after
        /// the SDK check returns, whatever its outcome.
        /// </summary>
        public virtual void NotifyHostWhenInitialized(PageInitializationCompleted onInitializationCompleted)
        {
            _onInitializationCompleted = onInitializationCompleted;
            CheckSdkInstallation();
        }

        public virtual void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
        }

        public virtual void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }
        public virtual Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return null;
        }
        public virtual void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returns empty unless the host input identifies the system (IsInCrm). Two keys are
        /// renamed to the names the input uses; any other key is looked up as is.
        /// </summary>
        public virtual string LoadInputPropertyValue(string keyToSearch)
        {
            string InputValue = string.Empty;
            if (IsInCrm)
            {
                string inputKeyToSearch = string.Empty;
                switch (keyToSearch)
                {
                    case ("OrganizationName"):
                        inputKeyToSearch = "OrgName";
                        break;
                    case ("CrmServerUrl"):
                        inputKeyToSearch = "SiteUrl";
                        break;
                    default:
                        inputKeyToSearch = keyToSearch;
                        break;
                }
                // A property is used only when exactly one element carries the name; zero or
                // duplicate matches give an empty string, never an exception.
                if (DocInputXML.Root.Elements("Property").Count(tmp => tmp.Element("Name") != null && tmp.Element("Name").Value == inputKeyToSearch) == 1)
                {
                    InputValue = DocInputXML.Root.Elements("Property").Single(tmp => tmp.Element("Name") != null && tmp.Element("Name").Value == inputKeyToSearch).Element("Value").Value;
                }
            }
            return InputValue;
        }

        public virtual string LoadSavedPropertyValue(string keyToSearch)
        {
            string value = string.Empty;

            // Built once from the saved event XML; requires Initialize to have run, otherwise
            // XDocEventData is null and this throws.
            if (InputList == null)
            {
                InputList = XDocEventData.Root.Element("EventItemProperties")
                    .Elements("Property").Elements("Property")
                    .Elements("Property")
                    .Select(_prop => _prop);
            }

            // Unlike the input lookup, elements without a Name child are not skipped here, so such
            // an element throws. Duplicates give an empty string.
            if (InputList.Count(tmp => tmp.Element("Name").Value == keyToSearch) == 1)
            {
                value = InputList.Single(tmp => tmp.Element("Name").Value == keyToSearch).Element("Value").Value;
            }
            return value;
        }

        /// <summary>
        /// Saved values take precedence; the host input is consulted only when the saved value is
        /// missing or empty, so an intentionally empty saved value is overridden.
        /// </summary>
        public string LoadPropertyValue(string keyToSearch)
        {
            string value = string.Empty;
            //Let's first check if we have already set this property
            value = LoadSavedPropertyValue(keyToSearch);
            //Then let's check in input
            if (string.IsNullOrEmpty(value))
            {
                value = LoadInputPropertyValue(keyToSearch);
            }
            return value;
        }

        /// <summary>
        /// True when the host input holds exactly one property named OrgName; evaluated once and
        /// cached in the two fields above.
        /// </summary>
        public bool IsInCrm
        {
            get
            {
                if (!_checkCurrentValueExistsChecked)
                {
                    if (DocInputXML.Root.Elements("Property").Count(tmp => tmp.Element("Name") != null && tmp.Element("Name").Value == "OrgName") == 1)
                    {
                        _checkCurrentValueExists = true;
                    }
                    else
                    {
                        _checkCurrentValueExists = false;
                    }
                    _checkCurrentValueExistsChecked = true;
                }
                return _checkCurrentValueExists;
            }
        }

        public void Initialize(Process process, Activity activity)
        {
            _process = process;
            _activity = activity;
            activityName = _activity.DisplayName;
            // Must precede NotifyHostWhenInitialized, which reads the web service address from
            // this document.
            XDocEventData = XDocument.Parse(_activity.WizardEventXml);
        }

        #region CRM SDK Validation
        /// <summary>
        /// Needs Initialize first, because the service address comes from the event XML parsed
        /// there.
        /// </summary>
        private void CheckSdkInstallation()
        {
            string url = string.Empty;
            EndpointAddress endpointAddress = null;

            //--Get the url to the WebService.asmx Assembly.xxx file
            url = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(this.XDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

            // A relative address is prefixed with the application root; a case-insensitive check
            // for a leading "http" also matches "https".
            if (!url.ToLower().StartsWith("http"))
            {
                WebServiceUrl = MainApplicationControl.RootURL + url;
            }
            else
            {
                WebServiceUrl = url;
            }

            endpointAddress = new EndpointAddress(this.WebServiceUrl);
            // Transport security is chosen only for https endpoints; otherwise the binding sends
            // without security.
            CRMWebServiceSoapClient soapClient = new CRMWebServiceSoapClient(GetWebServiceBinding(endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endpointAddress);
            soapClient.CheckCrmSdkCompleted += new EventHandler<CheckCrmSdkCompletedEventArgs>(soapClient_CheckCrmSdkCompleted);
            soapClient.CheckCrmSdkAsync();
        }
        private Process _process;
        private Activity _activity;

        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(securityMode);

            try
            {
                // Both limits are int.MaxValue, so responses of any size up to that bound are
                // accepted.
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647L;

                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                binding.Security.Mode = securityMode;

                return binding;
            }
            finally
            {
                // This only clears the local variable; the binding has already been returned to
                // the caller.
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        private void soapClient_CheckCrmSdkCompleted(object sender, CheckCrmSdkCompletedEventArgs e)
        {
            // On a service fault the wizard is always cancelled; the message is shown only while
            // the window is still open.
            if (e.Error != null)
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(e.Error.Message + "\r\n" + e.Error.StackTrace, false);
                }
                CurrentWizardContainer.InvokeCancel();
            }
            else
            {
                if (e.Result == true)
                {
                    InitializeBaseCrmItem(_process, _activity);
                }
                else
                {
                    // Checked so that an earlier cancel does not show the not-installed message or
                    // cancel a second time.
                    if (!CurrentWizardContainer.HasInvokedCancel)
                    {
                        MainPage.ShowMessage(Resource.MessageSDKNotInstalled, false);
                        CurrentWizardContainer.InvokeCancel();
                    }
                }
            }
            // Cleared after use so the page does not keep the process and activity; the host
            // callback runs on every path, including failures.
            _activity = null;
            _process = null;
            _onInitializationCompleted.Invoke(this);
        }
        #endregion

        #region ABSTRACTS

        /// <summary>
        /// Writes the page's settings back onto the activity.
        /// </summary>
        public abstract void ApplyToActivity(Activity activity);

        public abstract string PageTitle { get; }

        //Used to call the finish method or else the back button will not activate
        public abstract bool TryFinish();

        /// <summary>
        /// Called only when the service reports the SDK is installed, with the values given to
        /// Initialize.
        /// </summary>
        public abstract void InitializeBaseCrmItem(Process process, Activity activity);

        private string activityName = string.Empty;

        public abstract void Dispose();

        #endregion 
    }
}
