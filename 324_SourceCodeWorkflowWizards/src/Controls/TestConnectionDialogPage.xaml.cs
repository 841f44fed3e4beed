/*
 * Shows a wizard page that tests a connection to a server and reports the outcome with an image,
 * status text, the State and ErrorMessage properties and the TestCompleted event. The constructors
 * store the host, address, credentials and optional custom test method, and set up the loading
 * image. Activating the page then runs the test on a new background thread. TestSelectedConnection
 * picks a check by the connection type, and the checks report through TestSucceeded or TestFailed,
 * which post their updates to the page's Dispatcher so the controls, fields and event are handled
 * on the UI thread.
 */
using Duality = SourceCode.Workflow.Wizards.Resources;
using System;
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Threading;
using System.Windows.Threading;

namespace SourceCode.Workflow.Wizards.Controls
{
    public partial class TestConnectionDialogPage : WizardPage
    {
        private IWizardHostService _wizardHost;
        private string _errorMessage = "";
        /// <summary>
        /// Starts as None and changes to Succeeded or Failed only inside the dispatcher callbacks
        /// of TestSucceeded and TestFailed, so it changes together with the displayed result.
        /// </summary>
        private ConnectionState _state = ConnectionState.None;
        /// <summary>
        /// Defaults to Unspecified, which TestSelectedConnection reports as a failure; the
        /// constructor overwrites it after InitializePage has run.
        /// </summary>
        private ConnectionType _connectionType = ConnectionType.Unspecified;
        private string _serverURI = "";
        /// <summary>
        /// Only the SharePoint check and the custom test method receive these credentials; the
        /// other checks use the address alone.
        /// </summary>
        private System.Net.CredentialCache _credentialCache;
        private GifImage _image;
        /// <summary>
        /// Holds the most recent worker thread; StartTestThread replaces it on each call without
        /// waiting for the previous one.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Null unless the five-argument constructor was given a method; only the Custom connection
        /// type calls it.
        /// </summary>
        private TestMethodDelegate _testMethodDelegate;

        /// <summary>
        /// Contains the error message why the test failed
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }

        /// <summary>
        /// Gets the test connection state
        /// </summary>
        public ConnectionState State
        {
            get
            {
                return _state;
            }
        }
        #region Constructors
        /// <summary>
        /// Construtor to take in the pipeline service to dictate the control.
        /// </summary>
        /// <param name="wizardHost">Wizard pipeline service</param>
        public TestConnectionDialogPage(IWizardHostService wizardHost, ConnectionType connectionType, string serverURI,System.Net.CredentialCache credentialCache)
            : this(wizardHost, connectionType,serverURI,credentialCache,null)
        {
        
        }

        /// <summary>
        /// Construtor to take in the pipeline service to dictate the control.
        /// </summary>
        /// <param name="wizardHost">Wizard pipeline service</param>
        public TestConnectionDialogPage(IWizardHostService wizardHost, ConnectionType connectionType, string serverURI, System.Net.CredentialCache credentialCache, TestMethodDelegate testMethod)
        {
            // InitializeComponent loads the XAML and creates txbConnecting, txbConnectingResult
            // and grdMain, which InitializePage writes to, so it must run first.
            InitializeComponent();
            InitializePage(wizardHost,serverURI,credentialCache,testMethod);

            // Setting the type after InitializePage works because the test does not start until
            // OnActivate calls StartTestThread.
            _connectionType = connectionType;
        }
        #endregion

        #region WizardPage Implementations
        /// <summary>
        /// OnActivate starts the connection test on a background thread
        /// </summary>
        protected override bool OnActivate()
        {
            // Each activation starts a fresh test, so returning to this page repeats the check and
            // raises TestCompleted again.
            StartTestThread();

            return base.OnActivate();
        }
       

        /// <summary>
        /// OnValidate always allows the page to be left
        /// </summary>
        protected override bool OnValidate()
        {
           return true;
        }

       
        protected override bool OnDeactivate()
        {
            return base.OnDeactivate();
        }
        #endregion

        /// <summary>
        /// Event will be fired once the connection test has finished
        /// </summary>
        public event EventHandler TestCompleted;

        internal void StartTestThread()
        {
            // A new Thread is a foreground thread by default; every UI change it causes goes
            // through the Dispatcher in TestSucceeded and TestFailed.
            _thread = new Thread(TestSelectedConnection);
            _thread.Start();
        }

        /// <summary>
        /// Internal to facilitate consturctor and Test method
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="serverURI"></param>
        /// <param name="credentialCache"></param>
        private void InitializePage(IWizardHostService wizardHost, string serverURI,System.Net.CredentialCache credentialCache)
        {
            _wizardHost = wizardHost;
            _serverURI = serverURI;
            _credentialCache = credentialCache;
            
            // Only the exact empty string is caught here, so a null address passes. The failure is
            // queued on the Dispatcher and runs later, and the early return leaves the connecting
            // text and loader image unset.
            if (serverURI == string.Empty)
            {
                TestFailed("Error: The ServerURI cannot be empty.");
                return;
            }

            txbConnecting.Text = Duality.labelTestConnectionToSite.Replace("{0}", serverURI);
            txbConnectingResult.Text = "";

            // The animated loader stays until a result callback swaps it for the approve or
            // decline image.
            AddImage(Duality.LoaderImage);
        }
        /// <summary>
        /// Internal to facilitate consturctor and Test method
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="serverURI"></param>
        /// <param name="credentialCache"></param>
        /// <param name="testMethod"></param>
        private void InitializePage(IWizardHostService wizardHost, string serverURI, System.Net.CredentialCache credentialCache,TestMethodDelegate testMethod)
        {
            InitializePage(wizardHost, serverURI, credentialCache);
            // Stored after the three-argument overload, so the delegate is kept even when the
            // empty-address check returned early.
            _testMethodDelegate = testMethod;
        }

        /// <summary>
        /// Adds an image to the viewable animated image.
        /// </summary>
        /// <param name="image">Image to display</param>
        private void AddImage(System.Drawing.Bitmap image)
        {
            // Instantiate new instance of the GifImage object.
            _image = new GifImage();
            _image.Bitmap = image;

            // Set the height and width of the GifImage control.
            _image.Width = 76;
            // The image is shown at a fixed 76 by 76 size whatever the bitmap's own size.
            _image.Height = 76;
            _image.SnapsToDevicePixels=true;

            // Remove the image
            for (int i = 0; i < grdMain.Children.Count; i++)
            {
                // Only children of type MediaElement are removed; other children of the grid stay
                // in place.
                if (grdMain.Children[i] is System.Windows.Controls.MediaElement)
                {
                    grdMain.Children.Remove(grdMain.Children[i]);
                }
            }

            // Set the GifImage control into the Grid.
            System.Windows.Controls.Grid.SetRow(_image, 0);
            System.Windows.Controls.Grid.SetColumn(_image, 0);
            // The image occupies rows 0 to 3 of the first column.
            System.Windows.Controls.Grid.SetRowSpan(_image, 4);
            _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grdMain.Children.Add(_image);
        }


        private void TestSucceeded()
        {
            // BeginInvoke queues the update on the UI thread and returns at once, so the worker
            // thread ends without waiting for the redraw or for TestCompleted handlers.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                AddImage(Duality.approve);
                txbConnecting.Text = Duality.labelTestConnectionSucceeded;

                // State is set before TestCompleted is raised so handlers see Succeeded;
                // ErrorMessage is not cleared here and keeps any earlier value.
                _state = ConnectionState.Succeeded;


                if (TestCompleted != null)
                {
                    TestCompleted(this, new EventArgs());
                }

                // DispatcherOperationCallback must return an object; the value is not used.
                return null;
            }), null);
        }

        private void TestFailed(string errorMessage)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                AddImage(Duality.decline);

                txbConnecting.Text = Duality.labelTestConnectionFailed;
                // The specific failure reason goes under the general failed label.
                txbConnectingResult.Text = errorMessage;
                // Handlers of TestCompleted read ErrorMessage and State; both are updated here.
                _errorMessage = errorMessage;
                _state = ConnectionState.Failed;

                if (TestCompleted != null)
                {
                    TestCompleted(this, new EventArgs());
                }

                return null;
            }), null);
        }

        /// <summary>
        /// Used to thread the tast.
        /// </summary>
        private void TestSelectedConnection()
        {
            // Runs on the background thread, so every branch catches its own exceptions or
            // reports its failure through TestFailed.
            switch (_connectionType)
            {
                case ConnectionType.SharePointServer:
                    TestSharePointConnection();
                    break;
                case ConnectionType.SmartObjectServer:
                    TestSmartObjectServerConnection();
                    break;
                case ConnectionType.WorkflowServer:
                    TestWorkflowServerConnection();
                    break;
                case ConnectionType.WorkflowManagementServer:
                    TestWorkflowManagementServerConnection();
                    break;
                case ConnectionType.WorkflowWebServices:
                    TestRuntimeWebServicesConnection();
                    break;
                case ConnectionType.SMTPServer:
                    TestSMTPServerConnection();
                    break;
                // The address and credentials go in through TestMethodEventArgs, and TestSucceeded
                // and TestFailedMessage are read back after the delegate returns; the delegate
                // runs on this background thread, so it must not touch WPF controls directly.
                case ConnectionType.Custom:
                    if (_testMethodDelegate != null)
                    {
                        try
                        {
                            TestMethodEventArgs args = new TestMethodEventArgs();
                            args.SiteURL = _serverURI;
                            args.CredentialCache = _credentialCache;
                            _testMethodDelegate(args);

                            if (args.TestSucceeded)
                                TestSucceeded();
                            else
                                TestFailed(args.TestFailedMessage);
                        }
                        catch (Exception ex) { TestFailed(ex.Message); }
                    }
                    else
                        TestFailed("When specifying a Custom ConnectionType, make sure that a test method was specified as well");
                    break;
                case ConnectionType.Unspecified:
                    TestFailed(Duality.errorConnectionTypeNotSpcified);
                    break;
            }
        }

        private void TestWorkflowServerConnection()
        {
            try
            {
                // A false result gets a fixed message, while an exception passes its own message
                // to TestFailed.
                if (Workflow.Common.Validation.ValidateConnections.TestWorkflowServerConnection(_serverURI))
                    TestSucceeded();
                else
                    TestFailed("Unable to connect to the specified Workflow Server");
            }
            catch (Exception ex) { TestFailed(ex.Message); }
        }

        private void TestSmartObjectServerConnection()
        {
            try
            {
                if (Workflow.Common.Validation.ValidateConnections.TestSmartObjectServerConnection(_serverURI))
                    TestSucceeded();
                else
                    TestFailed("Unable to connect to the specified SmartObject Server");
            }
            catch (Exception ex) { TestFailed(ex.Message); }
        }


        private void TestRuntimeWebServicesConnection()
        { 
            try
            {
                // Besides the address, this check needs the SmartObject server connection string
                // from DesignHelper; on failure the reason is read from the static ErrorMessage of
                // ValidateConnections.
                if (Workflow.Common.Validation.ValidateConnections.TestInfoPathWebServiceConnection(_serverURI, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString()))
                    TestSucceeded();
                else
                    TestFailed(Workflow.Common.Validation.ValidateConnections.ErrorMessage);
            }
            catch (Exception ex) { TestFailed(ex.Message); }
        }

        private void TestWorkflowManagementServerConnection()
        {
            try
            {
                // Follows the Workflow Server check and reuses its failure message.
                if (Workflow.Common.Validation.ValidateConnections.TestWorkflowManagementServerConnection(_serverURI))
                    TestSucceeded();
                else
                    TestFailed("Unable to connect to the specified Workflow Server");
            }
            catch (Exception ex) { TestFailed(ex.Message); }

        }
        private void TestSMTPServerConnection()
        {
            try
            {
                if (StandardValidation.IsSMTPServer(_serverURI, true))
                    TestSucceeded();
                else
                    TestFailed("Unable to connect to the specified SMTP Server");
            }
            catch (Exception ex) { TestFailed(ex.Message); }

        }

        private void TestSharePointConnection()
        {
            // The address format is checked first, so no web service object is created for a
            // malformed URL and that case gets the invalid-URL resource message.
            if (StandardValidation.IsUrl(_serverURI))
            {
                // The using block disposes the Webs object after the check, whether it succeeded,
                // failed or threw.
                using (SourceCode.Workflow.SharePoint.Common.Webs webService = new SourceCode.Workflow.SharePoint.Common.Webs(_serverURI))
                {
                    try
                    {
                        // Exists takes the stored credential cache; when it returns false, the
                        // service's own ErrorMessage gives the reason.
                        if (webService.Exists(_credentialCache))
                            TestSucceeded();
                        else
                            TestFailed(webService.ErrorMessage);
                    }
                    catch (Exception ex)
                    {
                        TestFailed(ex.Message);
                    }
                }
            }
            else
            {
                TestFailed(Duality.errorInvalidURLSpecified);
            }
        }

        private delegate void Change();
    }
}
