/*
 * Wizard page that chooses between the service account and a named user for an activity. It turns
 * a named user's password into a security token before the page counts as complete.
 * BeginAsynchronousIsComplete stores the callback and runs CheckCredentialsToken. That method
 * calls back at once, or disables the wizard buttons and requests a token through the SOAP client.
 * OnUserTokenReceived re-enables the buttons and accepts the reply only if it parses as a Guid.
 * Initialize loads saved credentials XML, and ApplyToActivity writes back either an empty string
 * or XML holding the user name and token, never the password.
 */
namespace Sourcecode.WebDesigner.Designer {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer.FrameworkInterop;
    using Sourcecode.WebDesigner.Designer.Loaders;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.Designer.ObjectModel;

    public partial class CredentialsControl : UserControl, IWizardControl, IDisposable {
        /// <summary>
        /// This is set by BeginAsynchronousIsComplete and invoked exactly once on each path of
        /// CheckCredentialsToken or OnUserTokenReceived.
        /// </summary>
        WizardContainer.AsynchronousIsCompleteFinished _onFinishedIsComplete;
        WizardContainer _wizardContainer;
        string _passwordIndicator = "ÿ" + new String(' ', 19); // 'ÿ' is a character that we never expect to see in a password, so use this as an indication that the password hasn't been changed
        /// <summary>
        /// The user name loaded by Initialize. The password is not saved, so changing this name
        /// forces a new token request.
        /// </summary>
        string _originalUserName = String.Empty;
        /// <summary>
        /// The token, stored in braced Guid form once validated, or as read from saved XML.
        /// ApplyToActivity writes it out.
        /// </summary>
        string _token = String.Empty;

        public CredentialsControl() {
            InitializeComponent();

            TopFrame.Text = Sourcecode.WebDesigner.Designer.Resources.Credentials_TopFrameHeading;
            (UseK2ServerServiceAccount).Content = Sourcecode.WebDesigner.Designer.Resources.Credentials_UseK2ServerService;
            (UseSpecifiedAccount).Content = Sourcecode.WebDesigner.Designer.Resources.Credentials_UseSpecificUserAccount;
            UserNameHeading.Text = Sourcecode.WebDesigner.Designer.Resources.Credentials_UserName;
            UserNameExample.Text = Sourcecode.WebDesigner.Designer.Resources.Credentials_UserNameExample;
            PasswordHeading.Text = Sourcecode.WebDesigner.Designer.Resources.Credentials_Password;

                // By default the service account is selected and the user-name and password fields
                // are disabled, matching the UseK2ServerServiceAccount_Checked handler.
                UseK2ServerServiceAccount.IsChecked = true;
                
                UserName.IsEnabled = false;
                Password.IsEnabled = false;
        }

        public bool WaitForAsynchronousIsComplete() {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {
            _onFinishedIsComplete = onFinishedMethod;
            // _wizardContainer must already be set through SetWizardContainer, because
            // CheckCredentialsToken uses it when a specific account is chosen.
            CheckCredentialsToken();        
        }

        private void CheckCredentialsToken() {
            if (UseK2ServerServiceAccount.IsChecked == false) {
                // disable the control while we are checking the credentials
                _wizardContainer.OverrideButtonStates(false, false, false, false);
                SavingGrid.Visibility = Visibility.Visible;
                
                // Initialize fills the password box with _passwordIndicator. If that text and the
                // original user name are both still there, the token read from the saved XML stays
                // valid.
                if ((UserName.Text != this._originalUserName) || (Password.Password != this._passwordIndicator)) {
                    // either the username or password have been changed, so we'll go and get a new credentials token
                    FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.GetSecurityTokenCompleted += new EventHandler<GetSecurityTokenCompletedEventArgs>(OnUserTokenReceived);
                    // The wizard stays disabled and SavingGrid stays visible until
                    // OnUserTokenReceived runs.
                    client.GetSecurityTokenAsync(MainApplication.MainApplicationControl.QueryString, UserName.Text, Password.Password, MainApplication.MainApplicationControl.SecurityLabel);
                } else {
                    // nothing has been changed, so we don't need to get a new credentials token
                    _onFinishedIsComplete(true);
                }
            } else {
                // we don't need to check the credentials since the user has chosen to use the service account anyway
                _onFinishedIsComplete(true);
            }
        }

        private void OnUserTokenReceived(object sender, GetSecurityTokenCompletedEventArgs e) {
            SavingGrid.Visibility = Visibility.Collapsed;
            // The button states are restored before the reply is parsed, so the wizard is usable
            // again whatever the outcome.
            _wizardContainer.OverrideButtonStates(false, false, true, true);

            try {
                string response = String.Empty;
                if (e.Error != null) {
                    // A transport failure is wrapped in an Error element, so it takes the same XML
                    // error path as an error returned by the service.
                    response = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message + "</Error>";
                } else {
                    response = e.Result;
                }

                // Check to see if the return value is a guid, or the xml of an exception

                Guid g = Guid.Empty;
                // The service returns either a Guid string or XML. If the Guid constructor throws
                // on XML or a null reply, g stays empty.
                try {
                    g = new Guid(response);
                } catch {
                    // if an exception is thrown, we know that the response was not a guid
                }
                if (g == Guid.Empty) {
                    try {
                        // An Error or error root yields the message from Page.GetErrorMessage; any
                        // other XML, or text that is not XML, shows the raw reply. Each of these
                        // reports failure.
                        XDocument xml = XDocument.Parse(response);
                        if ((xml.Root.Name == "error") || (xml.Root.Name == "Error")) {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToValidateUsername + " - " + Page.GetErrorMessage(xml), false);
                            _onFinishedIsComplete(false);
                        } else {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToValidateUsername + " - " + response, false);
                            _onFinishedIsComplete(false);
                        }
                    } catch {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToValidateUsername + " - " + response, false);
                        _onFinishedIsComplete(false);
                    }
                } else {
                    // The "B" format adds braces and hyphens;
                    // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" is stored as
                    // "{3f2504e0-4f89-11d3-9a0c-0305e82c3301}".
                    _token = g.ToString("B");
                    _onFinishedIsComplete(true);
                }
            } catch (Exception ex) {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToValidateUsername + " - " + ex.Message, false);
                _onFinishedIsComplete(false);
            }
        }

        /// <summary>
        /// This synchronous check only verifies that both fields are filled in when a specific
        /// account is chosen. The token itself is checked in CheckCredentialsToken.
        /// </summary>
        public bool IsComplete(bool showMessages) {
            if (UseK2ServerServiceAccount.IsChecked == true) return true;
            if (!HasSpecifiedUsernameAndPassword(showMessages)) return false;
            return true;
        }

        private bool HasSpecifiedUsernameAndPassword(bool showMessages) {
            if (String.IsNullOrEmpty(UserName.Text)) {
                if (showMessages) {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityCredentials_NoUsername, false);
                }
                return false;
            }
            if (String.IsNullOrEmpty(Password.Password)) {
                if (showMessages) {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityCredentials_NoPassword, false);
                }
                return false;
            }
            return true;
        }

        public void ApplyToActivity(Activity activity) {
            if (UseK2ServerServiceAccount.IsChecked == true) {
                activity.CredentialsXml = string.Empty;
            } else {
                // The user name and token are wrapped in CDATA, so characters such as < or & in
                // the name do not break the XML. Initialize reads the same UserName and Token
                // elements back.
                activity.CredentialsXml = @"<Credentials><UserName><![CDATA[" + this.UserName.Text + @"]]></UserName><Token><![CDATA[" + _token + @"]]></Token></Credentials>";
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer) {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated() { }

        public void OnDeactivated() { }

        public string PageTitle {
            get { return Sourcecode.WebDesigner.Designer.Resources.CredentialsTitle; }
        }

        public string PageHeading {
            get { return string.Empty; }
        }

        /// <summary>
        /// The wizard page has a fixed size of 370 by 173.
        /// </summary>
        public double RequiredHeight {
            get { return 173; }
        }

        public double RequiredWidth {
            get { return 370; }
        }

        public bool RequiresContextBrowser {
            get { return false; }
        }

        public bool RequiresIcon {
            get { return true; }
        }

        public bool RequiresUsersSearch {
            get { return false; }
        }

        public bool BeforeNext() {
            return true;
        }

        public bool BeforeBack() {
            return true;
        }

        public bool ForceAllowNextButton() {
            return false;
        }

        public bool ForceAllowBackButton() {
            return false;
        }

        public bool TryFinish() {
            return true;
        }

        public Point Location { get; set; }

        public void OnClose() { }

        public bool ContextBrowserUsesSilverlightDragDrop {
            get { return true; }
        }

        public string ContextBrowserType {
            get { return String.Empty; }
        }

        public string ContextBrowserHeading {
            get { return string.Empty; }
        }

        public bool ShowDataFieldsInContextBrowser {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return false; }
        }

        public void SetDragPanel(Panel panel) {
            //no implementation here
        }

        public bool IsMinMaxButtonEnabled { get; set; }
        public void OnPageSizeMaximized(Size newSize) { }
        public void OnPageSizeRestored() { }

        /// <summary>
        /// -1 is returned as the help id for this page.
        /// </summary>
        public int HelpId {
            get { return -1; }
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) {
        }

        /// <summary>
        /// An empty or null xml leaves the service-account defaults from the constructor. Otherwise
        /// the root must hold UserName and Token elements, as written by ApplyToActivity.
        /// </summary>
        internal void Initialize(string xml) {
            if (!String.IsNullOrEmpty(xml)) {
                XDocument x = XDocument.Parse(xml);
                UseK2ServerServiceAccount.IsChecked = false;
                UseSpecifiedAccount.IsChecked = true;
                UserName.Text = x.Root.Element("UserName").Value;
                this._originalUserName = x.Root.Element("UserName").Value;
                this._token = x.Root.Element("Token").Value;
                // The sentinel stands in for the unknown password, so an untouched box is
                // recognised in CheckCredentialsToken and the stored token is reused.
                Password.Password = this._passwordIndicator;
            }
            
        }

        private void UseK2ServerServiceAccount_Checked(object sender, RoutedEventArgs e) {
            UserName.IsEnabled = false;
            Password.IsEnabled = false;
        }

        private void UseSpecifiedAccount_Checked(object sender, RoutedEventArgs e) {
            UserName.IsEnabled = true;
            Password.IsEnabled = true;
        }

        #region IDisposable Members

        public void Dispose() {
            _wizardContainer = null;
        }
        #endregion

        /// <summary>
        /// Any change to the user name clears the password. The box then no longer holds the
        /// sentinel, so a new password is needed and a new token is requested.
        /// </summary>
        private void UserName_TextChanged(object sender, TextChangedEventArgs e) {
            this.Password.Password = String.Empty;
        }
    }
}
