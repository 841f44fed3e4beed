/*
 * Opening page of the SharePoint document wizard, where the user picks simple or advanced mode
 * with a checkbox. The constructor takes the document wizard definition from the page's
 * DataObject, and the checkbox starts from that definition's saved flag. Each toggle writes the
 * flag back, switches the PropertyWizard mode and asks DocumentsCommon to rebuild the page set.
 * DocumentsCommon must therefore be assigned before the plugin context is set, because setting the
 * checkbox there can already fire a handler. When the event item has no simple mode, activation
 * forces advanced mode and locks the checkbox.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    #region using

    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    using SourceCode.Framework;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using Resources = SourceCode.Workflow.Wizards.Resources;

    #endregion using

    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage
    {
        #region Fields

        PropertyWizard _propertyWizard;
        ResManager _resMngr;
        WizardData _wizardData;
        /// <summary>
        /// Supplied through the DocumentsCommon property; both toggle handlers call it without a
        /// null check.
        /// </summary>
        DocumentsCommon _documentsCommon;
        SourceCode.Workflow.Design.SharePoint.Documents.DocumentWizardDefinition _documentWizadDefinition;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Prefers the base Wizard whenever it is set, falling back to the stored value and
        /// throwing when both are null.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null)
                {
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

        public SourceCode.Workflow.Design.SharePoint.Documents.DocumentEvent Event
        {
            get
            {
                return DataObject as SourceCode.Workflow.Design.SharePoint.Documents.DocumentEvent;
            }
        }

        public SourceCode.Workflow.Design.SharePoint.Documents.DocumentEventItem EventItem
        {
            get
            {
                // Throws if DataObject is not a DocumentEvent, since the cast then yields null.
                return (DataObject as SourceCode.Workflow.Design.SharePoint.Documents.DocumentEvent).EventItem;
            }
        }

        public ResManager ResMngr
        {
            get
            {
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

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        public DocumentsCommon DocumentsCommon
        {
            get { return _documentsCommon; }
            set { _documentsCommon = value; }
        }
        #endregion Properties

        #region Constructors

        public WelcomePage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // Event reads DataObject, so it must already be a DocumentEvent here; otherwise this
            // line throws.
            _documentWizadDefinition = Event.WizardDefinition as SourceCode.Workflow.Design.SharePoint.Documents.DocumentWizardDefinition;
            PageHelpIndex = "16001";
        }

        #endregion Constructors

        #region Overrides

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            ResManager resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
            resMngr.InitializeResources(this);

            this.Background = new System.Windows.Media.ImageBrush(CommonMethods.CreateBitmapFromSource(Resources.SharePointDocumentWizardImage,
                           System.Drawing.Imaging.ImageFormat.Gif));

            // The handlers are attached before IsChecked is set below, so restoring a saved value
            // of true runs the Checked handler and applies advanced mode at once.
            chkRunAdvancedMode.Checked += new RoutedEventHandler(chkRunAdvancedMode_Checked);
            chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_Unchecked);

            chkRunAdvancedMode.IsChecked = _documentWizadDefinition.RunAdvancedMode;

        }

        protected override bool OnActivate()
        {
            // With simple mode unavailable, forcing the box on fires the Checked handler if it was
            // off, switching to advanced mode; disabling it keeps the user from switching back.
            if (EventItem.IsSimpleModeAvaliable())
            {
                chkRunAdvancedMode.IsEnabled = true;
            }
            else
            {
                chkRunAdvancedMode.IsChecked = true;
                chkRunAdvancedMode.IsEnabled = false;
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

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (chkRunAdvancedMode != null)
                {
                    // Removing a new delegate works because delegates compare equal by target and
                    // method, so this detaches the handlers added in OnSetPluginContext.
                    chkRunAdvancedMode.Checked -= new RoutedEventHandler(chkRunAdvancedMode_Checked);
                    chkRunAdvancedMode.Unchecked -= new RoutedEventHandler(chkRunAdvancedMode_Unchecked);
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }

            // Cleared whether or not disposing, so a later ResMngr access creates a fresh manager.
            _resMngr = null;

            base.Dispose(disposing);
        }
        #endregion Overrides

        #region Methods

        void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {

            // The saved flag, the wizard mode and the page set are updated in this order, with the
            // page rebuild last.
            _documentWizadDefinition.RunAdvancedMode = true;
            PropertyWizard.SetWizardMode(WizardModes.Advanced);
            _documentsCommon.InitPagesForDisplay();
        }

        void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirrors the Checked handler: clears the flag, returns to simple mode and rebuilds
            // the page set.
            _documentWizadDefinition.RunAdvancedMode = false;
            PropertyWizard.SetWizardMode(WizardModes.Simple);
            _documentsCommon.InitPagesForDisplay();
        }
        #endregion Methods

    }
}
