/*
 * Lets the user pick the workflow server that an IPC event connects to and how it authenticates,
 * then writes both choices into the event item and the wizard definition. Server names come from
 * the WorkflowServerField entries of the current environment. That environment is reached through
 * the process's environment library service or, when there is no process, through a settings
 * manager built from the host server setting. LoadData runs on initialization and again on each
 * activation and refills the server list, while SaveData runs only after ValidatePage passes.
 * Authentication modes are told apart by combo item names; in the clear-text mode grid rows 4 to
 * 11 are shown and the four credential boxes are required.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;
using SourceCode.Workflow.Wizards.IPC.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using System.Collections.Generic;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.IPC
{
    using Resource = SourceCode.Workflow.Wizards.IPC.Resources.Resource;
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
    public partial class ServerConnectionDetailsPage : WizardPage
    {
        #region Members
        /// <summary>
        /// Set in OnInitialized; until then ToggleControlEnability returns without changing the
        /// layout.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Kept between calls; if a later load finds no manager or no current environment, the
        /// collection from an earlier load stays in use.
        /// </summary>
        private EnvironmentFieldCollection _environmentFieldCollection;
        /// <summary>
        /// Holds name/value pairs in the same order as the server combo's items, so index i in this
        /// list matches combo index i; SaveData relies on that to map the selected index back to a
        /// field name.
        /// </summary>
        private List<KeyValuePair<string, string>> environmentFieldItemCollection;
        private KeyValuePair<string, string> environmentFieldItem;
        #endregion Members

        #region Constructors
        public ServerConnectionDetailsPage(IPCInternal dataObject)
            : base(dataObject)
        {
            this.InitializeComponent();
            // Each credential box gets a handler that is consulted when a field part is being
            // added to it.
            txtSecurityLabel.AddingFieldPart += new AddingPartHandler(txtSecurityLabel_AddingFieldPart);
            txtDomain.AddingFieldPart += new AddingPartHandler(txtDomain_AddingFieldPart);
            txtUserName.AddingFieldPart += new AddingPartHandler(txtUserName_AddingFieldPart);
            txtPassword.AddingFieldPart += new AddingPartHandler(txtPassword_AddingFieldPart);
            this.PageHelpIndex = "11008";
        }

        /// <summary>
        /// Returns false for a UserFieldPart and true for any other part; the domain and security
        /// label handlers follow the same rule, while the user name handler returns true for every
        /// part.
        /// </summary>
        private bool txtPassword_AddingFieldPart(Object sender, K2FieldPart part)
        {
            if (part is UserFieldPart) {
                return false;
            }

            return true;
        }

        private bool txtUserName_AddingFieldPart(Object sender, K2FieldPart part)
        {
            // Allow all
            return true;
        }

        private bool txtDomain_AddingFieldPart(Object sender, K2FieldPart part)
        {
            if (part is UserFieldPart) {
                return false;
            }

            return true;
        }

        private bool txtSecurityLabel_AddingFieldPart(Object sender, K2FieldPart part)
        {
            if (part is UserFieldPart) {
                return false;
            }

            return true;
        }
        #endregion Constructors

        #region Properties
        private IPCEvent Event
        {
            get { return (base.DataObject as IPCInternal).Event; }
        }

        private IPCEventItem EventItem
        {
            get { return (base.DataObject as IPCInternal).EventItem; }
        }

        private IPCWizardDefinition WizardDefinition
        {
            // Cast with as, so this is null if the event's wizard definition is some other type.
            get { return (this.Event.WizardDefinition as IPCWizardDefinition); }
        }
        #endregion Properties

        #region Event Handlers
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The flag is set before the controls are filled, so ToggleControlEnability at the end
            // of this method does its work.
            _initialized = true;

            InitializeResources();
            InitializeControls();
            LoadData();
            ToggleControlEnability();
        }

        protected override bool OnActivate()
        {
            // Reloads on every activation, so the server list and mode reflect whatever was saved
            // when the page was last validated.
            LoadData();
            ToggleControlEnability();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            bool pageIsValid = this.ValidatePage();

            if (pageIsValid) {
                SaveData();
            }

            return pageIsValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (txtUserName != null) {
                    // Removing a new delegate instance still detaches the handler added in the
                    // constructor, because delegates with the same target and method compare
                    // equal.
                    txtUserName.AddingFieldPart -= new AddingPartHandler(this.txtUserName_AddingFieldPart);
                    txtUserName.Dispose();
                    txtUserName = null;
                }

                if (txtSecurityLabel != null) {
                    txtSecurityLabel.AddingFieldPart -= new AddingPartHandler(this.txtSecurityLabel_AddingFieldPart);
                    txtSecurityLabel.Dispose();
                    txtSecurityLabel = null;
                }

                if (txtPassword != null) {
                    txtPassword.AddingFieldPart -= new AddingPartHandler(this.txtPassword_AddingFieldPart);
                    txtPassword.Dispose();
                    txtPassword = null;
                }

                if (txtDomain != null) {
                    txtDomain.AddingFieldPart -= new AddingPartHandler(this.txtDomain_AddingFieldPart);
                    txtDomain.Dispose();
                    txtDomain = null;
                }
            }

            // Cleared whether or not disposing is true.
            _environmentFieldCollection = null;
            base.Dispose(disposing);
        }
        #endregion Event Handlers

        #region Control Event Handlers
        private void cboWorkflowServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cboAuthenticationMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Called on each mode change to show or collapse the credential rows.
            this.ToggleControlEnability();
        }
        #endregion

        #region Private Helper Methods
        private void InitializeResources()
        {
            SourceCode.Workflow.WizardFramework.Localization.ResManager resourceManager = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
            resourceManager.InitializeResources(this);
        }

        private ComboBoxItem CreateComboBoxItem(string name, string text)
        {
            ComboBoxItem retval = new ComboBoxItem();
            retval.Content = text;
            // Name is what SaveData, ValidatePage and ToggleControlEnability compare against, so
            // mode matching does not depend on the localized text held in Content.
            retval.Name = name;
            return retval;
        }

        private void InitializeControls()
        {
            // Items are added in this order, so index 0 is cboAuthenticationMode1, index 1 is
            // cboAuthenticationMode2 and index 2 is cboAuthenticationMode4.
            cboAuthenticationMode.Items.Add(CreateComboBoxItem("cboAuthenticationMode1", Resource.cboAuthenticationMode1));
            cboAuthenticationMode.Items.Add(CreateComboBoxItem("cboAuthenticationMode2", Resource.cboAuthenticationMode2));
            cboAuthenticationMode.Items.Add(CreateComboBoxItem("cboAuthenticationMode4", Resource.cboAuthenticationMode4));

            txtUserName.AllowUserInput = true;
            txtUserName.SingleField = true;
            // Each box starts with a fresh field bound to the event item; LoadData replaces these
            // with the saved fields when the clear-text mode is stored.
            txtUserName.K2Field = new K2Field(Event.EventItem);
            txtUserName.ContextBrowserButton = btnUserNameContextBrowser;
            txtUserName.PluginContext = Event;

            txtSecurityLabel.AllowUserInput = true;
            txtSecurityLabel.SingleField = true;
            txtSecurityLabel.K2Field = new K2Field(Event.EventItem);
            txtSecurityLabel.ContextBrowserButton = btnSecurityLabelContext;
            txtSecurityLabel.PluginContext = Event;

            txtPassword.AllowUserInput = true;
            txtPassword.SingleField = true;
            txtPassword.K2Field = new K2Field(Event.EventItem);
            txtPassword.ContextBrowserButton = btnPasswordContextBrowser;
            txtPassword.PluginContext = Event;

            txtDomain.AllowUserInput = true;
            txtDomain.SingleField = true;
            txtDomain.K2Field = new K2Field(Event.EventItem);
            txtDomain.ContextBrowserButton = btnDomainContextBrowser;
            txtDomain.PluginContext = Event;
        }

        private void LoadData()
        {
            EnvironmentSettingsManager environmentSettingsManager = null;

            // With a process, the environment manager comes from its environment library service;
            // without one, a manager is built here and pointed at the host server.
            if ((Event.Activity.Process != null)) {
                IEnvironmentLibraryService environmentLibraryService = Event.Activity.Process.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                if (environmentLibraryService != null) {
                    environmentSettingsManager = environmentLibraryService.EnvironmentSettingsManager;
                }
            }
            else {
                environmentSettingsManager = new EnvironmentSettingsManager(false);
                string connectionString = GetConnectionString();
                environmentSettingsManager.ConnectionString = connectionString;
                // An empty host server string means no server connection is attempted.
                bool shouldDisconnect = string.IsNullOrEmpty(connectionString);
                environmentSettingsManager.InitializeSettingsManager(false);
                // The server is contacted only when the offline initialization found no
                // environment templates; it is reinitialized while connected and then
                // disconnected.
                if (!shouldDisconnect && environmentSettingsManager.EnvironmentTemplates.Count <= 0) {
                    environmentSettingsManager.ConnectToServer();
                    environmentSettingsManager.InitializeSettingsManager(true);
                    environmentSettingsManager.Disconnect();
                }
            }

            if ((environmentSettingsManager != null) && (environmentSettingsManager.CurrentEnvironment != null)) {
                _environmentFieldCollection = environmentSettingsManager.CurrentEnvironment.EnvironmentFields;
            }

            // Workflow servers
            cboWorkflowServers.Items.Clear();

            // Clearing the combo and rebuilding this list on every load keeps repeated activations
            // from adding duplicate entries.
            environmentFieldItemCollection = new List<KeyValuePair<string, string>>();
            if (_environmentFieldCollection != null) {
                foreach (EnvironmentField environmentField in _environmentFieldCollection) {
                    if (environmentField is WorkflowServerField) {
                        environmentFieldItem = new KeyValuePair<string, string>(environmentField.FieldName, environmentField.Value);
                        environmentFieldItemCollection.Add(environmentFieldItem);
                        cboWorkflowServers.Items.Add(environmentFieldItem.Key);
                    }
                }
            }

            // Without saved server parts the first entry is chosen. With them, the loop looks for
            // the entry whose name equals the design-time value stored in the wizard definition,
            // for example entries A, B, C with stored value B give index 1. If none matches, the
            // first entry is chosen.
            if (EventItem.Server.Parts.Count > 0) {
                int i = 0;
                foreach (KeyValuePair<string,string> item in environmentFieldItemCollection) {
                    if ((EventItem.Server.DesignTimeValue.Length != 0) && (item.Key == WizardDefinition.IPCServer.DesignTimeValue)) {
                        cboWorkflowServers.SelectedIndex = i;
                        break;
                    }

                    i++;
                }

                if (cboWorkflowServers.SelectedIndex == -1) {
                    cboWorkflowServers.SelectedIndex = 0;
                }
            }
            else {
                cboWorkflowServers.SelectedIndex = 0;
            }

            // The flags are checked in order and the first true one decides the mode; Anonymous
            // and Originator both select index 2, and if no flag is set the combo is left
            // unchanged.
            if (EventItem.UseIntegrated) {
                cboAuthenticationMode.SelectedIndex = 0;
            }
            else if (EventItem.UseClearText) {
                cboAuthenticationMode.SelectedIndex = 1;
                // Only the clear-text mode brings back the saved credential fields into the four
                // boxes.
                txtSecurityLabel.K2Field = EventItem.SecurityLabel;
                txtUserName.K2Field = EventItem.UserName;
                txtPassword.K2Field = EventItem.Password;
                txtDomain.K2Field = EventItem.Domain;
            }
            else if (EventItem.Anonymous) {
                cboAuthenticationMode.SelectedIndex = 2;
            }
            else if (EventItem.Originator) {
                cboAuthenticationMode.SelectedIndex = 2;
            }
        }

        private string GetConnectionString()
        {
            // An empty value leads LoadData and SaveData to skip contacting the server.
            return ConfigurationManager.HostServer;
        }

        private void SaveData()
        {
            if (cboWorkflowServers.SelectedItem != null) {
                ComboBoxItem item = cboWorkflowServers.SelectedItem as ComboBoxItem;
                int selIndex = cboWorkflowServers.SelectedIndex;
                if (selIndex != -1) {
                    // The old server reference is cleared before the environment is resolved
                    // again; if no matching field is found, Server is left with no parts.
                    EventItem.Server.Parts.Clear();

                    // Resolves the environment manager the same way LoadData does.
                    EnvironmentSettingsManager environmentSettingsManager = null;

                    if ((Event.Activity.Process != null)) {
                        IEnvironmentLibraryService environmentLibraryService = Event.Activity.Process.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                        if (environmentLibraryService != null) {
                            environmentSettingsManager = environmentLibraryService.EnvironmentSettingsManager;
                        }
                    }
                    else {
                        environmentSettingsManager = new EnvironmentSettingsManager(false);
                        string connectionString = GetConnectionString();
                        environmentSettingsManager.ConnectionString = connectionString;
                        bool shouldDisconnect = string.IsNullOrEmpty(connectionString);
                        environmentSettingsManager.InitializeSettingsManager(false);
                        if (!shouldDisconnect && environmentSettingsManager.EnvironmentTemplates.Count <= 0) {
                            environmentSettingsManager.ConnectToServer();
                            environmentSettingsManager.InitializeSettingsManager(true);
                            environmentSettingsManager.Disconnect();
                        }
                    }

                    if ((environmentSettingsManager != null) && (environmentSettingsManager.CurrentEnvironment != null)) {
                        _environmentFieldCollection = environmentSettingsManager.CurrentEnvironment.EnvironmentFields;
                    }
                    
                    if(_environmentFieldCollection != null)
                    {
                        foreach (EnvironmentField environmentField in _environmentFieldCollection) {
                            if (environmentField is WorkflowServerField) {
                                // Compares each server field's name with the pair stored at the
                                // selected index; the loop does not stop on a match, so if two
                                // fields share a name the last one wins.
                                if (environmentField.FieldName == environmentFieldItemCollection[selIndex].Key) {
                                    EventItem.Server = new K2Field(new ArtifactLibraryFieldPart(environmentField));
                                }
                            }
                        }
                    }

                    // Also stores the plain server name in the wizard definition, which LoadData
                    // reads back to reselect this entry.
                    WizardDefinition.IPCServer.Parts.Clear();
                    WizardDefinition.IPCServer.Parts.Add(new ValueTypePart(environmentFieldItemCollection[selIndex].Key));
                }
            }

            if (cboAuthenticationMode.SelectedItem != null) {
                ComboBoxItem item = cboAuthenticationMode.SelectedItem as ComboBoxItem;
                if (item != null) {
                    // Each branch sets exactly one of the four authentication flags to true and
                    // the rest to false, then returns.
                    if (string.Equals(item.Name, "cboAuthenticationMode1")) {
                        EventItem.UseIntegrated = true;
                        EventItem.UseClearText = false;
                        EventItem.Anonymous = false;
                        EventItem.Originator = false;
                        return;
                    }
                    else if (string.Equals(item.Name, "cboAuthenticationMode2")) {
                        this.EventItem.UseIntegrated = false;
                        this.EventItem.UseClearText = true;
                        this.EventItem.Anonymous = false;
                        this.EventItem.Originator = false;
                        // The clear-text mode also copies the four credential fields from the text
                        // boxes onto the event item.
                        this.EventItem.SecurityLabel = txtSecurityLabel.K2Field;
                        this.EventItem.UserName = txtUserName.K2Field;
                        this.EventItem.Password = txtPassword.K2Field;
                        this.EventItem.Domain = txtDomain.K2Field;
                        return;
                    }
                    else if (string.Equals(item.Name, "cboAuthenticationMode3")) {
                        this.EventItem.UseIntegrated = false;
                        this.EventItem.UseClearText = false;
                        this.EventItem.Anonymous = true;
                        this.EventItem.Originator = false;
                        return;
                    }
                    else if (string.Equals(item.Name, "cboAuthenticationMode4")) {
                        this.EventItem.UseIntegrated = false;
                        this.EventItem.UseClearText = false;
                        this.EventItem.Anonymous = false;
                        this.EventItem.Originator = true;
                        return;
                    }
                }
            }
        }

        private bool ValidatePage()
        {
            HideK2Error(txtUserName);
            HideK2Error(txtPassword);

            ComboBoxItem authenticationMode = cboAuthenticationMode.SelectedItem as ComboBoxItem;
            // No authentication selection fails validation without showing an error.
            if (authenticationMode == null) {
                return false;
            }

            if (cboWorkflowServers.SelectedIndex == -1) {
                ShowK2Error(cboWorkflowServers, Resource.errorIPCServer);
                return false;
            }

            // Checks do not stop at the first failure, so each empty credential box gets its own
            // error; for example, an empty user name and an empty domain produce two errors and a
            // false result.
            bool retval = true;
            if (string.Equals(authenticationMode.Name, "cboAuthenticationMode2")) {
                if (txtSecurityLabel.IsEmpty) {
                    ShowK2Error(txtSecurityLabel, Resource.Err_ConnectSecurityLabel);
                    retval = false;
                }

                if (txtUserName.IsEmpty) {
                    ShowK2Error(txtUserName, Resource.Err_ConnectUserName);
                    retval = false;
                }

                if (txtPassword.IsEmpty) {
                    ShowK2Error(txtPassword, Resource.Err_ConnectPassword);
                    retval = false;
                }

                if (txtDomain.IsEmpty) {
                    ShowK2Error(txtDomain, Resource.Err_ConnectDomain);
                    retval = false;
                }
            }

            return retval;
        }

        private void ToggleControlEnability()
        {
            if (!_initialized) {
                return;
            }

            if (cboAuthenticationMode.SelectedItem == null) {
                return;
            }

            ComboBoxItem authenticationMode = cboAuthenticationMode.SelectedItem as ComboBoxItem;
            if (authenticationMode == null) {
                return;
            }

            // In the clear-text mode, rows 4, 6, 8 and 10 size to their content and rows 5, 7, 9
            // and 11 become 8-unit spacers.
            if (string.Equals(authenticationMode.Name, "cboAuthenticationMode2", StringComparison.InvariantCultureIgnoreCase)) {
                grdMain.RowDefinitions[4].Height = GridLength.Auto;
                grdMain.RowDefinitions[5].Height = new GridLength(8);

                grdMain.RowDefinitions[6].Height = GridLength.Auto;
                grdMain.RowDefinitions[7].Height = new GridLength(8);

                grdMain.RowDefinitions[8].Height = GridLength.Auto;
                grdMain.RowDefinitions[9].Height = new GridLength(8);

                grdMain.RowDefinitions[10].Height = GridLength.Auto;
                grdMain.RowDefinitions[11].Height = new GridLength(8);
            }
            else {
                // In every other mode, errors on the four credential boxes are cleared and rows 4
                // to 11 are collapsed to zero height.
                HideK2Error(txtDomain);
                HideK2Error(txtPassword);
                HideK2Error(txtSecurityLabel);
                HideK2Error(txtUserName);

                grdMain.RowDefinitions[4].Height = new GridLength(0);
                grdMain.RowDefinitions[5].Height = new GridLength(0);

                grdMain.RowDefinitions[6].Height = new GridLength(0);
                grdMain.RowDefinitions[7].Height = new GridLength(0);

                grdMain.RowDefinitions[8].Height = new GridLength(0);
                grdMain.RowDefinitions[9].Height = new GridLength(0);

                grdMain.RowDefinitions[10].Height = new GridLength(0);
                grdMain.RowDefinitions[11].Height = new GridLength(0);
            }
        }
        #endregion Private Helper Methods
    }
}
