/*
 * Lets the user edit up to five kinds of connection setting: workflow server, SmartObject server,
 * SMTP server, workflow management server and the workflow web services URL. Each setting is a
 * RequiredSetting whose Type selects the matching K2TextBox. When the plugin context is set, the
 * page configures the text boxes, loads each setting's field into its box, and shows only the rows
 * and group titles for the setting types in the list. On validation every present box is checked,
 * and a bare server host name may be rewritten into a connection string with a default port. Only
 * when all checks pass does SaveData copy the boxes' parts back into the settings. A failed
 * validation is remembered and rerun when the page is shown again, and each test button opens a
 * connection-test dialog with its box's design-time value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.AdvancedSettings
{
    /// <summary>
    /// Interaction logic for AdvancedSettingsPage.xaml
    /// </summary>
    public partial class AdvancedSettingsPage
    {
        #region Members

        private const int DefaultWorkflowServerPort = 5252;
        private const int DefaultWorkflowManagementServer = 5555;
        private const int DefaultSmartObjectServerPort = 5555;

        /// <summary>
        /// The settings this page edits. LoadData, SaveData, ToggleSettingVisibility and
        /// ValidatePage each walk this list and branch on every entry's Type, so an entry whose
        /// Type matches none of the five field types is passed over by all four. Set by the
        /// internal constructor and the RequiredSettings setter, and set to null by Dispose.
        /// </summary>
        private List<RequiredSetting> _requiredSettings;
        /// <summary>
        /// Released and cleared in Dispose when set; the test-button handlers each build their own
        /// local dialog instead of storing one here.
        /// </summary>
        private TestServerConnectionDialog _testServerConnectionDialog;
        /// <summary>
        /// Holds the inverse of the last completed OnValidate result, so OnAfterPageDisplayed knows
        /// whether to run validation again.
        /// </summary>
        private bool _pageInErrorState;

        #endregion

        #region Constructors

        /// <summary>
        /// Converts the type-to-field dictionary into list form through RequiredSetting.GetSettings
        /// and chains to the internal constructor, which does all the setup; the help index is set
        /// again after that constructor returns.
        /// </summary>
        public AdvancedSettingsPage(Dictionary<Type, K2Field> requiredSettings, PropertyWizard baseWizard)
            : this(RequiredSetting.GetSettings(requiredSettings, false), baseWizard)
        {
            PageHelpIndex = "46001";
        }

        internal AdvancedSettingsPage(List<RequiredSetting> requiredSettings, PropertyWizard baseWizard)
        {
            PageHelpIndex = "46001";
            
            // The wizard is assigned first because later steps, such as InitializeK2Controls and
            // the error dialogs, reach the host through it.
            Wizard = baseWizard;
            // The list is checked by ManageAdvancedSettings before it is stored, so the page keeps
            // only a list that has gone through this check.
            ManageAdvancedSettings.ValidateRequiredSettings(requiredSettings);
            _requiredSettings = requiredSettings;
            // Creates the XAML-named controls; the Click subscriptions below need the buttons to
            // exist, so they must come after this call.
            InitializeComponent();
            // Each handler attached here is detached again in Dispose, so adding a test button
            // means updating both places.
            btnTestWorkflowServerConnection.Click += btnTestWorkflowServerConnection_Click;
            btnTestSmartObjectServerConnection.Click += btnTestSmartObjectServerConnection_Click;
            btnTestSMTPServerConnection.Click += btnTestSMTPServerConnection_Click;
            btnTestWorkflowManagementServerConnection.Click += btnTestWorkflowManagementServerConnection_Click;
            btnTestWorkflowWebServicesUrlConnection.Click += btnTestWorkflowWebServicesUrlConnection_Click;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the stored list itself, so any change a caller makes to it is what LoadData,
        /// SaveData and validation then work on.
        /// </summary>
        internal List<RequiredSetting> TempRequiredSettings
        {
            get { return _requiredSettings; }
        }

        public Dictionary<Type, K2Field> RequiredSettings
        {
            // The dictionary is rebuilt from the list through RequiredSetting.UpdateSettings on
            // every read.
            get { return RequiredSetting.UpdateSettings(_requiredSettings); }
            // Replacing the list does not reload the text boxes or change which rows are shown;
            // LoadData and ToggleSettingVisibility must run afterwards for the new settings to
            // appear.
            set { _requiredSettings = RequiredSetting.GetSettings(value, false); }
        }

        #endregion

        #region Methods

        #region Overriden Event Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Marks the page enabled once the base class has finished its own initialization.
            Enabled = true;
        }

        /// <summary>
        /// Activation always succeeds; loading and layout happen in OnSetPluginContext instead.
        /// </summary>
        protected override bool OnActivate()
        {
            return true;
        }

        /// <summary>
        /// Leaving the page is not blocked here; checking and saving the settings happen in
        /// OnValidate.
        /// </summary>
        protected override bool OnDeactivate()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Stop, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.labelErrorDialogTitle, ex.Message, Framework.ModalWindowButtonTypes.OK);
                return false;
            }
        }

        /// <summary>
        /// This is the page's commit point. Settings are written back only when every shown box
        /// validates, so a failure in any one box leaves all RequiredSetting fields as they were.
        /// An exception is shown in a modal stop dialog and reported as a failed validation, and on
        /// that path _pageInErrorState keeps its previous value.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
                bool retValue = ValidatePage();
                if (retValue)
                    SaveData();

                // Remembering the failure lets OnAfterPageDisplayed run these checks again the
                // next time the page appears.
                _pageInErrorState = !retValue;
                return retValue;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Stop, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.labelErrorDialogTitle, ex.Message, Framework.ModalWindowButtonTypes.OK);
                return false;
            }
        }

        /// <summary>
        /// The order matters: resources come first, the text boxes then get their context service,
        /// filters and default types, LoadData then assigns the settings' fields to those
        /// configured boxes, and finally visibility is decided from the same settings list.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            ManageAdvancedSettings.InitializeResources(this);

            InitializeK2Controls();
            LoadData();
            ToggleSettingVisibility();
        }

        protected override void OnAfterPageDisplayed()
        {
            base.OnAfterPageDisplayed();

            // Runs the checks again so the error markers from the last failed attempt reappear; if
            // they now pass, the data is saved and the flag is cleared.
            if (_pageInErrorState)
                OnValidate();
        }

        #endregion

        #region Overriden Framework Methods

        /// <summary>
        /// Detaches every test-button handler, disposes the stored dialog and the five K2TextBox
        /// controls, then nulls these references and the settings list. The nulling runs whatever
        /// the value of disposing, so no other method of the page may be called after this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each reference is checked for null before use, so only controls that are
                // actually set are detached or disposed.
                if (btnTestWorkflowServerConnection != null)
                    btnTestWorkflowServerConnection.Click -= btnTestWorkflowServerConnection_Click;
                if (btnTestSmartObjectServerConnection != null)
                    btnTestSmartObjectServerConnection.Click -= btnTestSmartObjectServerConnection_Click;
                if (btnTestSMTPServerConnection != null)
                    btnTestSMTPServerConnection.Click -= btnTestSMTPServerConnection_Click;
                if (btnTestWorkflowManagementServerConnection != null)
                    btnTestWorkflowManagementServerConnection.Click -= btnTestWorkflowManagementServerConnection_Click;
                if (btnTestWorkflowWebServicesUrlConnection != null)
                    btnTestWorkflowWebServicesUrlConnection.Click -= btnTestWorkflowWebServicesUrlConnection_Click;

                if (_testServerConnectionDialog != null)
                    _testServerConnectionDialog.Dispose();

                if (txtWorkflowServer != null)
                    txtWorkflowServer.Dispose();
                if (txtSmartObjectServer != null)
                    txtSmartObjectServer.Dispose();
                if (txtSmtpServer != null)
                    txtSmtpServer.Dispose();
                if (txtWorkflowWebServicesUrl != null)
                    txtWorkflowWebServicesUrl.Dispose();
                if (txtWorkflowManagementServer != null)
                    txtWorkflowManagementServer.Dispose();
            }
            btnTestWorkflowServerConnection = null;
            btnTestSmartObjectServerConnection = null;
            btnTestSMTPServerConnection = null;
            btnTestWorkflowManagementServerConnection = null;
            btnTestWorkflowWebServicesUrlConnection = null;
            _testServerConnectionDialog = null;

            txtWorkflowServer = null;
            txtSmartObjectServer = null;
            txtSmtpServer = null;
            txtWorkflowWebServicesUrl = null;
            txtWorkflowManagementServer = null;

            // Dropping the list means later calls to LoadData, SaveData, ToggleSettingVisibility
            // or ValidatePage would fail on a null list.
            _requiredSettings = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Initialization & Data Import/Export Methods

        /// <summary>
        /// Configures the five editable boxes the same way, apart from the default field type and
        /// the browse button. Each box is registered with the wizard's context service, accepts
        /// typed input, may hold several parts because SingleField is false, and restricts browsing
        /// to ArtifactLibraryFieldPart items. All five boxes share the single filter array created
        /// here.
        /// </summary>
        private void InitializeK2Controls()
        {
            Type[] fieldPartFilter = new Type[] {typeof (Design.ArtifactLibraryFieldPart)};

            Shared.AddContextService(txtWorkflowServer, Wizard);
            txtWorkflowServer.Name = "test";
            txtWorkflowServer.AllowUserInput = true;
            txtWorkflowServer.SingleField = false;
            txtWorkflowServer.FieldPartFilter = fieldPartFilter;
            // DefaultTypeToSelect ties each box to the setting kind that LoadData, SaveData and
            // ValidatePage map onto it.
            txtWorkflowServer.DefaultTypeToSelect = typeof (WorkflowServerField);
            txtWorkflowServer.ContextBrowserButton = btnWorkflowServerContextBrowser;

            Shared.AddContextService(txtSmartObjectServer, Wizard);
            txtSmartObjectServer.AllowUserInput = true;
            txtSmartObjectServer.SingleField = false;
            txtSmartObjectServer.FieldPartFilter = fieldPartFilter;
            txtSmartObjectServer.DefaultTypeToSelect = typeof (SmartObjectField);
            txtSmartObjectServer.ContextBrowserButton = btnSmartObjectServerContextBrowser;       

            Shared.AddContextService(txtSmtpServer, Wizard);
            txtSmtpServer.AllowUserInput = true;
            txtSmtpServer.SingleField = false;
            txtSmtpServer.FieldPartFilter = fieldPartFilter;
            txtSmtpServer.DefaultTypeToSelect = typeof(SMTPField);
            txtSmtpServer.ContextBrowserButton = btnSmtpServerContextBrowser;     

            Shared.AddContextService(txtWorkflowWebServicesUrl, Wizard);
            txtWorkflowWebServicesUrl.AllowUserInput = true;
            txtWorkflowWebServicesUrl.SingleField = false;
            txtWorkflowWebServicesUrl.FieldPartFilter = fieldPartFilter;
            txtWorkflowWebServicesUrl.DefaultTypeToSelect = typeof(WebServiceField);
            txtWorkflowWebServicesUrl.ContextBrowserButton = btnWorkflowWebServicesUrlContextBrowser; 

            Shared.AddContextService(txtWorkflowManagementServer, Wizard);
            txtWorkflowManagementServer.AllowUserInput = true;
            txtWorkflowManagementServer.SingleField = false;
            txtWorkflowManagementServer.FieldPartFilter = fieldPartFilter;
            txtWorkflowManagementServer.DefaultTypeToSelect = typeof(WorkflowManagementServerField);
            txtWorkflowManagementServer.ContextBrowserButton = btnWorkflowManagementServerContextBrowser;
        }

        /// <summary>
        /// Assigns each setting's Field to the text box that matches its Type, then calls
        /// GetDefaultField on that box. If two entries share a Type, the later one wins because it
        /// is assigned to the same box again. Also called by PreInitialize, which does not
        /// configure the boxes or update visibility.
        /// </summary>
        internal void LoadData()
        {            
            foreach (var requiredSetting in _requiredSettings)
            {
                if (requiredSetting.Type.Equals(typeof(WorkflowServerField)))
                {
                    txtWorkflowServer.K2Field = requiredSetting.Field;
                    txtWorkflowServer.GetDefaultField();
                }
                else if(requiredSetting.Type.Equals(typeof(SmartObjectField)))
                {
                    txtSmartObjectServer.K2Field = requiredSetting.Field;
                    txtSmartObjectServer.GetDefaultField();
                }
                else if (requiredSetting.Type.Equals(typeof(SMTPField)))
                {
                    txtSmtpServer.K2Field = requiredSetting.Field;
                    txtSmtpServer.GetDefaultField();
                }
                else if (requiredSetting.Type.Equals(typeof(WebServiceField)))
                {
                    txtWorkflowWebServicesUrl.K2Field = requiredSetting.Field;
                    txtWorkflowWebServicesUrl.GetDefaultField();
                }
                else if (requiredSetting.Type.Equals(typeof(WorkflowManagementServerField)))
                {
                    txtWorkflowManagementServer.K2Field = requiredSetting.Field;
                    txtWorkflowManagementServer.GetDefaultField();
                }
            }           
        }

        /// <summary>
        /// Mirrors LoadData. For each setting, the parts now in the matching box are copied into
        /// the setting's field. It is called only from OnValidate after ValidatePage has passed, so
        /// the settings receive the boxes' contents as they stand after validation. For example, a
        /// bare host typed into the workflow server box arrives here as a single ValueTypePart
        /// holding the rebuilt connection string with port 5252.
        /// </summary>
        private void SaveData()
        {
            foreach (var requiredSetting in _requiredSettings)
            {
                if (requiredSetting.Type.Equals(typeof(WorkflowServerField)))
                {
                    SetField(requiredSetting.Field, txtWorkflowServer);
                }
                else if (requiredSetting.Type.Equals(typeof(SmartObjectField)))
                {
                    SetField(requiredSetting.Field, txtSmartObjectServer);                  
                }
                else if (requiredSetting.Type.Equals(typeof(SMTPField)))
                {
                    SetField(requiredSetting.Field, txtSmtpServer);
                }
                else if (requiredSetting.Type.Equals(typeof(WebServiceField)))
                {
                    SetField(requiredSetting.Field, txtWorkflowWebServicesUrl);
                }
                else if (requiredSetting.Type.Equals(typeof(WorkflowManagementServerField)))
                {
                    SetField(requiredSetting.Field, txtWorkflowManagementServer);
                }
            }
        }

        /// <summary>
        /// The box's parts are snapshotted into an array before the target is cleared. This keeps
        /// the copy correct even if the box and the setting hold the same field object, because
        /// clearing the target would otherwise empty the source before AddRange reads it.
        /// </summary>
        private void SetField(K2Field settingField, K2TextBox k2Textbox)
        {
            var sourceParts = k2Textbox.K2Field.Parts.ToArray();
            settingField.Parts.Clear();
            settingField.Parts.AddRange(sourceParts);
        }

        #endregion

        #region Visibility Toggle Methods

        /// <summary>
        /// Starts with everything collapsed, then reveals one row and its group title for each
        /// setting type present. The four server kinds share the Servers title, while the web
        /// services URL uses the Web Services title. For example, the settings {SMTPField,
        /// WebServiceField} show the Servers title with only the SMTP row, plus the Web Services
        /// title with the URL row. Revealing a title more than once has no extra effect because it
        /// only sets Visible again.
        /// </summary>
        private void ToggleSettingVisibility()
        {
            CollapseAllControls();

            foreach (var requiredSetting in _requiredSettings)
            {
                if (requiredSetting.Type.Equals(typeof(WorkflowServerField)))
                {
                    MakeVisibleServersControls();
                    MakeVisibleWFServerControls();
                }
                else if (requiredSetting.Type.Equals(typeof(SmartObjectField)))
                {
                    MakeVisibleServersControls();
                    MakeVisibleSOServerControls();
                }
                else if (requiredSetting.Type.Equals(typeof(SMTPField)))
                {
                    MakeVisibleServersControls();
                    MakeVisibleSMTPServerControls();
                }
                else if (requiredSetting.Type.Equals(typeof(WorkflowManagementServerField)))
                {
                    MakeVisibleServersControls();
                    MakeVisibleWFMgntServerControls();
                }
                else if (requiredSetting.Type.Equals(typeof(WebServiceField)))
                {
                    MakeVisibleWebServicesControls();
                    MakeVisibleWFWSUrlControls();
                }
            }
        }

        /// <summary>
        /// Hides every group title and every row, so nothing stays visible from an earlier pass
        /// over a different settings list.
        /// </summary>
        private void CollapseAllControls()
        {
            CollapseServersControls();
            CollapseWFServerControls();
            CollapseSOServerControls();
            CollapseSMTPServerControls();
            CollapseWFMgntServerControls();
            CollapseWebServicesTitleControls();
            CollapseWFWSUrlControls();
        }

        /// <summary>
        /// The title above the server rows, revealed by any of the four server setting kinds.
        /// </summary>
        private void MakeVisibleServersControls()
        {
            txbServersTitle.Visibility = Visibility.Visible;
        }

        private void CollapseServersControls()
        {
            txbServersTitle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The title above the web services URL row, revealed only by a WebServiceField setting.
        /// </summary>
        private void MakeVisibleWebServicesControls()
        {
            txbWebServicesTitle.Visibility = Visibility.Visible;
        }

        private void CollapseWebServicesTitleControls()
        {
            txbWebServicesTitle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each row helper switches the four controls of one setting together: label, text box,
        /// browse button and test button. A new row needs a matching Make/Collapse pair here, a
        /// call in CollapseAllControls and a branch in ToggleSettingVisibility.
        /// </summary>
        private void MakeVisibleWFServerControls()
        {
            lblWorkflowServer.Visibility = Visibility.Visible;
            txtWorkflowServer.Visibility = Visibility.Visible;
            btnWorkflowServerContextBrowser.Visibility = Visibility.Visible;
            btnTestWorkflowServerConnection.Visibility = Visibility.Visible;
        }

        private void CollapseWFServerControls()
        {
            lblWorkflowServer.Visibility = Visibility.Collapsed;
            txtWorkflowServer.Visibility = Visibility.Collapsed;
            btnWorkflowServerContextBrowser.Visibility = Visibility.Collapsed;
            btnTestWorkflowServerConnection.Visibility = Visibility.Collapsed;
        }

        private void MakeVisibleSOServerControls()
        {
            lblSmartObjectServer.Visibility = Visibility.Visible;
            txtSmartObjectServer.Visibility = Visibility.Visible;
            btnSmartObjectServerContextBrowser.Visibility = Visibility.Visible;
            btnTestSmartObjectServerConnection.Visibility = Visibility.Visible;
        }

        private void CollapseSOServerControls()
        {
            lblSmartObjectServer.Visibility = Visibility.Collapsed;
            txtSmartObjectServer.Visibility = Visibility.Collapsed;
            btnSmartObjectServerContextBrowser.Visibility = Visibility.Collapsed;
            btnTestSmartObjectServerConnection.Visibility = Visibility.Collapsed;
        }

        private void MakeVisibleSMTPServerControls()
        {
            lblSmtpServer.Visibility = Visibility.Visible;
            txtSmtpServer.Visibility = Visibility.Visible;
            btnSmtpServerContextBrowser.Visibility = Visibility.Visible;
            btnTestSMTPServerConnection.Visibility = Visibility.Visible;
        }

        private void CollapseSMTPServerControls()
        {
            lblSmtpServer.Visibility = Visibility.Collapsed;
            txtSmtpServer.Visibility = Visibility.Collapsed;
            btnSmtpServerContextBrowser.Visibility = Visibility.Collapsed;
            btnTestSMTPServerConnection.Visibility = Visibility.Collapsed;
        }

        private void MakeVisibleWFMgntServerControls()
        {
            lblWorkflowManagementServer.Visibility = Visibility.Visible;
            txtWorkflowManagementServer.Visibility = Visibility.Visible;
            btnWorkflowManagementServerContextBrowser.Visibility = Visibility.Visible;
            btnTestWorkflowManagementServerConnection.Visibility = Visibility.Visible;
        }

        private void CollapseWFMgntServerControls()
        {
            lblWorkflowManagementServer.Visibility = Visibility.Collapsed;
            txtWorkflowManagementServer.Visibility = Visibility.Collapsed;
            btnWorkflowManagementServerContextBrowser.Visibility = Visibility.Collapsed;
            btnTestWorkflowManagementServerConnection.Visibility = Visibility.Collapsed;
        }

        private void MakeVisibleWFWSUrlControls()
        {
            lblWorkflowWebServicesUrl.Visibility = Visibility.Visible;
            txtWorkflowWebServicesUrl.Visibility = Visibility.Visible;
            btnWorkflowWebServicesUrlContextBrowser.Visibility = Visibility.Visible;
            btnTestWorkflowWebServicesUrlConnection.Visibility = Visibility.Visible;
        }

        private void CollapseWFWSUrlControls()
        {
            lblWorkflowWebServicesUrl.Visibility = Visibility.Collapsed;
            txtWorkflowWebServicesUrl.Visibility = Visibility.Collapsed;
            btnWorkflowWebServicesUrlContextBrowser.Visibility = Visibility.Collapsed;
            btnTestWorkflowWebServicesUrlConnection.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Focuses the first visible box in the order checked here and stops at the first match. If
        /// none of these four boxes is visible, focus is left where it is.
        /// </summary>
        private void SetFocus()
        {
            if(txtWorkflowServer.Visibility == Visibility.Visible)
            {
                txtWorkflowServer.Focus();
                return;
            }
            if (txtSmartObjectServer.Visibility == Visibility.Visible)
            {
                txtSmartObjectServer.Focus();
                return;
            }
            if (txtSmtpServer.Visibility == Visibility.Visible)
            {
                txtSmtpServer.Focus();
                return;
            }
            if (txtWorkflowWebServicesUrl.Visibility == Visibility.Visible)
            {
                txtWorkflowWebServicesUrl.Focus();
                return;
            }
        }

        private bool ContainsCorrectSegments(string value)
        {
            var uri = new Uri(value);
            return uri.Segments[0].Equals("/");

        }

        /// <summary>
        /// Only "Waiting" switches the host to the busy cursor; "Reset" and any other string,
        /// including null, which C# sends to the default branch, restore the normal cursor.
        /// </summary>
        private void SetMouseCursor(string sStyle)
        {
            switch (sStyle)
            {
                case "Waiting":
                    Wizard.Host.ChangeMouseCursorToWaiting();
                    break;
                case "Reset":
                    Wizard.Host.ResetMouseCursor();
                    break;
                default:
                    Wizard.Host.ResetMouseCursor();
                    break;
            }
        }

        /// <summary>
        /// Only fills the boxes from the current settings; it does not configure the boxes or
        /// change which rows are shown.
        /// </summary>
        public void PreInitialize()
        {
            LoadData();
        }
       
        /// <summary>
        /// Turns a bare host name into a full connection string with a default port. A value
        /// containing "=" is treated as a connection string already; otherwise it becomes "host="
        /// plus the value. Returns false on a FormatException, which also shows an error marker,
        /// and false on an IndexOutOfRangeException, which shows none; otherwise it returns true,
        /// whether or not anything was rewritten.
        /// </summary>
        private bool SetDefaultConnectionStringIfOnlyServerNameIsSpecified(K2TextBox textBox, uint port)
        {
            var serverNameProvided = textBox.DesignTimeValue.Contains("=");

            try
            {
                var connectionString = serverNameProvided
                                   ? textBox.DesignTimeValue
                                   : string.Format("host={0}", textBox.DesignTimeValue);

                var connection = new SCConnectionStringBuilder(connectionString);

                // Example: "srv01" becomes "host=srv01". If the builder then reports port 0 and
                // the box holds only literal parts, the workflow server gets port 5252. A field
                // with any non-literal part is parsed but left as entered, even when it has no
                // port.
                if (connection.Port == 0 && IsOnlyValueType(textBox.K2Field))
                {
                    connection.Port = port;

                    // The box's field is replaced by a single literal part holding the rebuilt
                    // string; SaveData later copies this part into the setting.
                    textBox.K2Field = new K2Field(new[] { new Design.ValueTypePart(connection.ConnectionString) });
                }
            }
            catch(FormatException)
            {
                // This message is a literal English string, while the other checks take their
                // messages from resources.
                ShowK2Error(textBox, "Connection string is not in a correct format.");
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when every part is a ValueTypePart. The loop stops at the first other kind of part,
        /// and an empty field returns true because there is nothing to reject.
        /// </summary>
        private bool IsOnlyValueType(K2Field field)
        {
            var isOnlyValueType = true;

            foreach (var k2FieldPart in field.Parts)
            {
                if (k2FieldPart is Workflow.Design.ValueTypePart) continue;
                isOnlyValueType = false;
                break;
            }

            return isOnlyValueType;
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Runs the check for every setting instead of stopping at the first failure, so each bad
        /// box gets its own error marker in one pass; the result is true only if every check
        /// passes. Checks can rewrite a box's contents, such as adding a default port, even when
        /// another box fails. Those rewrites stay in the boxes and reach the settings only on a
        /// later fully successful validation.
        /// </summary>
        private bool ValidatePage()
        {
            bool returnValue = true;
            foreach (var requiredSetting in TempRequiredSettings)
            {
                if (requiredSetting.Type.Equals(typeof(WebServiceField)))
                {
                    if (!ValidateWebServiceTextBox())
                    {
                        returnValue = false;
                    }
                }
                else if (requiredSetting.Type.Equals(typeof(WorkflowServerField)))
                {
                    if (!ValidateWorkflowServerTextBox())
                    {
                        returnValue = false;
                    }
                }
                else if (requiredSetting.Type.Equals(typeof(SMTPField)))
                {
                    if (!ValidateSmtpServerTextBox())
                    {
                        returnValue = false;
                    }
                }
                else if (requiredSetting.Type.Equals(typeof(SmartObjectField)))
                {
                    if (!ValidateSmartObjectServerTextBox())
                    {
                        returnValue = false;
                    }
                }
                else if (requiredSetting.Type.Equals(typeof(WorkflowManagementServerField)))
                {
                    if (!ValidateWorkflowManagementServerTextBox())
                    {
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }
       
        /// <summary>
        /// Two emptiness checks run in order: IsEmpty on the box, then the trimmed design-time
        /// value, so a value of only spaces gets the generic design-time message. A value that
        /// passes goes on to the connection-string step with default port 5252.
        /// </summary>
        private bool ValidateWorkflowServerTextBox()
        {
            if (txtWorkflowServer.IsEmpty)
            {
                ShowK2Error(txtWorkflowServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorWorkflowServerEmpty);
                return false;
            }
            if (String.IsNullOrEmpty(txtWorkflowServer.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtWorkflowServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorDesignTimeValueEmpty);
                return false;
            }
            return SetDefaultConnectionStringIfOnlyServerNameIsSpecified(txtWorkflowServer, 5252);
        }

        /// <summary>
        /// Follows the same pattern as the workflow server check, but supplies port 5555 when none
        /// is given.
        /// </summary>
        private bool ValidateSmartObjectServerTextBox()
        {
            if (txtSmartObjectServer.IsEmpty)
            {
                ShowK2Error(txtSmartObjectServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorSmartObjectServerEmpty);
                return false;
            }
            if (String.IsNullOrEmpty(txtSmartObjectServer.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtSmartObjectServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorDesignTimeValueEmpty);
                return false;
            }
            return SetDefaultConnectionStringIfOnlyServerNameIsSpecified(txtSmartObjectServer, 5555);
        }
      
        /// <summary>
        /// SMTP entries are only checked for emptiness; they are not parsed as connection strings
        /// and get no default port.
        /// </summary>
        private bool ValidateSmtpServerTextBox()
        {
            if (txtSmtpServer.IsEmpty)
            {
                ShowK2Error(txtSmtpServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorSmtpServerEmpty);
                return false;
            }
            if (String.IsNullOrEmpty(txtSmtpServer.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtSmtpServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorDesignTimeValueEmpty);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Follows the same pattern as the other server checks, with default port 5555.
        /// </summary>
        private bool ValidateWorkflowManagementServerTextBox()
        {
            if (txtWorkflowManagementServer.IsEmpty)
            {
                ShowK2Error(txtWorkflowManagementServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorWorkflowManagementServerEmpty);
                return false;
            }
            if (String.IsNullOrEmpty(txtWorkflowManagementServer.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtWorkflowManagementServer, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorDesignTimeValueEmpty);
                return false;
            }
            return SetDefaultConnectionStringIfOnlyServerNameIsSpecified(txtWorkflowManagementServer, 5555);
        }

        /// <summary>
        /// Four checks run in order, and each shows its own error and stops: box empty, trimmed
        /// value empty, not a well-formed absolute URI, and first path segment not the root "/".
        /// </summary>
        private bool ValidateWebServiceTextBox()
        {
            if (txtWorkflowWebServicesUrl.IsEmpty)
            {
                ShowK2Error(txtWorkflowWebServicesUrl, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorWorkflowWebServicesEmpty);
                return false;
            }
            if (String.IsNullOrEmpty(txtWorkflowWebServicesUrl.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtWorkflowWebServicesUrl, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorDesignTimeValueEmpty);
                return false;
            }
            if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(txtWorkflowWebServicesUrl.DesignTimeValue.Trim())), UriKind.Absolute))
            {
                ShowK2Error(txtWorkflowWebServicesUrl, InfoPath.Resources.Resource.errorInvalidUrl);
                return false;
            }
            // ContainsCorrectSegments receives the trimmed text as typed, not the escaped form
            // tested above.
            if (!ContainsCorrectSegments(txtWorkflowWebServicesUrl.DesignTimeValue.Trim()))
            {
                ShowK2Error(txtWorkflowWebServicesUrl, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.errorUrlCorrectSegments);
                return false;
            }
            return true;
        }
        #endregion

        #region Event Handlers

        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors raised while setting focus are shown in a modal stop dialog instead of
                // escaping the Loaded handler.
                SetFocus();                
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Stop, SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource.labelErrorDialogTitle, ex.Message, Framework.ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Opens the test dialog straight away with the URL as typed; this handler has no
        /// validation step.
        /// </summary>
        private void btnTestWorkflowWebServicesUrlConnection_Click(object sender, RoutedEventArgs e)
        {
            var testServerConnectionDialog = new TestServerConnectionDialog();
            testServerConnectionDialog.Show(Wizard, ConnectionType.WorkflowWebServices, txtWorkflowWebServicesUrl.DesignTimeValue, null);
        }

        private void btnTestWorkflowServerConnection_Click(object sender, RoutedEventArgs e)
        {
            // Validating first blocks an empty box and may rewrite a bare host into a connection
            // string with port 5252, so the dialog receives the DesignTimeValue as it stands after
            // that rewrite.
            if (ValidateWorkflowServerTextBox())
            {
                var testServerConnectionDialog = new TestServerConnectionDialog();
                testServerConnectionDialog.Show(Wizard, ConnectionType.WorkflowServer, txtWorkflowServer.DesignTimeValue, null);
            }
        }

        private void btnTestSmartObjectServerConnection_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the workflow server test, with port 5555 possibly added before the
            // dialog reads the value.
            if (ValidateSmartObjectServerTextBox())
            {
                var testServerConnectionDialog = new TestServerConnectionDialog();
                testServerConnectionDialog.Show(Wizard, ConnectionType.SmartObjectServer, txtSmartObjectServer.DesignTimeValue, null);
            }
        }

        private void btnTestWorkflowManagementServerConnection_Click(object sender, RoutedEventArgs e)
        {
            // Same flow, with the management server's default port 5555 possibly added first.
            if (ValidateWorkflowManagementServerTextBox())
            {
                var testServerConnectionDialog = new TestServerConnectionDialog();
                testServerConnectionDialog.Show(Wizard, ConnectionType.WorkflowManagementServer, txtWorkflowManagementServer.DesignTimeValue, null);
            }
        }

        private void btnTestSMTPServerConnection_Click(object sender, RoutedEventArgs e)
        {
            // Only emptiness is checked here, so the SMTP value reaches the dialog exactly as
            // typed.
            if (ValidateSmtpServerTextBox())
            {
                var testServerConnectionDialog = new TestServerConnectionDialog();
                testServerConnectionDialog.Show(Wizard, ConnectionType.SMTPServer, txtSmtpServer.DesignTimeValue, null);
            }
        }
        #endregion
    }
}
