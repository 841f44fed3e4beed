/*
 * Shows the last page of the SharePoint events wizard. It reads the shared definition from
 * DataObject and sets its help index and background image. When the plugin context is set, it
 * loads localized text and hides the four chkRun checkboxes. Activation, deactivation and
 * validation always succeed, so this page never blocks navigation. A link opens an advanced
 * settings page. Its close handler writes the chosen workflow server and web service values into
 * the definition, but only when OK was clicked.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using ed = SourceCode.Workflow.Design.SharePoint.Events;
using resx = SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources;
using Res = SourceCode.Workflow.Wizards.SharePoint.Events.Resources;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {
        /// <summary>
        /// The as-cast yields null when the page's DataObject is of another type.
        /// </summary>
        private ed.EventsPropertyWizardDefinition Definition
        {
            get { return DataObject as ed.EventsPropertyWizardDefinition; }
        }
        #region Class Variables

        private ResManager _resMngr;
        public ResManager ResMngr
        {
            get
            {
                // Created on first access only, so Dispose releases it only when it was used.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// The culture info.
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Read by the link click and close handlers. Dispose only drops this reference and does
        /// not dispose the object.
        /// </summary>
        private ManageAdvancedSettings _IntegrationAdvancedSettings;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the SummaryPage class.
        /// </summary>
        public SummaryPage(PersistableContainerObject obj):
            base(obj)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "03006";
            // The bitmap resource is converted to a PNG-based image source and wrapped in an
            // ImageBrush. WelcomePage builds the same brush for its background.
            this.Background = (System.Windows.Media.Brush)
                new System.Windows.Media.ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource((System.Drawing.Bitmap)Res.SharePointEventIntegrWizardImage, ImageFormat.Png));            
        }
        #endregion
         
        #region WizardPage Overrides

        protected override void OnSetPluginContext( )
        {
            base.OnSetPluginContext();
            // Runs after the base call. InitializeResources fills the page's localized text and
            // then hides the checkboxes.
            this.InitializeResources();
        }

        /// <summary>
        /// These three overrides do no work and always return true. Arriving at, leaving or
        /// validating this page therefore never stops navigation.
        /// </summary>
        protected override bool OnActivate()
        {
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

        #region Private Methods
        private void InitializeResources( )
        {
            ResMngr.InitializeResources(this);
            // Hidden, unlike Collapsed, keeps each checkbox's layout space while it is not shown.
            chkRunDocumentsWizard.Visibility = Visibility.Hidden;
            chkRunListItemsWizard.Visibility = Visibility.Hidden;
            chkRunPeoplesAndGroupsWizard.Visibility = Visibility.Hidden;
            chkRunRecordsWizard.Visibility = Visibility.Hidden;
        }

        #endregion

        private void hlManageAdvancedSettings_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // Any exception raised while opening the settings page is caught and ignored. A
                // failed open leaves the summary page unchanged.
                _IntegrationAdvancedSettings.OpenManageAdvancedSettingsPage( );
            }
            catch
            {
            }
        }

        void _IntegrationAdvancedSettings_OnPageClosed( object sender, EventArgs e )
        {
            // Values are copied only when the user confirmed with OK. Field types act as keys, and
            // the values are assigned directly, not cloned as the wizard's OnFinish does.
            if( _IntegrationAdvancedSettings.OKClicked )
            {
                Definition.K2ServerName = _IntegrationAdvancedSettings.RequiredSettings[typeof( WorkflowServerField )];
                Definition.SharePointServiceSiteURL = _IntegrationAdvancedSettings.RequiredSettings[typeof( WebServiceField )];
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Named controls are released only during explicit disposal. The resource manager and
            // settings references are cleared in both cases before the base class disposes.
            if( disposing )
            {
                if (_resMngr != null)
                    _resMngr.Dispose();
                chkRunDocumentsWizard = null;
                chkRunListItemsWizard = null;
                chkRunPeoplesAndGroupsWizard = null;
                chkRunRecordsWizard = null;
                grdMain = null;
                pageFinished = null;
                txbSummaryPageDescription = null;
            }
            _resMngr = null;
            _IntegrationAdvancedSettings = null;
            base.Dispose(disposing);
        }
    }
}
