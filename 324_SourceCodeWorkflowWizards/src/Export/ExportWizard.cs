/*
 * Collects deployment settings in a wizard and writes them into a deployment package: the selected
 * environment, the workflow management and SmartObject servers, and a label name and description.
 * Each of the four host initialization entry points calls Initialize. Initialize reads the values
 * saved by the last run from the package's PropertiesContainer into a new WizardData, builds the
 * four pages and picks Wizard or Advanced mode. The pages and the wizard share that WizardData. On
 * Finish the wizard copies the environment fields into package environments, checks the required
 * values and stores them on the package. It then writes them back under the same property names,
 * so the next Initialize reads them as history. Initialize must run before navigation, Finish or
 * the environment properties are used, since they all go through _wizardData and _DeploymentArgs.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Globalization;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Export;
using SourceCode.Workflow.VisualDesigners.WizardHost;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Wizards.Export
{
    #region ExportWizard Class

    /// <summary>
    /// Host-facing export wizard; the display name and description come from the same resource base
    /// name held in ResourceString, and the configuration name identifies the wizard to the
    /// configuration system.
    /// </summary>
    [ConfigurationName("349E1DB4-1DB7-44f3-8E32-C2EBE56EAC4C")]
    [DisplayName("SourceCode.Workflow.Wizards.Deployment.Resources.Resource", "ExportServerDisplayName", typeof(ExportWizard))]
    [Description("SourceCode.Workflow.Wizards.Deployment.Resources.Resource", "ExportServerDescription", typeof(ExportWizard))]
    public class ExportWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        #region Member Variables

        /// <summary>
        /// Pages are created and added in Initialize and released in Dispose; they stay null until
        /// the first Initialize call.
        /// </summary>
        private WelcomePage _WelcomePage;
        private ProjectDetailsPage _ProjectDetailsPage;
        private ProjectDetailsAdvancedPage _ProjectDetailsAdvancedPage;
        private SummaryPage _SummaryPage;

        /// <summary>
        /// Set by casting the initialize arguments; if the host passes another argument type the
        /// cast yields null and the first package access in Initialize fails.
        /// </summary>
        private DeploymentWizardInitializationArgs _DeploymentArgs;

        /// <summary>
        /// Exposed through StringTableXMLDoc; Dispose drops the reference.
        /// </summary>
        private XmlDocument _StringTableXMLDoc; //the StringTable being created   

        private XmlDocument _ProcessPropertiesXMLDoc; //new ProcessProperties XML document

        /// <summary>
        /// Cached after the first successful lookup through the project's service provider.
        /// </summary>
        IEnvironmentLibraryService _environmentLibraryService = null;

        /// <summary>
        /// Created on first use by ResMngr and released in Dispose; a later access after Dispose
        /// creates a new one.
        /// </summary>
        private ResManager _resMngr = null;
        public static string ResourceString = "SourceCode.Workflow.Wizards.Deployment.Resources.Resource";

        /// <summary>
        /// Replaced with a fresh instance on every Initialize, so nothing entered in an earlier run
        /// carries over except through the package's stored properties.
        /// </summary>
        public WizardData _wizardData;

        #endregion Member Variables

        #region Constructors / Destructor / Disposer

        public ExportWizard()
        {
            //specify definition to facilitate loading user settings
            this.Definition = new ExportWizardDefinition();
        }

        #endregion

        /// <summary>
        /// Builds usage data for the runtime: the marker entry is always present, and the two
        /// counts are added only when a project is loaded. Any exception is swallowed and the
        /// entries collected so far are returned.
        /// </summary>
        public System.Collections.Generic.IDictionary<String, String> PreEmptiveRuntimeData()
        {
            var context = new System.Collections.Generic.Dictionary<String, String>();
            context.Add("SourceCode", "PreEmptiveRuntimeData");
            try
            {
                // Without WizardData or a project, only the marker entry is returned.
                if (this.WizardData != null && this.WizardData.Project != null)
                {
                    var procCount = 0;
                    var soCount = 0;
                    // Both checks run on each file, so a content type assignable to both types
                    // counts once in each tally; for example, two process files and one
                    // SmartObject file give "2" and "1".
                    foreach (IProjectFile file in this.WizardData.Project.Files)
                    {
                        if (typeof(SourceCode.Workflow.Authoring.Process).IsAssignableFrom(file.ContentType))
                        {
                            procCount++;
                        }
                        if (typeof(SourceCode.SmartObjects.Authoring.SmartObjectDefinition).IsAssignableFrom(file.ContentType))
                        {
                            soCount++;
                        }
                    }
                    // Added after the loop, so a failure while walking the files leaves out both
                    // counts rather than writing partial ones.
                    context.Add("Deployment - No. Processes", procCount.ToString());
                    context.Add("Deployment - No. SmartObjects", soCount.ToString());
                }
            }
            catch
            {
            }
            return context;
        }
        #region Private Helpers

        /// <summary>
        /// Lazily resolved; while the lookup keeps returning null it is retried on each access.
        /// Reading it before Initialize fails, because _wizardData is still null.
        /// </summary>
        private IEnvironmentLibraryService EnvironmentLibraryService
        {
            get
            {
                if (_environmentLibraryService == null && _wizardData.Project != null)
                {
                    _environmentLibraryService = _wizardData.Project.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                };
                return _environmentLibraryService;
            }
        }

        /// <summary>
        /// Null when the project offers no environment library service.
        /// </summary>
        internal EnvironmentSettingsManager EnvironmentLibrary
        {
            get
            {
                EnvironmentSettingsManager environmentSettingsManager = null;
                if (EnvironmentLibraryService != null)
                {
                    environmentSettingsManager = EnvironmentLibraryService.EnvironmentSettingsManager;
                }
                return environmentSettingsManager;
            }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager(ResourceString);
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Reads the current UI culture on every call rather than caching it, so a culture change
        /// is picked up.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                CultureInfo CurrentCulture;
                CurrentCulture = CultureInfo.CurrentUICulture;
                return CurrentCulture;
            }
        }

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        #endregion

        /// <summary>
        /// Called by the HostingEnvironment for new instances
        /// </summary>
        /// <param name="e"></param>
        public override void InitializeForNewExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            // Each of the four initialization overrides runs the base step first and then
            // Initialize, so every entry point rebuilds WizardData and the pages from the package.
            base.InitializeForNewExecution(e);
            Initialize(e);
        }

        /// <summary>
        /// Called by the HostingEnvironment for delayed instances
        /// </summary>
        /// <param name="e"></param>
        public override void InitializeForNewDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            Initialize(e);
        }

        /// <summary>
        /// Called by the HostingEnvironment for delayed instances,
        /// which are about to be re-executed
        /// </summary>
        /// <param name="e"></param>
        public override void InitializeForDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            Initialize(e);
        }

        /// <summary>
        /// Called by the WOF WizardFramework to re-use an instance,
        /// i.e. it can be called x times for one instance (refresh)
        /// </summary>
        /// <param name="e"></param>
        public override void InitializeForReExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            Initialize(e);
        }

        /// <summary>
        /// Checks run in order: connection, building the environments, workflow management server,
        /// SmartObject server, label name. The first failure shows an error and refuses Finish.
        /// Environments are added to the package before the server and label checks.
        /// </summary>
        protected override bool OnFinish(IWizardHostService host)
        {
            // Any unexpected exception is shown to the user and Finish is refused, so a partly
            // filled package is not reported as complete.
            try
            {
                if (!this.WizardData.IsConnectedToEnvironment)
                {
                    ShowMessage(this.GetResString("errorDialogTitle"), this.GetResString("errorNoEnvironmnet"));
                    return false;
                }

                // Runs before the server and label checks, so a refused Finish still leaves the
                // environments in the package.
                this.BuildEnvironments();

                string WfManagementServer = this.WizardData.WorkflowManagementServer;
                string SmartObjectServer = this.WizardData.SmartObjectServer;
                string DSmartFunctionServer = this.WizardData.SmartFunctionServer;

                // The label is read straight from the page's text box, not from
                // WizardData.DeploymentLabelName.
                string versionName = _ProjectDetailsPage.txtVersionName.Text;
                string versionDescription = _ProjectDetailsPage.txtVersionDescription.Text;

                // Only an exactly empty string is rejected; a value made of spaces passes these
                // checks.
                if (WfManagementServer == string.Empty)
                {
                    ShowMessage(this.GetResString("errorDialogTitle"), this.GetResString("errorNoWorkflowManagementServerName"));
                    return false;
                }
                if (SmartObjectServer == string.Empty)
                {
                    ShowMessage(this.GetResString("errorDialogTitle"), this.GetResString("errorNoSmartObjectServerName"));
                    return false;
                }
                if (versionName == string.Empty)
                {
                    ShowMessage(this.GetResString("errorDialogTitle"), this.GetResString("errorNoDeploymentLabel"));
                    return false;
                }

                //Set values
                _DeploymentArgs.DeploymentPackage.SelectedEnvironment = _wizardData.SelectedEnvironment;
                // Server names are stored with a "$Field=" prefix; for example a server name
                // "srv01" becomes "$Field=srv01".
                _DeploymentArgs.DeploymentPackage.WorkflowManagementConnectionString = "$Field=" + WfManagementServer;
                _DeploymentArgs.DeploymentPackage.SmartObjectConnectionString = "$Field=" + SmartObjectServer;
                _DeploymentArgs.DeploymentPackage.DeploymentLabelName = versionName;
                _DeploymentArgs.DeploymentPackage.DeploymentLabelDescription = versionDescription;

                // Deployment properties
                try
                {
                    // These property names are the ones Initialize reads as history. Null values
                    // are stored as empty strings, and HistoryIsAdvanced holds the mode name that
                    // Initialize compares with "Advanced". A failure here is swallowed, and Finish
                    // still succeeds with the package fields already set.
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("SelectedEnvironment", (this._wizardData.SelectedEnvironment == null) ? string.Empty : this._wizardData.SelectedEnvironment);
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("DeploymentLabelName", (_DeploymentArgs.DeploymentPackage.DeploymentLabelName == null) ? string.Empty : _DeploymentArgs.DeploymentPackage.DeploymentLabelName);
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("DeploymentLabelDescription", (_DeploymentArgs.DeploymentPackage.DeploymentLabelDescription == null) ? string.Empty : _DeploymentArgs.DeploymentPackage.DeploymentLabelDescription);
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("SmartObjectConnectionStringProperty", (_DeploymentArgs.DeploymentPackage.SmartObjectConnectionString == null) ? string.Empty : _DeploymentArgs.DeploymentPackage.SmartObjectConnectionString);
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("WorkflowManagementConnectionStringProperty", (_DeploymentArgs.DeploymentPackage.WorkflowManagementConnectionString == null) ? string.Empty : _DeploymentArgs.DeploymentPackage.WorkflowManagementConnectionString);
                    _DeploymentArgs.DeploymentPackage.PropertiesContainer.SetProperty("HistoryIsAdvanced", (base.WizardMode.ToString() == null) ? string.Empty : base.WizardMode.ToString());
                }
                catch (System.Exception)
                {
                }

                return true;
            }
            // This is meant to catch any exceptions we have missed or have overlooked; the wizard stays open so the user can retry.
            catch (System.Exception ex)
            {
                ShowMessage(this.GetResString("errorDialogTitle"), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Forwards to the base behaviour unchanged.
        /// </summary>
        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }

        protected override bool OnBack(IWizardHostService host)
        {
            return base.OnBack(host);
        }

        protected override bool OnCanConfigureInstance(object parent)
        {
            return base.OnCanConfigureInstance(parent);
        }

        /// <summary>
        /// Navigation in either direction is refused while no environment is connected, with the
        /// same error OnFinish shows.
        /// </summary>
        protected override bool OnNavigateToPage(WizardPage destinationPage, SourceCode.Workflow.WizardFramework.Direction direction)
        {
            if (!this.WizardData.IsConnectedToEnvironment)
            {
                ShowMessage(GetResString("errorDialogTitle"), GetResString("errorNoEnvironmnet"));
                return false;
            }

            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// Dispose of resources and unsubscribe from event raised
        /// by Wizard class (base) when the mode changes.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Removes the handler that Initialize subscribed, then disposes and nulls each page,
            // the arguments and WizardData, so a second call finds nulls and skips them.
            if (disposing)
            {
                // unsubscribe base event
                this.WizardModeChanged -= new EventHandler(Wizard_WizardModeChanged);

                if (_WelcomePage != null) _WelcomePage.Dispose();
                _WelcomePage = null;

                if (_ProjectDetailsPage != null) _ProjectDetailsPage.Dispose();
                _ProjectDetailsPage = null;

                if (_ProjectDetailsAdvancedPage != null) _ProjectDetailsAdvancedPage.Dispose();
                _ProjectDetailsAdvancedPage = null;

                if (_SummaryPage != null) _SummaryPage.Dispose();
                _SummaryPage = null;

                // Cast to the base argument type to reach its Dispose.
                if (_DeploymentArgs != null) ((WizardInitializeArgs)_DeploymentArgs).Dispose();
                _DeploymentArgs = null;

                _StringTableXMLDoc = null;

                if (_resMngr != null && _resMngr != null) _resMngr.Dispose();
                _resMngr = null;

                if (_wizardData != null) _wizardData.Dispose();
                _wizardData = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Looks up a localized string through ResMngr, which creates the resource manager on first
        /// use.
        /// </summary>
        private string GetResString(string field)
        {
            string resource = ResMngr.GetString(field);
            return resource;
        }

        /// <summary>
        /// Each call builds a new WizardData whose Project is the package's PropertiesContainer
        /// viewed as an IProject; it is null if the container is not one. The six history values
        /// are read from the same property names OnFinish writes.
        /// </summary>
        internal void Initialize(SourceCode.Framework.WizardInitializeArgs e)
        {
            _DeploymentArgs = e as DeploymentWizardInitializationArgs;

            _wizardData = new WizardData();

            _wizardData.Project = _DeploymentArgs.DeploymentPackage.PropertiesContainer as IProject;

            _wizardData.HistorySelectedEnvironment = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("SelectedEnvironment");
            _wizardData.HistorySelectedWorkflowManagementServer = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("WorkflowManagementConnectionStringProperty");
            _wizardData.HistorySelectedSmartObjectServer = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("SmartObjectConnectionStringProperty");
            _wizardData.HistoryLabelName = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("DeploymentLabelName");
            _wizardData.HistoryLabelDescription = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("DeploymentLabelDescription");
            _wizardData.HistoryIsAdvanced = _DeploymentArgs.DeploymentPackage.PropertiesContainer.GetProperty("HistoryIsAdvanced");

            // Pages are added in this order, which is the order the wizard shows them; SummaryPage
            // is the only one built without a reference to the wizard.
            _WelcomePage = new WelcomePage(this);
            _ProjectDetailsPage = new ProjectDetailsPage(this);
            _ProjectDetailsAdvancedPage = new ProjectDetailsAdvancedPage(this);
            _SummaryPage = new SummaryPage();
            this.Pages.Add(_WelcomePage);
            this.Pages.Add(_ProjectDetailsPage);
            this.Pages.Add(_ProjectDetailsAdvancedPage);
            this.Pages.Add(_SummaryPage);

            // Subscribed before SetWizardMode, so any mode change event raised there already
            // reaches the handler.
            this.WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);

            // The advanced page starts hidden and disabled, which stays correct if the mode is set
            // to Wizard without a change event.
            _ProjectDetailsAdvancedPage.Visible = false;
            _ProjectDetailsAdvancedPage.IsEnabled = false;
            // Exact, case-sensitive match; a missing or different stored value selects Wizard
            // mode.
            if (_wizardData.HistoryIsAdvanced == "Advanced")
            {
                SetWizardMode(WizardModes.Advanced);
            }
            else
            {
                SetWizardMode(WizardModes.Wizard);
            }
        }

        /// <summary>
        /// Each outer key of EnvironmentFields becomes an environment in the package, and each
        /// inner pair is copied into its Properties. For example, {"Dev": {"Server": "a"}} adds
        /// environment "Dev" with Properties["Server"] = "a". An empty dictionary adds nothing, and
        /// the indexer overwrites a property name already set.
        /// </summary>
        private void BuildEnvironments()
        {
            foreach (KeyValuePair<string, System.Collections.Generic.Dictionary<string, string>> envKeyValuePair in WizardData.EnvironmentFields)
            {
                DeploymentEnvironment deploymentEnvironment = this._DeploymentArgs.DeploymentPackage.AddEnvironment(envKeyValuePair.Key);
                System.Collections.Generic.Dictionary<string, string> environment = envKeyValuePair.Value;
                foreach (var env_e in environment)
                {
                    deploymentEnvironment.Properties[env_e.Key] = env_e.Value;
                }
            }
        }

        private void RecurseFolder(IProjectFolder folder, System.Xml.XmlNode ProcessProperties, System.Xml.XmlNode exportProcessProperties)
        {
            foreach (IProjectFolder subfolder in folder.Folders)
            {
                RecurseFolder(subfolder, ProcessProperties, exportProcessProperties);
            }
        }

        /// <summary>
        /// Shows a modal error owned by the host window, with a single Cancel button; it needs Host
        /// to be available.
        /// </summary>
        private void ShowMessage(string title, string message)
        {
            ModalWindow.ShowMessage(this.Host.WindowHandle, ModalWindowIconTypes.Error, title, message, "", new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Cancel });
        }

        /// <summary>
        /// The attribute is created by the node's own document so it can be appended there. The
        /// node must not be the XmlDocument itself, whose OwnerDocument is null.
        /// </summary>
        private static void CreateAttribute(System.Xml.XmlNode node, string name, string val)
        {
            System.Xml.XmlAttribute attr = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attr);
            attr.Value = val;
        }

        /// <summary>
        /// Creates the element in the parent's document, appends it as the last child and returns
        /// it so callers can add attributes or children.
        /// </summary>
        private static System.Xml.XmlElement CreateElement(System.Xml.XmlNode parent, string name)
        {
            System.Xml.XmlElement element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        #region Public Helpers

        public XmlDocument StringTableXMLDoc
        {
            get
            {
                return _StringTableXMLDoc;
            }
            set
            {
                _StringTableXMLDoc = value;
            }
        }

        public XmlDocument ProcessPropertiesXMLDoc
        {
            get
            {
                return _ProcessPropertiesXMLDoc;
            }
            set
            {
                _ProcessPropertiesXMLDoc = value;
            }
        }

        #endregion Public Helpers

        /// <summary>
        /// Keeps the advanced page's visibility and enabled state together: both are on only in
        /// Advanced mode.
        /// </summary>
        private void Wizard_WizardModeChanged(object sender, EventArgs e)
        {
            if (WizardMode == WizardModes.Advanced)
            {
                _ProjectDetailsAdvancedPage.Visible = true;
                _ProjectDetailsAdvancedPage.IsEnabled = true;
            }
            else
            {
                _ProjectDetailsAdvancedPage.Visible = false;
                _ProjectDetailsAdvancedPage.IsEnabled = false;
            }
        }

        #endregion PrivateHelped
    }

    /// <summary>
    /// State shared by the wizard and its pages for one run. The constructor sets every non-history
    /// string to "" and the environment map to an empty dictionary, so OnFinish's empty-string
    /// checks work on untouched values. The history strings stay null until Initialize fills them.
    /// </summary>
    public class WizardData : IDisposable
    {
        #region Member Variables

        private SourceCode.Workflow.Design.Export.ExportWizardDefinition _exportWizardDefinition;

        private bool _advancedMode;
        private bool _isConnectedToEnvironment;

        private IProject _project;
        private string _selectedEnvironment;
        private string _workflowManagementServer;
        private string _smartObjectServer;
        private string _smartFunctionServer;
        private string _categoryServer;
        private Dictionary<string, Dictionary<string, string>> _environmentFields;

        private string _deploymentLabelName;
        private string _deploymentLabelDescription;

        private string _historySelectedEnvironment;
        private string _historySelectedWorkflowManagementServer;
        private string _historySelectedSmartObjectServer;
        private string _historyLabelName;
        private string _historyLabelDescription;
        private string _historyIsAdvanced;

        private bool _isDisposed;

        #endregion Member Variables

        #region Constructors / Destructor / Diposer

        /// <summary>
        /// Initial values mean "not connected, nothing chosen": an unchanged instance fails the
        /// first check in OnFinish.
        /// </summary>
        public WizardData()
        {
            this.AdvancedMode = false;
            this.IsConnectedToEnvironment = false;
            this.SelectedEnvironment = "";
            this.WorkflowManagementServer = "";
            this.SmartObjectServer = "";
            this.SmartFunctionServer = "";
            this.CategoryServer = "";
            this.DeploymentLabelName = "";
            this.DeploymentLabelDescription = "";
            this.EnvironmentFields = new Dictionary<string, Dictionary<string, string>>();
        }

        #endregion Constructors / Destructor / Diposer

        #region Public Properties

        public SourceCode.Workflow.Design.Export.ExportWizardDefinition ExportWizardDefinition
        {
            get { return _exportWizardDefinition; }
            set { _exportWizardDefinition = value; }
        }

        public bool AdvancedMode
        {
            get { return _advancedMode; }
            set { _advancedMode = value; }
        }

        public bool IsConnectedToEnvironment
        {
            get { return _isConnectedToEnvironment; }
            set { _isConnectedToEnvironment = value; }
        }

        public IProject Project
        {
            get { return _project; }
            set { _project = value; }
        }

        public string SelectedEnvironment
        {
            get { return _selectedEnvironment; }
            set { _selectedEnvironment = value; }
        }

        public string WorkflowManagementServer
        {
            get { return _workflowManagementServer; }
            set { _workflowManagementServer = value; }
        }

        public string SmartObjectServer
        {
            get { return _smartObjectServer; }
            set { _smartObjectServer = value; }
        }

        public string SmartFunctionServer
        {
            get { return _smartFunctionServer; }
            set { _smartFunctionServer = value; }
        }

        public string CategoryServer
        {
            get { return _categoryServer; }
            set { _categoryServer = value; }
        }

        /// <summary>
        /// Outer key is the environment name; inner map is property name to value.
        /// BuildEnvironments reads it on Finish.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> EnvironmentFields
        {
            get { return this._environmentFields; }
            set { this._environmentFields = value; }
        }

        public string DeploymentLabelName
        {
            get { return _deploymentLabelName; }
            set { _deploymentLabelName = value; }
        }

        public string DeploymentLabelDescription
        {
            get { return _deploymentLabelDescription; }
            set { _deploymentLabelDescription = value; }
        }

        #region History

        /// <summary>
        /// Filled by ExportWizard.Initialize from the package properties saved by a previous
        /// Finish.
        /// </summary>
        public string HistorySelectedEnvironment
        {
            get { return _historySelectedEnvironment; }
            set { _historySelectedEnvironment = value; }
        }

        public string HistorySelectedWorkflowManagementServer
        {
            get { return _historySelectedWorkflowManagementServer; }
            set { _historySelectedWorkflowManagementServer = value; }
        }

        public string HistorySelectedSmartObjectServer
        {
            get { return _historySelectedSmartObjectServer; }
            set { _historySelectedSmartObjectServer = value; }
        }

        public string HistoryLabelName
        {
            get { return _historyLabelName; }
            set { _historyLabelName = value; }
        }

        public string HistoryLabelDescription
        {
            get { return _historyLabelDescription; }
            set { _historyLabelDescription = value; }
        }

        public string HistoryIsAdvanced
        {
            get { return _historyIsAdvanced; }
            set { _historyIsAdvanced = value; }
        }

        #endregion

        #endregion Public Properties

        #region Destructor / Disposer

        /// <summary>
        /// Dispose(false) clears nothing, because fields are only cleared when disposing is true.
        /// </summary>
        ~WizardData()
        {
            this.Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeat calls return early; SuppressFinalize stops the finalizer from running after an
        /// explicit dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Only the string fields and the environment map are cleared; Project,
        /// ExportWizardDefinition and the two flags keep their values.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Free managed resources...
                _selectedEnvironment = null;
                _workflowManagementServer = null;
                _smartObjectServer = null;
                _smartFunctionServer = null;
                _categoryServer = null;
                _environmentFields = null;
                _deploymentLabelName = null;
                _deploymentLabelDescription = null;

                _historySelectedEnvironment = null;
                _historySelectedWorkflowManagementServer = null;
                _historySelectedSmartObjectServer = null;
                _historyLabelName = null;
                _historyLabelDescription = null;
                _historyIsAdvanced = null;
            }
        }

        /// <summary>
        /// True after Dispose() or after the finalizer has run.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion Destructor / Disposer
    }
}
