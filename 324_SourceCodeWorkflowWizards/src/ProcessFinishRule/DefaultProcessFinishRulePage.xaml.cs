/*
 * Provides a wizard page that turns a process's finish rule on or off with one checkbox.
 * Activating the page shows whether the process has a finish rule. It also shows the code ribbon
 * only when code editing is licensed and the process supplies a document service. Deactivating
 * writes the checkbox back, either creating a default finish rule or clearing the existing one.
 * The Rule property is the shared path for both, reading and writing FinishRule on the page's data
 * object. The view-code button saves first, opens the rule's extender window if there is one, and
 * closes the wizard host.
 */
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.ProcessFinishRule;
using SourceCode.Workflow.Wizards.ProcessFinishRule.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners;
using WizardResources = SourceCode.Workflow.Wizards.Resources;

namespace SourceCode.Workflow.Wizards.ProcessFinishRule
{
    using DefaultProcessFinishRule = SourceCode.Workflow.Design.ProcessFinishRule.DefaultProcessFinishRule;
    /// <summary>
    /// Interaction logic for DefaultProcessFinishRulePage.xaml
    /// </summary>
    public partial class DefaultProcessFinishRulePage : WizardPage
    {
        #region Variables
        /// <summary>
        /// Kept alongside DataObject so the service check can query this process directly.
        /// </summary>
        private Process _process;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DefaultProcessFinishRulePage class.
        /// </summary>
        public DefaultProcessFinishRulePage(Process process)
            : base(process)
        {
            // Cache the process
            _process = process;

            // Specify the page help id
            this.PageHelpIndex = "47002";

            // Initialize
            InitializeComponent();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs after InitializeComponent has created the named controls, so resource text can be
        /// assigned to them here.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialize();

            // Initialize the resources
            InitializeResources();
        }
        /// <summary>
        /// Reloading on each activation keeps the checkbox and ribbon in step with the process when
        /// the page is shown again.
        /// </summary>
        protected override bool OnActivate()
        {
            // Load the data
            LoadData();

            return true;
        }
        /// <summary>
        /// SaveData returns true in every path, so leaving the page is never blocked.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Save data
            return SaveData();
        }
        protected override bool OnValidate()
        {
            // The checkbox has no invalid state, so the page always validates.
            return true;
        }
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Initialize the controls with resource strings
        /// </summary>
        private void InitializeResources()
        {
            // TitleBar
            TitleBarContent = Resource.TitleBarContent;
            InfoBarContent = Resource.InfoBarContent;

            viewCodeRibbonItem.Header = Resource.viewCodeRibbonItem;

            chkEnableFinishRule.Content = Resource.chkEnableFinishRule;
        }

        private void viewCodeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving first ensures that a rule newly enabled by the checkbox exists before its
                // extender is looked up, and that an unchecked box clears the rule so no window
                // opens.
                SaveData();

                if (Rule != null && Rule.Extender != null)
                    Rule.Extender.OpenWindow();
                
                // The host is closed with true whether or not an extender window was opened.
                Wizard.Host.Close(true);
            }
            catch (System.Exception ex)
            {
                // Any exception from saving, opening the window or closing the host is shown as an
                // error message instead of being propagated.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, WizardResources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// load data
        /// </summary>
        private void LoadData()
        {
            // The checkbox reflects only whether a rule exists, not any setting inside the rule.
            if (Rule != null)
                chkEnableFinishRule.IsChecked = true;
            else
                chkEnableFinishRule.IsChecked = false;

            // Hidden rather than Collapsed keeps the ribbon's layout space reserved when code
            // editing is unavailable.
            if (IsIDocumentServiceAvailable())
            {
                pageRibbon.Visibility = System.Windows.Visibility.Visible;
                viewCodeRibbonItem.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                pageRibbon.Visibility = System.Windows.Visibility.Hidden;
                viewCodeRibbonItem.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private bool SaveData()
        {
            // If there is no rule and the box is checked, a new DefaultProcessFinishRule is
            // assigned. If there is a rule and the box is unchecked, it is set to null. The other
            // two combinations leave the process unchanged.
            if (Rule == null)
            {
                if (chkEnableFinishRule.IsChecked.Value)
                {
                    Rule = new DefaultProcessFinishRule();
                }
            }
            else if (Rule != null)
            {
                if (!chkEnableFinishRule.IsChecked.Value)
                {
                    Rule = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads FinishRule only when DataObject is a Process and otherwise returns null, so
        /// LoadData and the click handler treat a non-process data object as having no rule.
        /// </summary>
        private Authoring.ProcessFinishRule Rule
        {
            get
            {
                if (DataObject is Process)
                    return (DataObject as Process).FinishRule;
                else
                    return null;
            }
            set
            {
                (DataObject as Process).FinishRule = value;
            }
        }

        private bool IsIDocumentServiceAvailable()
        {
            // Both the code-editing feature flag and a document service from the process are
            // required, and if either is missing the code ribbon is hidden.
            if (K2LicenseProvider.IsFeatureEnabled("Allow Code Editing") &&
                _process.GetService(typeof(IDocumentService)) != null)
                return true;
            else
                return false;
        }
        #endregion
    }
}
