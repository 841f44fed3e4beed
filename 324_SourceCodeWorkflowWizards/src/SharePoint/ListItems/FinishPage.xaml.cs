/*
 * Final page of the list item wizard. Once the plugin context is set, it applies localized
 * resources and the wizard background image. Its activate, deactivate and validate hooks all
 * return true, so it never holds up navigation. Its resource manager is created on first use and
 * released in Dispose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Wizards.SharePoint.Common;


namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishedPage : WizardPage
    {

        #region declarations

        /// <summary>
        /// Cached wizard. The PropertyWizard getter replaces it with the base Wizard whenever that
        /// is set, so the setter's value is used only while Wizard is null.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private ResManager _resMngr;
        private WizardData _wizardData;

        #endregion

        #region constructors

        public FinishedPage()
        {
            InitializeComponent();
            PageHelpIndex = "15017";
        }

        #endregion

        #region Properties

        public PropertyWizard PropertyWizard
        {
            get
            {
                // With neither a base Wizard nor a set value there is nothing to return, so this
                // throws instead of handing back null.
                if (_propertyWizard == null && Wizard == null)
                {
                    throw (new NullReferenceException("PropertyWizard cannot be null."));
                }
                else if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }
                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }

        public ListItemEventItem EventItem
        {
            // The as cast gives null when DataObject is not a ListItemEvent, and reading EventItem
            // from it then throws NullReferenceException.
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                // Created once on first read and reused until Dispose clears the field.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                // Read afresh on each access, so it follows any later change to the thread's UI
                // culture.
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        public WizardData WizardData
        {
            get
            {
                return _wizardData;
            }
            set
            {
                _wizardData = value;
            }
        }

        #endregion

        #region Methods

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            // This goes through ResMngr, so this is where the page's resource manager is first
            // created.
            ResMngr.InitializeResources(this);

            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SharePointListItemWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
        }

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

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false, so a later ResMngr read builds a new manager
            // instead of returning the released one.
            _resMngr = null;
            base.Dispose(disposing);
        }

        #endregion

    }
}
