/*
 * Finishing page of the SharePoint document wizard, which puts no checks on navigation:
 * activation, deactivation and validation all succeed. The wizard reference comes from the base
 * Wizard when present, and the resource manager is created on first use and released on dispose.
 * The event item is read from the page's DataObject, so that object must be a document event.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    #region using

    using System;
    using System.Globalization;
    using System.Windows.Controls;

    using SourceCode.SmartObjects.Client;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;

    using Resources = SourceCode.Workflow.Wizards.Resources;

    #endregion using

    /// <summary>
    /// Interaction logic for FinishedPage.xaml
    /// </summary>
    public partial class FinishedPage
    {
        #region Fields

        PropertyWizard _propertyWizard;
        ResManager _resMngr;
        SourceCode.Workflow.Wizards.SharePoint.Common.WizardData _wizardData;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Prefers the base Wizard whenever it is set, refreshing the cached field; the stored
        /// value is only a fallback when Wizard is null.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null)
                {
                    // Reached only when neither the base Wizard nor an assigned value exists.
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (Wizard != null)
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

        public SourceCode.Workflow.Design.SharePoint.Documents.DocumentEventItem EventItem
        {
            get
            {
                // If DataObject is not a DocumentEvent, the cast yields null and reading EventItem
                // throws.
                return (DataObject as SourceCode.Workflow.Design.SharePoint.Documents.DocumentEvent).EventItem;
            }
        }

        public ResManager ResMngr
        {
            get
            {
                // Created lazily on first access, so Dispose has nothing to release if this
                // property was never read.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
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

        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }
        #endregion Properties

        #region Constructors

        public FinishedPage()
        {
            InitializeComponent();

            PageHelpIndex = "16041";
        }

        #endregion Constructors

        #region Overrides

        protected override void OnSetPluginContext()
        {
            // The base runs first, then the localized strings are applied and the GIF resource is
            // set as the page background.
            base.OnSetPluginContext();

            ResMngr.InitializeResources(this);

            this.Background = new System.Windows.Media.ImageBrush(CommonMethods.CreateBitmapFromSource(Resources.SharePointDocumentWizardImage,
              System.Drawing.Imaging.ImageFormat.Gif));
        }

        protected override bool OnActivate()
        {
            // Always true, so this page never blocks entry, exit or finishing.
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
                // The manager is disposed only on an explicit dispose, but the field is cleared in
                // every case so later access to ResMngr builds a new one.
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }

            _resMngr = null;

            base.Dispose(disposing);
        }

        #endregion Overrides
    }
}
