/*
 * Fills the two form-template drop-downs on a workflow integration wizard page with the names of
 * files in the form templates folder of the current process's project. Each activation runs
 * LoadData, which shows a wait cursor and calls RefreshFormTemplates. The process comes from
 * WizardData, which is resolved through whichever of the two integration wizard types hosts the
 * page. A failure while loading shows an error message and closes the wizard host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using ResourceHelper = SourceCode.Workflow.WizardFramework.Localization.ResManager;
using WizardPage = SourceCode.Workflow.WizardFramework.WizardPage;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    public partial class IPProjectSystemSourcePage : WizardPage
    {
        /// <summary>
        /// Created on first use by ResMngr and reused on every later access.
        /// </summary>
        private ResourceHelper _resMngr = null;

        #region Context

        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
        {
            // The as-cast yields null when the data object is not a
            // WFIntegrationPropertyWizardDefinition.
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

        public WizardData WizardData
        {
            // Checks the host wizard against the two integration wizard types in turn and returns
            // null for any other wizard; RefreshFormTemplates then throws when it reads
            // CurrentProcess, and LoadData's catch reports that error.
            get
            {
                if (Wizard is WorkflowIntegrationWizard)
                    return (Wizard as WorkflowIntegrationWizard).WizardData;
                if (Wizard is WorkflowIntegrationPropertyWizard)
                    return (Wizard as WorkflowIntegrationPropertyWizard).WizardData;
                return null;
            }
        }
        #endregion


        public IPProjectSystemSourcePage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "04014";
            // The buttons exist only after InitializeComponent has built the XAML tree, so their
            // handlers are attached after it.
            btnAddAssociationForm.Click += btnAddAssociationForm_Click;
            btnAddInstantiationForm.Click += btnAddInstantiationForm_Click;
        }

        protected override bool OnActivate()
        {
            // Because the lists reload on every activation, they match the project's files at the
            // moment the user reaches this page.
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeResources();
        }

        internal void LoadData()
        {
            try
            {
                Wizard.Host.ChangeMouseCursorToWaiting();

                RefreshFormTemplates();
            }
            catch
            {
                // The "{0}" placeholder in the message takes the load action text, and the host is
                // then closed with false, which ends the wizard.
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle,
                                    Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction),
                                    ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
            }
            finally
            {
                // Runs on success and on failure, so the wait cursor set above is reset either
                // way.
                Wizard.Host.ResetMouseCursor();
            }
        }

        private void SaveData()
        {
        }
        #region initialize UI

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        #endregion

        #region EventHandler

        private void RefreshFormTemplates()
        {
            // Both lists are emptied first so repeated activations do not add duplicate names.
            cboAssociationForm.Items.Clear();
            cboInstantiationForm.Items.Clear();
            IProjectFolder templateFolder = SourceCode.Workflow.Design.InfoPath.Common.GetFormTemplatesProjectFolder(WizardData.CurrentProcess.Project);

            // Each file name goes into both lists, so the two lists hold the same names in the
            // same order.
            foreach(IProjectFile projectfile in templateFolder.Files)
            {
                cboAssociationForm.Items.Add(projectfile.Name);
                cboInstantiationForm.Items.Add(projectfile.Name);
            }

            // With an empty folder each list ends up holding the single item "None"; since both
            // lists get the same files, the two checks always agree.
            if(cboAssociationForm.Items.Count == 0)
            {
                cboAssociationForm.Items.Add("None");
            }
            if(cboInstantiationForm.Items.Count == 0)
            {
                cboInstantiationForm.Items.Add("None");
            }
        }

        protected void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnAddInstantiationForm_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnAddAssociationForm_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
