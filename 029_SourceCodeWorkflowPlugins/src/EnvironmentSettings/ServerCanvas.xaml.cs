/*
 * Code-behind for a modal dialog in which the user enters or changes the server connection string.
 * On initialisation it sets the title and text box from the current settings manager and hooks the
 * connection builder's test event. Once loaded, it subscribes to the hosting modal window's OK and
 * Cancel buttons. OK validates the text, tries to connect, asks whether to continue if connecting
 * or refreshing fails, and saves the string to configuration when the user accepts. Otherwise it
 * cancels the click, so the window stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.HostClientAPI;
using SourceCode.Configuration;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Workflow.Plugins.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    public partial class ServerCanvas
    {
        /// <summary>
        /// Set in OnInitialized to the connect title when no connection string exists, and to the
        /// change-server title otherwise.
        /// </summary>
        string _popupTitleString;

        #region Fields
        const int _cdiscoPort = 49599;
        SourceCode.Framework.IModalWindow _canvasModalWindow;
        EnvironmentPlugin _environmentPlugin;
        #endregion

        #region Constructor
        public ServerCanvas(EnvironmentPlugin environmentPlugin)
        {
            // Assigned before InitializeComponent, whose initialisation raises OnInitialized,
            // because OnInitialized reads the plugin.
            _environmentPlugin = environmentPlugin;
            InitializeComponent();

            // The hosting modal window is reached through the parent chain, which is only in place
            // once the control has loaded.
            Loaded += ServerCanvas_Loaded;
        }
        #endregion

        #region Public Properties
        public SourceCode.Framework.IModalWindow CanvasModalWindow
        {
            get
            {
                return _canvasModalWindow;
            }
            set
            {
                _canvasModalWindow = value;
            }
        }
        public string PopupTitleString
        {
            get { return _popupTitleString; }
            set { _popupTitleString = value; }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// An existing connection string is copied into the text box so the user edits it instead
        /// of typing it again.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ctrlConnectionBuild.OnConnectionTest += CtrlConnectionBuild_OnConnectionTest;

            labelConnectionString.Content = _environmentPlugin.ResourceManager.GetString("labelConnectionString");
            if (string.IsNullOrEmpty(_environmentPlugin.EnvironmentSettingsManager.ConnectionString))
            {
                _popupTitleString = EnvironmentSettings.Resources.Resources.labelConnectToServer;
            }
            else
            {
                _popupTitleString = EnvironmentSettings.Resources.Resources.labelChangeServer;
                txtConnectionString.Text = _environmentPlugin.EnvironmentSettingsManager.ConnectionString;
            }

            // Let the control know the main textbox
            ctrlConnectionBuild.BoundTextBox = txtConnectionString;
        }
        #endregion

        #region Control Events
        /// <summary>
        /// The three failure results all show the same plain failure text with the exception and an
        /// OK-only dialog, and a valid connection shows a success notice. Any other result shows
        /// nothing.
        /// </summary>
        private void CtrlConnectionBuild_OnConnectionTest(object sender, ConnectionTestEventArgs e)
        {
            String windowTitle = EnvironmentSettings.Resources.Resources.lblErrorGeneric;
            String lblWarning = EnvironmentSettings.Resources.Resources.lblWarning;
            String lblInformation = EnvironmentSettings.Resources.Resources.lblInformation;
            String txtTestFailedInvalid = EnvironmentSettings.Resources.Resources.txtTestFailedInvalid;
            String txtTestSucceeded = EnvironmentSettings.Resources.Resources.txtTestSucceeded;
            String txtTestFailed = EnvironmentSettings.Resources.Resources.txtTestFailed;
            String txtTestFailedReason = EnvironmentSettings.Resources.Resources.txtTestFailedReason;

            switch (e.ConnectionTestResult)
            {
                case ConnectionTestResult.NoConnection:
                    ShowMessage(windowTitle, EnvironmentSettings.Resources.Resources.txtTestFailedPlain, e.ConnectionException, false, true);
                    break;
                case ConnectionTestResult.NoDiscoveryService:
                    ShowMessage(windowTitle, EnvironmentSettings.Resources.Resources.txtTestFailedPlain, e.ConnectionException, false, true);
                    break;
                case ConnectionTestResult.NoSecurityLabelName:
                    ShowMessage(windowTitle, EnvironmentSettings.Resources.Resources.txtTestFailedPlain, e.ConnectionException, false, true);
                    break;
                case ConnectionTestResult.ValidConnection:
                    EnvironmentPluginHelper.ShowEnvironmentInformation(_environmentPlugin.WindowHandle, lblInformation, txtTestSucceeded);
                    break;
            }
        }
        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Does nothing. Cancel never connects or saves, so the configuration stays as it was.
        /// </summary>
        internal void CanvasModalWindow_CancelClicked(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
        {
        }

        /// <summary>
        /// Passes isWarning and okOnly through to the helper and returns the button the user
        /// clicked.
        /// </summary>
        private ModalWindowButtonTypes ShowMessage(string windowTitle, string message, Exception notifyException, bool isWarning, bool okOnly)
        {
            return EnvironmentPluginHelper.ShowServerConnectionMessage(_environmentPlugin.WindowHandle, windowTitle, message, notifyException, isWarning, okOnly);
        }

        /// <summary>
        /// Offers more than an OK button, so the returned button decides whether the OK click goes
        /// ahead.
        /// </summary>
        private ModalWindowButtonTypes ShowWarningMessage(Exception notifyException)
        {
            return ShowMessage(EnvironmentSettings.Resources.Resources.lblErrorGeneric, EnvironmentSettings.Resources.Resources.lblContinueAnyway, notifyException, false, false);
        }

        /// <summary>
        /// Empty strings are skipped. A failure while updating the host server is shown in a dialog
        /// and not rethrown.
        /// </summary>
        private void SaveConnectionString(string connectionString)
        {
            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    ConfigurationManager.UpdateHostServer(connectionString);
                }
                catch (Exception generalException)
                {
                    ShowMessage(EnvironmentSettings.Resources.Resources.lblErrorGeneric, string.Empty, generalException, false, true);
                }
            }
        }

        /// <summary>
        /// Blank text after trimming shows an inline error, refocuses the box and cancels.
        /// Otherwise a connect failure is kept, and the user is asked whether to continue. If there
        /// was no failure or the user answers Ok, NotifyRefresh(true) runs. Any answer other than
        /// Ok cancels the click, and Ok saves the trimmed string.
        /// </summary>
        internal void CanvasModalWindow_OKClicked(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
        {
            String trimmedValue = txtConnectionString.Text.Trim();
            if (string.IsNullOrEmpty(trimmedValue))
            {
                _canvasModalWindow.ShowK2Error(txtConnectionString, EnvironmentSettings.Resources.Resources.errorConnectionString);
                txtConnectionString.Focus();
                e.Cancelled = true;
            }
            else
            {
                Exception validNotify = null;
                try
                {
                    _environmentPlugin.EnvironmentSettingsManager.ConnectToServer(trimmedValue);
                }
                catch (Exception connectToServerException)
                {
                    validNotify = connectToServerException;
                }

                var connectionTestResult = ModalWindowButtonTypes.Ok;
                Boolean exceptionRaised = false;
                if (validNotify != null)
                {
                    exceptionRaised = true;
                    connectionTestResult = ShowWarningMessage(validNotify);
                }

                if (connectionTestResult == ModalWindowButtonTypes.Ok)
                {
                    try
                    {
                        _environmentPlugin.NotifyRefresh(true);
                    }
                    catch (Exception refreshException)
                    {
                        // A refresh failure prompts only when the connect step did not already
                        // prompt, so one click never asks twice.
                        if (exceptionRaised == false)
                            connectionTestResult = ShowWarningMessage(refreshException);
                    }

                }

                if (connectionTestResult != ModalWindowButtonTypes.Ok)
                {
                    e.Cancelled = true;
                }
                else
                {
                    SaveConnectionString(trimmedValue);
                }
            }
        }
        #endregion

        /// <summary>
        /// The canvas's parent must be an IModalWindowCanvas, and both button handlers are attached
        /// to its window. The text is focused and selected so typing replaces it.
        /// </summary>
        void ServerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            ((this.Parent as Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.OKClicked += CanvasModalWindow_OKClicked;
            ((this.Parent as Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.CancelClicked += CanvasModalWindow_CancelClicked;
            txtConnectionString.Focus();
            txtConnectionString.SelectAll();
        }
    }
}
