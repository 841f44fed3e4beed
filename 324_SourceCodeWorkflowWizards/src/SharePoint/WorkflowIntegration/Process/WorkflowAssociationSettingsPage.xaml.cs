/*
 * Backs a wizard page where the user sets an association name and chooses a task list and a
 * history list, moving those values between the page's text boxes and the wizard's property
 * definition. LoadData fills the boxes from the definition, seeding default list titles and a name
 * built from the current process; SaveData writes them back when the page is deactivated. The
 * browse buttons first check the SharePoint site through a SharePointValidation instance, then
 * open a list browser dialog filtered to task or workflow history templates. Validation runs the
 * same site evaluation against the stored design-time task and history fields.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using Shared = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    /// <summary>
    /// Interaction logic for WorkflowAssociationSettingsPage.xaml
    /// </summary>
    public partial class WorkflowAssociationSettingsPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// List browser dialog. InitializeResources creates one, each browse replaces it and
        /// disposes it, and OnDeactivate disposes it again if it is still set.
        /// </summary>
        private DialogWindow _browserDialog;
        /// <summary>
        /// Backing field for ResMngr, created on first access and reused afterwards.
        /// </summary>
        private ResManager _resMngr;

        #endregion

        #region Accessors

        /// <summary>
        /// The "as" cast yields null when the wizard's definition is of another type.
        /// </summary>
        private WFIntegrationWizardDefinition WizardDefinition => Wizard.Definition as WFIntegrationWizardDefinition;

        /// <summary>
        /// Null when DataObject is not a property wizard definition; nearly every method
        /// dereferences this, so the page needs that data object type to work.
        /// </summary>
        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinition => DataObject as WFIntegrationPropertyWizardDefinition;

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Resolves the shared wizard data from either of the two wizard types and returns null for
        /// any other host, so callers that read CurrentProcess or GlobalCredentialCache depend on
        /// one of these two.
        /// </summary>
        public WizardData WizardData
        {
            get
            {
                if (Wizard is WorkflowIntegrationWizard)
                {
                    return ((WorkflowIntegrationWizard)Wizard).WizardData;
                }
                if (Wizard is WorkflowIntegrationPropertyWizard)
                {
                    return ((WorkflowIntegrationPropertyWizard)Wizard).WizardData;
                }
                return null;
            }
        }

        /// <summary>
        /// SaveData copies the ID and description fields into the definition's TaskList and
        /// HistoryList, so whatever they hold at deactivation overwrites the stored values; they
        /// start as Guid.Empty and empty strings.
        /// </summary>
        private string _listDescription = string.Empty;
        private Guid _taskListId = Guid.Empty;
        private string _taskListDescription = string.Empty;
        private Guid _historyListId = Guid.Empty;
        private string _historyListDescription = string.Empty;

        /// <summary>
        /// Design-time values are passed by ref into
        /// SharePointValidation.EvaluateDesignTimeSharePointSite, which may replace them; the site
        /// field also helps resolve the browser's site URL.
        /// </summary>
        private K2Field DesignTimeSiteURL = new K2Field();
        private K2Field DesignTimeHistoryList = new K2Field();
        private K2Field DesignTimeTaskList = new K2Field();

        #endregion

        #region Constructors

        public WorkflowAssociationSettingsPage(PersistableContainerObject obj)
            : base(obj)
        {
            // Text box and context button setup happens later, in OnInitialized, rather than here.
            InitializeComponent();

            // Page Help index
            PageHelpIndex = "04004";

            btnTaskList.Click += btnTaskList_OnClick;
            btnHistoryList.Click += btnHistoryList_OnClick;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Setting the plugin context.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Resources run first because they create the browser dialog and the design-time link
            // text before the data is loaded.
            InitializeResources();
            LoadData();
        }

        protected override bool OnActivate()
        {
            // Reloads from the definition each time the page is shown, so values stored by
            // SaveData on leaving reappear, then updates the design-time link.
            LoadData();
            CheckDesignTimeValuesForLink();
            return true;
        }

        protected override bool OnDeactivate()
        {
            // The field is disposed but not cleared here; the next browse replaces it with a new
            // dialog.
            if (_browserDialog != null)
                _browserDialog.Dispose();

            SaveData();
            // Always allows leaving the page; a failing save closes the host inside SaveData
            // instead of blocking navigation.
            return true;
        }

        protected override bool OnValidate()
        {
            // Both checks always run, so when the task list fails, the history list is still
            // evaluated and can show its own error; the page is valid only when neither fails.
            bool hasErrors = false;
            if (!IsValidTaskList())
            {
                hasErrors = true;
            }
            if (!IsValidHistoryList())
            {
                hasErrors = true;
            }
            return !hasErrors;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Configures the three text boxes and their context browser buttons, then lets the
            // base class finish initialization.
            InitializeK2Controls();
            base.OnInitialized(e);
        }

        #endregion

        #region Functions

        internal void LoadData()
        {
            try
            {
                // The finally block restores the cursor whether loading succeeds or fails.
                Wizard.Host.ChangeMouseCursorToWaiting();

                // Registers the wizard's context service on each text box so its context browser
                // button can offer fields.
                Shared.AddContextService(txtAssociationName, Wizard);
                Shared.AddContextService(txtTaskList, Wizard);
                Shared.AddContextService(txtHistoryList, Wizard);

                // A clone, so edits in the box do not touch the stored name until SaveData copies
                // it back.
                txtAssociationName.K2Field = PropertyWizardDefinition.AssociationName.Clone<K2Field>();

                // An empty title is seeded in the definition itself with the resource default, so
                // a new definition shows the default task list title on first load.
                if (PropertyWizardDefinition.TaskList.Title.Parts.Count == 0)
                {
                    PropertyWizardDefinition.TaskList.Title.Parts.Add(new ValueTypePart(Resource.labelDefaultTaskList));
                }

                if (PropertyWizardDefinition.HistoryList.Title.Parts.Count == 0)
                {
                    PropertyWizardDefinition.HistoryList.Title.Parts.Add(new ValueTypePart(Resource.labelDefaultHistoryList));
                }

                // Unlike the name, the titles are assigned without cloning, so the boxes share
                // these field objects with the definition until SaveData replaces them with
                // clones.
                txtTaskList.K2Field = PropertyWizardDefinition.TaskList.Title;
                txtHistoryList.K2Field = PropertyWizardDefinition.HistoryList.Title;

                // With no stored name, one is built from the process path; for example, project
                // "Sales", folders "A" and "B" and process "Approve" give "Sales\A\B\Approve".
                if (txtAssociationName.IsEmpty)
                {
                    txtAssociationName.K2Field = Shared.GetNewK2Field(GetProcessFullName(WizardData.CurrentProcess));
                }
            }
            catch (Exception)
            {
                // Any load failure fills the shared error template with the load action, shows it
                // and closes the wizard host.
                WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction), ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }

        }

        private void SaveData()
        {
            try
            {
                Wizard.Host.ChangeMouseCursorToWaiting();
                // Clones detach the stored fields from the text boxes, so later edits on the page
                // do not change the definition behind SaveData's back.
                PropertyWizardDefinition.TaskList.Title = txtTaskList.K2Field.Clone<K2Field>();
                PropertyWizardDefinition.HistoryList.Title = txtHistoryList.K2Field.Clone<K2Field>();

                PropertyWizardDefinition.TaskList.ID = _taskListId;
                PropertyWizardDefinition.TaskList.Description = _taskListDescription;

                PropertyWizardDefinition.HistoryList.ID = _historyListId;
                PropertyWizardDefinition.HistoryList.Description = _historyListDescription;

                PropertyWizardDefinition.AssociationName = txtAssociationName.K2Field.Clone<K2Field>();
            }
            catch (Exception)
            {
                // The same error template is used as in loading, with the save action substituted
                // for the placeholder.
                WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorSaveAction), ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        private void SetDefaultASPXPages()
        {
            var kField = new K2Field();

            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("K2Assocation.aspx"));

            kField = new K2Field();
            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("SourceCode.Office2007.SharePoint.Features.MyWorkflowForms.dll"));

            kField = new K2Field();
            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("K2Instantiation.aspx"));

            kField = new K2Field();
            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("SourceCode.Office2007.SharePoint.Features.MyWorkflowForms.dll"));

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();
        }

        private void SetDefaultIPForms()
        {
            var kField = new K2Field();

            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("urn:schemas-microsoft-com:office:infopath:K2DefaultBasicAssociationForm:-myXSD-2006-09-15T13-26-54"));

            kField = new K2Field();
            kField.Parts.Clear();
            kField.Parts.Add(new ValueTypePart("urn:schemas-microsoft-com:office:infopath:K2DefaultBasicInstantiationForm:-myXSD-2006-09-15T13-26-54"));
        }

        private void ClearIPAndASPXPagesValues()
        {
            var kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();

            kField = new K2Field();
            kField.Parts.Clear();
        }

        /// <summary>
        /// Advanced mode hides both list text boxes; any other mode shows them.
        /// </summary>
        private void ToggleControls()
        {
            if (PropertyWizardDefinition.RunInAdvancedMode)
            {
                txtTaskList.Visibility = Visibility.Collapsed;
                txtHistoryList.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtTaskList.Visibility = Visibility.Visible;
                txtHistoryList.Visibility = Visibility.Visible;
            }
        }

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);

            // ShowSharePointBrowser builds a fresh dialog for every browse, so this one only
            // covers the period before the first browse.
            _browserDialog = new DialogWindow(Wizard.Host);

            txbSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;

            // Hover handlers swap the cursor to a hand and back so the text behaves like a link.
            txbSetupDesignTimeValues.MouseEnter += txbSetupDesignTimeValues_MouseEnter;
            txbSetupDesignTimeValues.MouseLeave += txbSetupDesignTimeValues_MouseLeave;
        }

        private void InitializeK2Controls()
        {
            // All three boxes get identical settings, the shared context button style and the
            // handler that rejects workflow context field parts.
            Shared.SetK2TextboxProperties(txtAssociationName, true, true, true, null);
            _btnContextAssociationName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            txtAssociationName.ContextBrowserButton = _btnContextAssociationName;
            txtAssociationName.AddingFieldPart += Textbox_AddingFieldPart;

            Shared.SetK2TextboxProperties(txtTaskList, true, true, true, null);
            _btnContextTaskList.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            txtTaskList.ContextBrowserButton = _btnContextTaskList;
            txtTaskList.AddingFieldPart += Textbox_AddingFieldPart;

            Shared.SetK2TextboxProperties(txtHistoryList, true, true, true, null);
            _btnContentHistoryList.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            txtHistoryList.ContextBrowserButton = _btnContentHistoryList;
            txtHistoryList.AddingFieldPart += Textbox_AddingFieldPart;
        }

        /// <summary>
        /// Creates a new dialog per call, resolves the site from the definition's site URL and the
        /// design-time site, passes credentials, the hidden-list flag and the target box, and shows
        /// it modally.
        /// </summary>
        private void ShowSharePointBrowser(BrowserType type, K2TextBox k2textbox, K2SPListTemplateType[] templateTypes, bool showHiddenLists)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();

            _browserDialog = new DialogWindow(Wizard.Host);
            try
            {
                _browserDialog.Type = BrowserType.Lists;
                _browserDialog.ListTemplateTypes = templateTypes;
                // The validation object is disposed as soon as the site URL has been resolved.
                using (SharePointValidation validation = new SharePointValidation(Wizard.Host, PropertyWizardDefinition, WizardData.GlobalCredentialCache))
                {
                    _browserDialog.SiteURL = validation.GetSharePointSite(PropertyWizardDefinition.SiteURL, DesignTimeSiteURL);
                }

                _browserDialog.CredentialCache = WizardData.GlobalCredentialCache;
                _browserDialog.ViewHidden = showHiddenLists;
                // The target text box is handed over as the result field, so the dialog's
                // selection lands in that box.
                _browserDialog.ResultField = k2textbox;

                _browserDialog.ShowDialog();
            }
            catch (Exception)
            {
                ShowK2Error(txtTaskList, "Problem showing dialog");
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
                // Disposing and clearing here means the field never holds a used dialog once a
                // browse has finished.
                if (_browserDialog != null)
                {
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }
            }
        }

        /// <summary>
        /// Enables or disables both browse buttons together.
        /// </summary>
        internal void DisableEnableBrowseButtons(bool enabled)
        {
            btnTaskList.IsEnabled = enabled;
            btnHistoryList.IsEnabled = enabled;
        }

        private void ShowMessage(string title, string message)
        {
            WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Info, title, message, Mail.Resources.Resource.PagesNotAllValid, ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// Falls back to a fixed label when the process, its project or the project name is
        /// missing; otherwise joins the project name, each entry of the process folder's Folders
        /// collection and the process name with backslashes.
        /// </summary>
        private string GetProcessFullName(Authoring.Process process)
        {
            var returnValue = "K2 SharePoint Workflow Integration";

            if (process != null && process.Project != null && process.Project.Name != null)
            {
                returnValue = process.Project.Name;

                if (process.Folder != null)
                {
                    foreach (IProjectFolder folder in process.Folder.Folders)
                    {
                        returnValue += "\\" + folder.Name;
                    }
                }

                returnValue += "\\" + process.Name;
            }

            return returnValue;
        }

        /// <summary>
        /// An answer of No from the site evaluation marks the site invalid and shows an error; any
        /// other answer passes and refreshes the design-time link before returning true.
        /// </summary>
        private bool IsValidSite(bool pingURL)
        {
            string validationMessage = "";
            using (SharePointValidation validation = new SharePointValidation(Wizard.Host, PropertyWizardDefinition, WizardData.GlobalCredentialCache))
            {
                if (validation.EvaluateDesignTimeSharePointSite(PropertyWizardDefinition.SiteURL, ref DesignTimeSiteURL, false) == ModalWindowButtonTypes.No)
                {
                    ShowK2Error(txtHistoryList, validationMessage);
                    return false;
                }
            }

            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// Evaluates the site against the design-time task list field; only a No answer fails the
        /// task list.
        /// </summary>
        private bool IsValidTaskList()
        {
            string validationMessage = "";
            using (SharePointValidation validation = new SharePointValidation(Wizard.Host, PropertyWizardDefinition, WizardData.GlobalCredentialCache))
            {
                if (validation.EvaluateDesignTimeSharePointSite(PropertyWizardDefinition.SiteURL, ref DesignTimeTaskList, false) == ModalWindowButtonTypes.No)
                {
                    ShowK2Error(txtTaskList, validationMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same evaluation as the task list, using the design-time history list field and reporting
        /// on the history box.
        /// </summary>
        private bool IsValidHistoryList()
        {
            string validationMessage = "";
            using (SharePointValidation validation = new SharePointValidation(Wizard.Host, PropertyWizardDefinition, WizardData.GlobalCredentialCache))
            {
                if (validation.EvaluateDesignTimeSharePointSite(PropertyWizardDefinition.SiteURL, ref DesignTimeHistoryList, false) == ModalWindowButtonTypes.No)
                {
                    ShowK2Error(txtHistoryList, validationMessage);
                    return false;
                }
            }

            return true;
        }

        private void CheckDesignTimeValuesForLink()
        {
            // The link stays hidden and disabled only while the design-time site, list and content
            // type all have zero parts; a single part in any of them shows it.
            if (PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL.Parts.Count == 0 &&
                PropertyWizardDefinition.DesignTimeValues.DesignTimeList.Parts.Count == 0 &&
                PropertyWizardDefinition.DesignTimeValues.DesignTimeContentType.Parts.Count == 0)
            {
                txbSetupDesignTimeValues.Visibility = Visibility.Collapsed;
                txbSetupDesignTimeValues.IsEnabled = false;
            }
            else
            {
                txbSetupDesignTimeValues.Visibility = Visibility.Visible;
                txbSetupDesignTimeValues.IsEnabled = true;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Returning false rejects the part being added to the text box; every other part type is
        /// accepted.
        /// </summary>
        private bool Textbox_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Don't allow workflow context fields
            if (part is WorkflowContextFieldPart)
            {
                return false;
            }
            return true;
        }

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads whenever the page is loaded, in addition to plugin context setup and
            // activation.
            LoadData();
        }

        private void btnTaskList_OnClick(object sender, EventArgs e)
        {
            // The browser opens only after the site check passes; task lists are filtered to the
            // Tasks template and hidden lists stay out of view.
            if (IsValidSite(true))
            {
                ShowSharePointBrowser(BrowserType.Lists, txtTaskList, new K2SPListTemplateType[] { K2SPListTemplateType.Tasks }, false);
            }
        }

        private void btnHistoryList_OnClick(object sender, EventArgs e)
        {
            if (IsValidSite(true))
            {
                // History browsing filters to the Workflow_History template and passes true so
                // hidden lists appear.
                ShowSharePointBrowser(BrowserType.Lists, txtHistoryList, new K2SPListTemplateType[] { K2SPListTemplateType.Workflow_History }, true);
            }
        }

        private void _browserDialog_OKClicked(object sender, EventArgs e)
        {
            // The first template type picks the target: Tasks fills the task box, anything else
            // the history box; an empty template array would throw on the index.
            if (_browserDialog.ListTemplateTypes[0] == K2SPListTemplateType.Tasks)
            {
                txtTaskList.K2Field = _browserDialog.ResultField.K2Field;
            }
            else
            {
                txtHistoryList.K2Field = _browserDialog.ResultField.K2Field;
            }
        }

        private void txbSetupDesignTimeValues_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the arrow cursor when the pointer leaves the link text.
            txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void txbSetupDesignTimeValues_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Shows a hand cursor while the pointer is over the link text.
            txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
        }

        #endregion
    }
}
