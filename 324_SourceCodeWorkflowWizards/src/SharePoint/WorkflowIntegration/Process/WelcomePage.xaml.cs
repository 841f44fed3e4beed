/*
 * Handles the welcome page's advanced-mode checkbox, which is tied to the RunInAdvancedMode flag
 * of the WFIntegrationPropertyWizardDefinition held as DataObject. Each activation copies the flag
 * into the checkbox. Ticking or unticking the box writes the flag at once and switches the wizard
 * between advanced and default mode. OnValidate stores the checkbox state again, and resource
 * strings and the background image are applied once the control is initialized.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Framework.Wizard;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.WizardFramework.Controls;

using ResourceHelper = SourceCode.Workflow.WizardFramework.Localization.ResManager;
using WizardPage = SourceCode.Workflow.WizardFramework.WizardPage;
using WizardResources = SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resources;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        private ResourceHelper _resMngr = null;

        #region context

        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
        {
            get { return (DataObject as WFIntegrationPropertyWizardDefinition); }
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

        #endregion

        public WelcomePage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            // Attached after InitializeComponent, since the checkbox is created there.
            chkRunAdvancedMode.Checked += chkRunAdvancedMode_Checked;
            chkRunAdvancedMode.Unchecked += chkRunAdvancedMode_UnChecked;
            PageHelpIndex = "04001";
        }

        #region Initialize Resources

        private void InitializeResources()
        {
            //Resources for the entire page
            ResMngr.InitializeResources(this);
            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(WizardResources.SharePointWorkflowProcessIntegrationWizardImage, ImageFormat.Gif));
        }
        #endregion

        #region Methods

        internal void LoadData()
        {
            // Assigning IsChecked raises Checked or Unchecked when the value changes, so loading
            // can also switch the wizard mode through the handlers below.
            chkRunAdvancedMode.IsChecked = PropertyWizardDefinition.RunInAdvancedMode;
        }

        private void SaveData()
        {
            // While the flag is true it is never cleared here; the checkbox is forced back to
            // ticked instead. Because the Unchecked handler has already reset the flag, unticking
            // still reaches the first branch: for example, an unticked box leaves the flag false,
            // and false is written back.
            if (!PropertyWizardDefinition.RunInAdvancedMode)
                PropertyWizardDefinition.RunInAdvancedMode = chkRunAdvancedMode.IsChecked.Value;
            else
                chkRunAdvancedMode.IsChecked = true;
        }

        #endregion

        #region Wizard

        protected override bool OnActivate()
        {
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            //store data
       
            SaveData();
            return true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeResources();
        }
        #endregion

        #region Event Handlers

        private void chkRunAdvancedMode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Writes the flag immediately instead of waiting for SaveData, then switches the
            // wizard to advanced mode.
            PropertyWizardDefinition.RunInAdvancedMode = true;
            Wizard.SetWizardMode(WizardModes.Advanced);
        }

        private void chkRunAdvancedMode_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the flag here is what lets SaveData accept an unticked box.
            PropertyWizardDefinition.RunInAdvancedMode = false;
            Wizard.SetWizardMode(WizardModes.Default);
        }
        #endregion
    }
}
