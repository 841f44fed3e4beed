using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Document Event wizard.
    /// </summary>
    [ConfigurationName("B9983C29-7D66-4f2d-BEE4-4B72EF31D9A4")]
    [DisplayName(ResourceString, "DocumentEventWizardDisplayName", typeof(DocumentWizard))]
    [Description(ResourceString, "DocumentEventWizardDescription", typeof(DocumentWizard))]
    [ToolboxBitmap(typeof(DocumentWizard), "Resources.SPDocumentEventWizard.ico")]
    public class DocumentWizard : Wizard
    {
        #region Constructors

        /// <summary>
        /// The resource for getting localized data.
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource";

        /// <summary>
        /// Instantiates a new instance of the Document Event wizard.
        /// </summary>
        public DocumentWizard()
        {
            // The event and this wizard share this one definition object, because GetEventContext
            // assigns it to the event's WizardDefinition.
            this.Definition = new DocumentWizardDefinition();
            // The handler uses _documentsCommon, which only InitializeWizard sets, and only when
            // it gets a non-null parent.
            WizardModeChanged += DocumentWizard_WizardModeChanged;
        }

        #endregion Constructors

        #region Private Class Data Members

        /// <summary>
        /// This is the first DocumentPropertyWizardDefinition among the event's property wizard
        /// definitions. InitializeWizard throws if there is none.
        /// </summary>
        private DocumentPropertyWizardDefinition _propertyWizardDefintion;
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
                return _propertyWizardDefintion;
            }
        }

        /// <summary>
        /// Gets the Event Definition
        /// </summary>
        public DocumentWizardDefinition WizardDefinition
        {
            get
            {
                // This is null if Definition has been replaced by an object of another type.
                return Definition as DocumentWizardDefinition;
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
        /// Initializes the wizard for a new execution. This method allows the wizard to configure new
        /// specific items prior to keeping the collected wizard data.
        /// 
        /// This execution of the wizard means that the user is redefining the wizard from the start.
        /// The wizard was not modified at a later time via the PropertyWizard definition.
        /// To the MelneLin designer this is a new wizard execution.
        /// </summary>
        /// <param name="e">A set of arguments that includes the hosting parent within the workflow and the insertion index.</param>
        public override void InitializeForNewExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            // True means the new event is added to the activity's event list.
            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        /// <summary>
        /// Initializes the wizard for a new execution that is being invoked via delayed execution. This method allows the wizard to configure new
        /// specific items prior to keeping the collected wizard data.
        /// 
        /// This execution of the wizard means that the user is redefining the wizard from the start.
        /// The wizard was not modified at a later time via the PropertyWizard definition.
        /// To the MelneLin designer this is a new wizard execution.
        /// If the wizard has options that need executing, this method is excuted asynchronously via a separate thread.
        /// 
        /// This method will be called instead of the non-delayed version for all wizards where the designer has set "IsDelayedExecution" to true.
        /// </summary>
        /// <param name="e">A set of arguments that includes the hosting parent within the workflow and the insertion index.</param>
        public override void InitializeForNewDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);

            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        /// <summary>
        /// Initializes the wizard for an existing execution. This method allows the wizard to configure new
        /// specific items.
        /// 
        /// This execution of the wizard means that the user is redefining an existing wizard from the start.
        /// The wizard was not modified at a later time via the PropertyWizard definition.
        /// To the MelneLin designer this is an existing execution that is being invoked to configure the same
        /// instance as created by the NewExecution method.
        /// </summary>
        /// <param name="e">A set of arguments that includes the hosting parent within the workflow and the insertion index.</param>
        public override void InitializeForReExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);

            // False means the event already belongs to the activity, so it is not added again.
            InitializeWizard(e.Parent, e.InsertIndex, false);
        }

        /// <summary>
        /// Initializes the wizard for an existing execution being invoked via delayed execution. This method allows the wizard to configure new
        /// specific items.
        /// 
        /// This execution of the wizard means that the user is redefining an existing wizard from the start.
        /// The wizard was not modified at a later time via the PropertyWizard definition.
        /// To the MelneLin designer this is an existing execution that is being invoked to configure the same
        /// instance as created by the NewExecution method.
        /// If the wizard has options that need executing, this method is excuted asynchronously via a separate thread.
        /// 
        /// This method will be called instead of teh non-delayed version for all wizards where the designer has set "IsDelayedExecution" to true.
        /// </summary>
        /// <param name="e">A set of arguments that includes the hosting parent within the workflow and the insertion index.</param>
        public override void InitializeForDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);

            InitializeWizard(e.Parent, e.InsertIndex, false);
        }

        #endregion Initialize Methods

        #region Operations

        /// <summary>
        /// Handles page navigation.
        /// </summary>
        /// <param name="destinationPage">The page to navigate to</param>
        /// <param name="direction">The direction to navigate</param>
        /// <returns>A value indicating whether navigation was successful</returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // NavPages may return a different page from the one requested, and the base class
            // navigates to whatever it returns.
            return base.OnNavigateToPage(_documentsCommon.NavPages(destinationPage, direction), direction);
        }

        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only an activity or a process can host a new instance. Any other parent is rejected.
            return (parent is Activity || parent is Process) ? true : false;
        }

        // The OnFinish method is called when the wizard is finalized and ready to be applied to the items within the MelneLin designer.
        protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
        {
            // The base result is worked out first, but it is returned only when no page reports an
            // error.
            bool finish = base.OnFinish(host);

            // A null result means no page has errors, so the settings can be saved.
            WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);

            if (errorPage == null)
            {
                // The event is stored only in Add mode. In other modes the event is already held.
                if (WizardMode.Equals(WizardModes.Add))
                {
                    DocumentsCommon.StoreItem(_event, false);
                }

                _event.EventItem.CreateSaveData();
                // The name is copied back from the definition, so a name edited on the pages
                // becomes the event's Name. SetEventName seeded it, so an unedited name comes back
                // unchanged.
                _event.Name = (_event.WizardDefinition as DocumentWizardDefinition).EventName.DesignTimeValue;

                return finish;
            }
            else
            {
                // The user is sent back to the page with errors, and returning false refuses to
                // finish.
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
        /// Represents the method that will handle the Wizard Mode Changed Event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An empty EventArgs.</param>
        void DocumentWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // The action-selection items are toggled before the pages are prepared for display, so
            // display setup sees the current mode.
            _documentsCommon.ToggleActionSelectionPageItems();
            _documentsCommon.InitializePagesForDisplay();
        }

        /// <summary>
        /// initializes the wizard
        /// </summary>
        private void InitializeWizard(object parent, int insertIndex, bool AddBase)
        {
            // With a null parent nothing is set up, and _documentsCommon stays null.
            if (parent != null)  // get current event
            {
                // This must run first. It sets _event and the current activity and process that
                // every later step uses.
                GetEventContext(parent);

                if (AddBase)
                {
                    // Insert is used only on a non-empty list. On an empty list the event is
                    // appended and insertIndex is ignored. Example: insertIndex 1 with two events
                    // makes the new event the second one.
                    if (_wizardData.CurrentActivity.Events.Count != 0)
                    {
                        _wizardData.CurrentActivity.Events.Insert(insertIndex, _event);
                    }
                    else
                    {
                        _wizardData.CurrentActivity.Events.Add(_event);
                    }
                }

                // This reads the event's WizardDefinition, which GetEventContext has just set to
                // this wizard's Definition.
                _propertyWizardDefintion = GetPropertyWizardDefintion();

                if (_propertyWizardDefintion == null)
                {
                    // DocumentsCommon and the pages need this definition, so setup stops here
                    // rather than going on without it.
                    throw new Exception("DocumentPropertyWizardDefinition cannot be null");
                }

                // EventName is seeded with the event's current name before any page shows it.
                SetEventName();
                
                _documentsCommon = new DocumentsCommon(_event, _propertyWizardDefintion, this, _wizardData);
                // Page and mode setup runs only when this check returns false.
                if (!MelneLinHelper.CheckSharePointDocumentsDropEvent(_event))
                {
                    _documentsCommon.InitializePages(false);

                    _wizardData.InitializeWizardMode(this, this.Status, WizardDefinition.RunAdvancedMode);
                    // The handler is called directly so that the toggle and the display setup also
                    // run for the starting mode.
                    DocumentWizard_WizardModeChanged(this, new EventArgs());
                    _documentsCommon.InitPagesForDisplay();
                }
            }
        }

        /// <summary>
        /// Sets the event name.
        /// </summary>
        private void SetEventName()
        {
            DocumentWizardDefinition wizardDefn = _event.WizardDefinition as DocumentWizardDefinition;

            // Clearing first means EventName always holds exactly one part, the event's current
            // name.
            wizardDefn.EventName.Parts.Clear();
            wizardDefn.EventName.Parts.Add(new ValueTypePart(_event.Name));
        }

        /// <summary>
        /// Gets the event context.
        /// </summary>
        internal void GetEventContext(object parent)
        {
            // This is a fresh event, replaced below only when the parent is itself a
            // DocumentEvent. Any other parent type leaves the current activity and process unset.
            _event = new DocumentEvent();

            if (parent is Process)
            {
                _wizardData.CurrentProcess = parent as Process;
                // With a process as parent, the hosting activity is resolved through WizardHelper
                // rather than taken from the parent.
                _wizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);
            }
            else if (parent is Activity)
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

            // An existing event's previous definition is replaced by this wizard's definition.
            _event.WizardDefinition = Definition;
            _eventItem = _event.EventItem;
        }

        /// <summary>
        /// Gets the Property Wizard Definition
        /// </summary>
        /// <returns>DocumentPropertyWizardDefinition</returns>
        internal DocumentPropertyWizardDefinition GetPropertyWizardDefintion()
        {
            // The first matching definition wins, and null is returned when none matches.
            foreach (SourceCode.Framework.PropertyWizardDefinition defnToCheck in _event.WizardDefinition.PropertyWizardDefinitions)
            {
                if (defnToCheck is DocumentPropertyWizardDefinition)
                {
                    return defnToCheck as DocumentPropertyWizardDefinition;
                }
            }

            return null;
        }

        #endregion Private Methods

        /// <summary>
        /// The information for the Wizard.
        /// </summary>
        private WizardData _wizardData = new WizardData();
    }
}
