/*
 * Drives the summary page of the process integration wizard and its run-client-event checkbox.
 * Every activation reapplies the resource strings and the background image. Under
 * WorkflowIntegrationWizard it then ticks the checkbox exactly when the wizard's
 * ShowConfigureClientEvent is set, and under any other wizard it collapses the box. Callers read
 * the choice through ConfigureClientEvent and can show or hide the box through MustRunClientEvent.
 */
using System.Drawing.Imaging;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.WizardFramework.Controls;
using WizardPage = SourceCode.Workflow.WizardFramework.WizardPage;
using ResourceHelper = SourceCode.Workflow.WizardFramework.Localization.ResManager;
using WizardResources = SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resources;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {
        private ResourceHelper _resMngr = null;
        /// <summary>
        /// Backing field for MyProperty.
        /// </summary>
        private bool _enable;

        #region Context

        private WFIntegrationPropertyWizardDefinition Definition
        {
            get { return DataObject as WFIntegrationPropertyWizardDefinition; }
        }

        public ResourceHelper ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResourceHelper("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public bool ConfigureClientEvent
        {
            get
            {
                // Nullable Value throws when IsChecked is null, so this expects the checkbox to
                // hold true or false.
                return chkRunClientEvent.IsChecked.Value;
            }
        }

        public bool MyProperty
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }

        public bool MustRunClientEvent
        {
            get
            {
                // Only Visible counts; Hidden and Collapsed both yield false.
                if (chkRunClientEvent.Visibility == System.Windows.Visibility.Visible)
                    return true;

                return false;
            }

            set
            {
                // Hiding here uses Hidden, which keeps the box's layout space, while OnActivate
                // uses Collapsed, which removes that space.
                if (value)
                    chkRunClientEvent.Visibility = System.Windows.Visibility.Visible;
                else
                    chkRunClientEvent.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        #endregion


        public SummaryPage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "04016";
        }

        #region Initialize Resources

        private void InitializeResources()
        {
            //Resources for the entire page
            ResMngr.InitializeResources(this);
            // The GIF resource is converted to a bitmap source and painted as the page background.
            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(WizardResources.SharePointWorkflowProcessIntegrationWizardImage, ImageFormat.Gif));
        }
        #endregion

        #region  Plugin Initialization

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            //Initialize page resources
            InitializeResources();
        }

        protected override void OnInitialize()
        {
            // Set before base.OnInitialize runs and again in InitializeResources, so the
            // background is present from initialization onward.
            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(WizardResources.SharePointWorkflowProcessIntegrationWizardImage, ImageFormat.Gif));
            base.OnInitialize();
        }
        #endregion

        #region Wizard Method

        protected override bool OnActivate()
        {

            //Resources for the entire page
            InitializeResources();

            // Only WorkflowIntegrationWizard exposes ShowConfigureClientEvent; for example, with
            // it false the box is shown unticked and ConfigureClientEvent reports false.
            if (Wizard is WorkflowIntegrationWizard)
            {
                WorkflowIntegrationWizard kwiWizard = Wizard as WorkflowIntegrationWizard;
                if (kwiWizard.ShowConfigureClientEvent)
                {
                    chkRunClientEvent.IsChecked = true;
                }
                else
                {
                    chkRunClientEvent.IsChecked = false;
                }
            }
            else
            {
                // Collapsing leaves IsChecked unchanged, so ConfigureClientEvent still reads the
                // box's last state.
                chkRunClientEvent.Visibility = System.Windows.Visibility.Collapsed;
            }

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
         
            return true;
        }
        #endregion
    }
}
