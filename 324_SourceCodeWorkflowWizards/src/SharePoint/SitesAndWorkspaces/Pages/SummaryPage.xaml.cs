using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Localization;

using System.Globalization;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {
        /// <summary>
        /// This object represents one activity pane inside the taskpane editor
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition Definition
        {
            get
            {
                // Returns null when the page's data object is not an
                // EventsPropertyWizardDefinition, so the settings handler would then throw.
                return base.DataObject as SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// This object is used to localize the control according to the language settings
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Retrieves the Culture info
        /// </summary>
        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// This is a reference to the ResMngr
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;

        private ManageAdvancedSettings _IntegrationAdvancedSettings;

        public SummaryPage(SourceCode.Framework.PersistableContainerObject obj)
            : base(obj)
        {
            this.PageHelpIndex = "13006";
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// This page is not the first page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// This page is not the first page
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
        }

        /// <summary>
        /// This event is raised when the user is activating this wizard page
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            txbSummaryPageDescription.Text = SitesResources.txbSummaryPageDescription;
            // Hidden rather than collapsed, so the checkbox still keeps its row height in the
            // layout.
            chkRunPeoplesAndGroupsWizard.Visibility = Visibility.Hidden;
            
            return true;
        }

        /// <summary>
        /// This event is raised when the user is deactivating this wizard page
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            //Perform nothing.
            return true;
        }

        /// <summary>
        /// This event is raised for the Finish-button is clicked
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            return true;
        }

        /// <summary>
        /// Disposes all resources that have been initialised
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }

            }
            _resMngr = null;
            base.Dispose(disposing);
        }

        #endregion


        #region Private methods and properties

        /// <summary>
        /// This method will (de)initialize all controls inside this wizard page
        /// </summary>
        private void InitializeResources()
        {
            //Initialize labels
            ResMngr.InitializeResources(this);

            // The background is built from an embedded GIF resource each time resources are
            // initialised.
            this.Background = new ImageBrush(
                CommonMethods.CreateBitmapFromSource(
                    Resources.SharePointSitesandWizardImage,
                    System.Drawing.Imaging.ImageFormat.Gif
                )
            );
        }
        #endregion


        #region Events

        /// <summary>
        /// This event is raised if the user is selecting an advanced option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hlManageAdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // _IntegrationAdvancedSettings is never assigned in this class, so the call
                // throws; the empty catch swallows that and any other error silently.
                _IntegrationAdvancedSettings.OpenManageAdvancedSettingsPage();
            }
            catch { }
        }

        /// <summary>
        /// This method processes the choices that the user has made on the Advanced page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _IntegrationAdvancedSettings_OnPageClosed(object sender, EventArgs e)
        {
            // Settings are applied only when the advanced page was closed with OK; cancelling
            // leaves the definition as it was.
            if (!_IntegrationAdvancedSettings.OKClicked)
                return;

            //Update the K2 Server Name
            Definition.K2ServerName = _IntegrationAdvancedSettings.RequiredSettings[typeof(WorkflowServerField)];

            //Update the Web Service Location
            Definition.SharePointServiceSiteURL = _IntegrationAdvancedSettings.RequiredSettings[typeof(WebServiceField)];
        }

        #endregion

    }
}
