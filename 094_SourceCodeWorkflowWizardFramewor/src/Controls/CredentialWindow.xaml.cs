using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;


namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Input for the credential dialog; a struct, so each copy passed to the dialog is independent
    /// of the caller's copy.
    /// </summary>
    public struct CredentialWindowSetup
    {
        public SCConnectionStringBuilder ConnectionString { get; set; }
        public SCConnectionStringBuilder FunctionalConnectionString { get; set; }
        public bool ConnectionRequired { get; set; }
        public string Title { get; set; }
        public string Description { get;set; }
        public string ContextName { get; set; }
        public string Context { get; set; }
        public string AnonymousName { get; set; }
        public string AuthenticateName { get; set; }
        public bool IsAnonymous { get; set; }
        public string HelpId { get; set; }
        public IServiceProvider ServiceProvider { get; set; }
        public string FixedLabel { get; set; }
        public string SubTitle { get; set; }
    }

    /// <summary>
    /// Interaction logic for CredentialWindow.xaml
    /// </summary>
    public partial class CredentialWindow : Window
    {
        #region Fields
        /// <summary>
        /// Placeholder shown when a user is already stored, so the existing password itself is
        /// never loaded into the box.
        /// </summary>
        private const string _sentinal = "&&&&&&&&&&&&&&&&&&&&";
        private string _username;
        private string _password;
        private string _domain;
        private string _securityLabel;
        private string _defaultLabel;
        private CredentialWindowSetup _setup;
        private Border _dragMoveArea;
        private bool _result;


        public static readonly DependencyProperty TitleBarBackgroundProperty =
                   DependencyProperty.Register("TitleBarBackground", typeof(Brush), typeof(CredentialWindow), new UIPropertyMetadata(null));

        public Brush TitleBarBackground
        {
            get { return (Brush)GetValue(TitleBarBackgroundProperty); }
            set { SetValue(TitleBarBackgroundProperty, value); }
        }
        #endregion Fields

        #region Constructors

        static CredentialWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CredentialWindow),
                                               new FrameworkPropertyMetadata(typeof(CredentialWindow)));
        }
        public CredentialWindow()
        {
            InitializeComponent();   	
        }

        public CredentialWindow(CredentialWindowSetup setup) : this()
        {
            _setup = setup;
            LoadControl();
            Loaded += CredentialWindow_Loaded;
        }

        #endregion Constructors

        #region Methods

        private void CredentialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.MyApplyTemplate();            
        }

        #region LoadControl

        private void LoadControl()
        {
            Title = _setup.Title;

            DescriptionLabel.Content = _setup.Description;

            if (!string.IsNullOrEmpty(_setup.SubTitle))
            {
                SubTitle.Text = _setup.SubTitle;
            }

            // The anonymous option appears only when both radio labels are given; otherwise
            // credentials are forced.
            bool doAnon = (_setup.AnonymousName != null) && (_setup.AuthenticateName != null);
            CredentialsRadio.Content = _setup.AuthenticateName;
            AnonymousRadio.Content = _setup.AnonymousName;
            if (!doAnon)
            {
                AnonymousStackPanel.Visibility = Visibility.Collapsed;
                CredentialsRadio.IsChecked = true;
            }
            else
            {
                if (!_setup.IsAnonymous)
                {
                    CredentialsRadio.IsChecked = true;
                }
            }

            if ((_setup.ContextName != null) && (_setup.Context != null))
            {
                ContextNameLabel.Content = _setup.ContextName;
                ContextLabel.Content = _setup.Context;
            }
            else
            {
                ContextNameLabel.Visibility = Visibility.Collapsed;
                ContextLabel.Visibility = Visibility.Collapsed;
            }

            string username = _setup.ConnectionString.UserID;
            if (!string.IsNullOrEmpty(username))
            {
                // A stored user ID such as "CALRELIO:jsmith" is shown as "jsmith"; only the first
                // colon splits, so "a:b:c" gives "b:c".
                string[] parts = username.Split(new char[] { ':' }, 2);
                if (parts.Length == 2)
                {
                    username = parts[1];
                }
            }

            if (!string.IsNullOrEmpty(_setup.ConnectionString.WindowsDomain))
            {
                UsernameTextBox.K2Field = new K2Field(new ValueTypePart(String.Format(@"{0}\{1}", _setup.ConnectionString.WindowsDomain, username)));
            }
            else
            {
                UsernameTextBox.K2Field = new K2Field(new ValueTypePart(username));
            }
            

            // With a stored user the placeholder is shown and the password counts as unchanged;
            // with none, any entry counts as changed.
            if (!string.IsNullOrEmpty(_setup.ConnectionString.UserID))
            {
                PasswordTextBox.Password = _sentinal;
            }
            else
            {
                _hasPasswordChanged = true;
            }
            // The handler is attached after the placeholder is set so that loading it does not
            // mark the password as changed.
            PasswordTextBox.PasswordChanged += PasswordTextBox_PasswordChanged;

            if (string.IsNullOrEmpty(_setup.HelpId) || (_setup.ServiceProvider == null))
            {
                InfoButton.Visibility = Visibility.Hidden;
            }

            // The label list is read from the functional connection, not the main one.
            if (string.IsNullOrEmpty(_setup.FixedLabel))
            {
                UserRoleManagerServer urm = new UserRoleManagerServer();
                try
                {
                    SCConnectionStringBuilder csb = new SCConnectionStringBuilder(_setup.FunctionalConnectionString.ConnectionString);

                    urm.CreateConnection();
                    urm.Connection.Open(csb.ConnectionString);
                    _defaultLabel = urm.GetDefaultLabelName();
                    string[] names = urm.GetLabels();
                    foreach (string name in names)
                    {
                        SecurityLabelComboBox.Items.Add(name);
                    }
                    if (!string.IsNullOrEmpty(_setup.ConnectionString.SecurityLabelName))
                    {
                        SecurityLabelComboBox.SelectedItem = _setup.ConnectionString.SecurityLabelName;
                    }
                    else
                    {
                        SecurityLabelComboBox.SelectedItem = _defaultLabel;
                    }
                }
                catch
                {
                    // If a connection is required the failure reaches the caller and the dialog is
                    // never built; otherwise the label can be typed by hand.
                    if (_setup.ConnectionRequired)
                    {
                        throw;
                    }
                    SecurityLabelComboBox.AllowUserInput = true;
                }
                finally
                {
                    // Cleanup runs whether or not loading succeeded, closing only a live
                    // connection before it is disposed.
                    if (urm != null)
                    {
                        if (urm.Connection != null)
                        {
                            if (urm.Connection.IsConnected)
                            {
                                urm.Connection.Close();
                            }
                            urm.Connection.Dispose();
                        }
                        urm.DeleteConnection();
                    }
                }
            }
            else
            {
                SecurityLabelComboBox.Visibility = Visibility.Collapsed;
                SecurityLabelLabel.Visibility = Visibility.Visible;
                SecurityLabelLabel.Content = _setup.FixedLabel;
            }
        }

        bool _hasPasswordChanged = false;

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _hasPasswordChanged = true;
        }

        #endregion LoadControl

        #region ShowDialog Methods
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="setup">The setup.</param>
        /// <param name="newConnectionString">The new connection string.</param>
        /// <returns></returns>
        public static bool ShowDialog(Window window, CredentialWindowSetup setup, out SCConnectionStringBuilder newConnectionString)
        {
            return ShowDialog(window, IntPtr.Zero, setup, out newConnectionString);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="setup">The setup.</param>
        /// <param name="newConnectionString">The new connection string.</param>
        /// <returns></returns>
        public static bool ShowDialog(IntPtr window, CredentialWindowSetup setup, out SCConnectionStringBuilder newConnectionString)
        {
            return ShowDialog(null, window, setup, out newConnectionString);
        }

        /// <summary>
        /// Creates and displays the dialog.
        /// </summary>
        /// <param name="window">A window that acts as the owner window.</param>
        /// <param name="windowPtr">A window handle that acts as the owner when no window is given.</param>
        /// <param name="setup">Provides the information necessary to setup the CredentialWindow.  Note, this function will connect
        /// to the functional server to obtains the list of available labels.  The hosting project is advised to use such a connection
        /// while reading rather than obtaining a functional connection on the production server.</param>
        /// <param name="newConnectionString">The new connection string after the Cancel or OK buttons have been activated by the user.</param>
        /// <returns>Returns a boolean value indicating whether the OK button was clicked.</returns>
        private static bool ShowDialog(Window window, IntPtr windowPtr, CredentialWindowSetup setup, out SCConnectionStringBuilder newConnectionString)
        {
            CredentialWindow creds = new CredentialWindow(setup);
            if (window != null)
            {
                creds.Owner = window;
            }
            else if (windowPtr != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(creds);
                helper.Owner = windowPtr;
            }

            creds.ShowDialog();
            // _result stays false unless OK succeeded, so closing the window any other way counts
            // as a cancel.
            bool result = creds._result;
            newConnectionString = null;
            if (result)
            {
                // The result starts as a copy of the input string, keeping every setting not shown
                // in the dialog.
                newConnectionString = new SCConnectionStringBuilder(setup.ConnectionString.ConnectionString);

                if (creds.CredentialsRadio.IsChecked ?? false)
                {
                    if (creds._hasPasswordChanged)
                    {
                        newConnectionString.Password = creds._password;
                    }
                    newConnectionString.SecurityLabelName = creds._securityLabel;
                    newConnectionString.WindowsDomain = creds._domain;
                    newConnectionString.UserID = creds._username;
                }
                else
                {
                    // Anonymous mode blanks all four credential fields in the copy.
                    newConnectionString.Password = newConnectionString.SecurityLabelName =
                    newConnectionString.WindowsDomain = newConnectionString.UserID = "";
                }
            }
            return result;
        }
        #endregion ShowDialog Method

        #region Validate Method
        /// <summary>
        /// Validates the user input.
        /// </summary>
        /// <returns>Returns a Boolean indicating whether the user input is valid.</returns>
        private bool Validate()
        {
            // Anonymous needs no input; the stored credential fields keep their earlier values,
            // which ShowDialog ignores in that mode.
            if (AnonymousRadio.IsChecked ?? false)
            {
                return true;
            }
            string data = UsernameTextBox.DesignTimeValue;
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            string[] parts = data.Split('\\');
            if (parts.Length != 2)
            {
                _username = data;
                _domain = null;
            }
            else {
                _username = parts[1];
                _domain = parts[0];
            }
            _password = PasswordTextBox.Password;
            _securityLabel = null;

            if (!string.IsNullOrEmpty(_setup.FixedLabel))
            {
                _securityLabel = _setup.FixedLabel;
            }
            // A fixed label takes priority; the combo box value is read only when there is none.
            _securityLabel = _securityLabel ?? SecurityLabelComboBox.DesignTimeValue;
            return true;
        }
        #endregion Validate Method

        #region OkButton_Click
        /// <summary>
        /// Handles the Click event of the OkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.PerformOK();
        }

        /// <summary>
        /// Handles the click event of the OK button.
        /// </summary>
        private void PerformOK()
        {
            if (this.Validate())
            {
                // OK returns true; when the placeholder is untouched, ShowDialog keeps the stored
                // password, so it is never replaced by the placeholder.
                _result = true;
                Close();
            }
        }
        #endregion OkButton_Click

        #region CancelButton_Click
        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _result = false;
            Close();
        }
        #endregion CancelButton_Click

        #region CredentialsRadio_Checked
        /// <summary>
        /// Handles the Checked event of the CredentialsRadio control.
        /// Toggles the controls.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void CredentialsRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires during XAML loading, before later controls exist; the null check skips
            // that first call.
            if (UsernameTextBox != null)
            {
                UsernameTextBox.IsEnabled = PasswordTextBox.IsEnabled = SecurityLabelComboBox.IsEnabled = (sender == CredentialsRadio);
            }
        }
        #endregion CredentialsRadio_Checked
        
        #region OnApplyTemplate
  
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // please note that the following template part is required by the container as part of the general styling procedures
            _dragMoveArea = (Border)this.GetTemplateChild("DragMoveArea");
            _dragMoveArea.PreviewMouseDown += _dragMoveArea_PreviewMouseDown;
        }

        void _dragMoveArea_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {           
                // DragMove needs the left button held down; other buttons make it throw.
                if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // OnClosing assumes a template was applied; if no template ran, _dragMoveArea is null
            // here.
            _dragMoveArea.PreviewMouseDown -= _dragMoveArea_PreviewMouseDown;              
            base.OnClosing(e);
        }
  

        #endregion OnApplyTemplate

        #region UsernameTextBox_KeyUp
        /// <summary>
        /// Handles the KeyUp event of the UsernameTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void UsernameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return moves from user to password to label, and on the label confirms; this
                // handler is only attached to the password box in the markup.
                switch ((sender as FrameworkElement).Name)
                {
                    case "UsernameTextBox":
                        PasswordTextBox.Focus();
                        break;
                    case "PasswordTextBox":
                        SecurityLabelComboBox.Focus();
                        SecurityLabelComboBox.IsDropDownOpen = true;
                        break;
                    case "SecurityLabelComboBox":
                        this.PerformOK();
                        break;
                }
            }
        }
        #endregion UsernameTextBox_KeyUp

        #region MyApplyTemplate
        private void MyApplyTemplate()
        {
            // The close button is optional in the template and, when present, acts as Cancel.
            Button closeButton = GetTemplateChild("PART_CloseButton") as Button;
            if (closeButton != null)
            {
                closeButton.Click += CancelButton_Click;
            }
        }
        #endregion MyApplyTemplate

        #region InfoButton_Click
        /// <summary>
        /// Handles the Click event of the InfoButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            IHelpService svc = (IHelpService)_setup.ServiceProvider.GetService(typeof(IHelpService));

            if (svc != null)
            {
                svc.ShowHelpForID(_setup.HelpId,true);
            }
        }
        #endregion InfoButton_Click

        #region UsernameTextBox_TextChanged
        /// <summary>
        /// Handles the TextChanged event of the UsernameTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void UsernameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The first edit clears the placeholder so it is never joined to typed text.
            if (!_hasPasswordChanged)
            {
                PasswordTextBox.Password = "";
            }
        }
        #endregion UsernameTextBox_TextChanged

        #region PasswordTextBox_KeyDown
        /// <summary>
        /// Handles the KeyDown event of the PasswordTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void PasswordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_hasPasswordChanged)
            {
                PasswordTextBox.Password = "";
            }
        }
        #endregion PasswordTextBox_KeyDown
        #endregion Methods
    }
}
