using System;
using System.Globalization;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Document property Wizard.
    /// </summary>
    [ConfigurationName("F2C3CE5F-84AB-4704-B6A5-E34CC27BF7A1")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource", "DocumentEventWizardDisplayName", typeof(DocumentPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource", "DocumentEventWizardDescription", typeof(DocumentPropertyWizard))]
    public class DocumentPropertyWizard : PropertyWizard
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the Document Property wizard.
        /// </summary>
        public DocumentPropertyWizard()
        {
            // This holds only the property wizard's own definition. The event's definition is read
            // from the event itself.
            Definition = new DocumentPropertyWizardDefinition();
            WizardModeChanged += DocumentPropertyWizard_WizardModeChanged;
        }

        #endregion Constructors

        #region Private Class Data Members

        private DocumentWizard _documentWizard;
        private DocumentEvent _event;
        private DocumentEventItem _eventItem;
        private DocumentsCommon _documentsCommon;

        #endregion Private Class Data Members

        #region Public Properties

        /// <summary>
        /// Gets the Property Wizard Definition
        /// </summary>
        public DocumentPropertyWizardDefinition PropertyWizardDefintion
        {
            get
            {
                return Definition as DocumentPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Gets the Event Definition
        /// </summary>
        public DocumentWizardDefinition WizardDefinition
        {
            get
            {
                // GetEventContext must have run first, because _event is dereferenced here.
                return _event.WizardDefinition as DocumentWizardDefinition;
            }
        }

        /// <summary>
        ///  The current UI culture.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        #endregion Public Properties

        #region Initialize Methods

        /// <summary>
        /// Initializes the property wizard. This method is called each time the wizard is run and allows the wizard to configure new
        /// specific items prior to actual execution.
        /// </summary>
        /// <param name="e">A set of arguments that includes the hosting parent within the workflow and the insertion index.</param>
        public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.Initialize(e);

            // This is null when the owning wizard is not a DocumentWizard.
            _documentWizard = Wizard as DocumentWizard;

            // This must run before DocumentsCommon is created, because it supplies _event and the
            // current activity and process.
            GetEventContext(e.Parent);

            _documentsCommon = new DocumentsCommon(_event, this.PropertyWizardDefintion, this, _wizardData);
            // True marks property-wizard use, where DocumentWizard passes false.
            _documentsCommon.InitializePages(true);
            _documentsCommon.InitializePagesForDisplay();

            // InitPagesForDisplay runs after InitializePagesForDisplay, the same order the main
            // wizard uses.
            _documentsCommon.InitPagesForDisplay();
        }

        #endregion Initialize Methods

        #region Operations

        /// <summary>
        /// Executes the Property Wizard.
        /// </summary>
        public override void Execute(SourceCode.Framework.IWizardHostService host)
        {
            base.Execute(host);
        }

        /// <summary>
        /// Handles page navigation.
        /// </summary>
        /// <param name="destinationPage">The page to navigate to</param>
        /// <param name="direction">The direction to navigate</param>
        /// <returns>A value indicating whether navigation was successful</returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // NavPages may substitute a different destination page.
            return base.OnNavigateToPage(_documentsCommon.NavPages(destinationPage, direction), direction);
        }

        // The OnFinish method is called when the wizard is finalized and ready to be applied to the items within the MelneLin designer.
        protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
        {
            bool finish = base.OnFinish(host);

            // A null result means every page passed, so the settings can be saved.
            WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);

            if (errorPage == null)
            {
                // The event is stored only in Add mode.
                if (WizardMode.Equals(WizardModes.Add))
                {
                    DocumentsCommon.StoreItem(_event, false);
                }

                _event.EventItem.CreateSaveData();
                // The name edited on the pages becomes the event's Name.
                _event.Name = (_event.WizardDefinition as DocumentWizardDefinition).EventName.DesignTimeValue;

                return finish;
            }
            else
            {
                // The user is returned to the failing page, and returning false keeps the wizard
                // open.
                OnNavigateToPage(errorPage, Direction.Backward);

                return false;
            }
        }

        #endregion Operations

        #region IDisposable Members

        /// <summary>
        /// Releases the unmanaged resources used by the Wizard and optionally releases the 
        /// managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_wizardData != null)
                {
                    _wizardData.Dispose();
                }
                if (_documentsCommon != null)
                {
                    _documentsCommon.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable Members

        #region Private Methods

        /// <summary>
        /// Handles the Wizard Mode Changed Event.
        /// </summary>
        void DocumentPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // The action-selection items are toggled before the pages are prepared for display.
            // _documentsCommon must already be set by Initialize.
            _documentsCommon.ToggleActionSelectionPageItems();
            _documentsCommon.InitializePagesForDisplay();
        }

        /// <summary>
        /// Gets the event context.
        /// </summary>
        internal void GetEventContext(object parent)
        {
            // Unlike DocumentWizard there is no process branch, and the event keeps its own
            // WizardDefinition. Any other parent type leaves a fresh event with no activity or
            // process set.
            _event = new DocumentEvent();

            if (parent is Activity)
            {
                _wizardData.CurrentActivity = parent as Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            else if (parent is DocumentEvent)
            {
                _event = parent as DocumentEvent;
                _wizardData.CurrentActivity = _event.Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }

            _eventItem = _event.EventItem;
        }

        #endregion Private Methods

        /// <summary>
        /// The information for the Wizard.
        /// </summary>
        private WizardData _wizardData = new WizardData();
    }
}
