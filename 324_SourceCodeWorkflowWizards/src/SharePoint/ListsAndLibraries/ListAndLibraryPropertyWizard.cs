/*
 * Property wizard for a list-and-library event. Initialize finds the event being edited, or
 * creates a new one for an activity, then builds a ListsAndLibrariesCommon helper from the event,
 * the definition, this wizard and the shared WizardData, and lets that helper create and arrange
 * the pages. Every navigation and every mode change asks the helper to recompute which pages are
 * shown, and on navigation the helper may substitute the destination page. On finish, a page
 * reported as an error sends the user back to it; otherwise the event name from the definition is
 * copied onto the event. Initialize must run before navigation, finishing or a mode change,
 * because these use the helper and event it sets up.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Design.SharePoint.Lists;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    [ConfigurationName("42997F71-ED50-4fb2-9167-5D47D2DF19BE")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Common.Resources.Resources", "SearchPropertyWizardDisplayName", typeof(ListAndLibraryPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Common.Resources.Resources", "SearchPropertyWizardDescription", typeof(ListAndLibraryPropertyWizard))]
    public class ListAndLibraryPropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
    {
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr = null;
        /// <summary>
        /// Created with the wizard, handed to the helper and disposed with the wizard.
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.WizardData _wizardData = new WizardData();
        private ListAndLibraryWizard _listAndLibraryWizard;
        private ListAndLibraryEvent _event;
        private ListAndLibraryEventItem _eventItem;
        private WizardStatus _wizardStatus;
        private ListsAndLibrariesCommon _listsAndLibrariesCommon;

        public ListAndLibraryPropertyWizard()
        {
            base.Definition = new ListAndLibraryPropertyWizardDefinition();
            // Registered before Initialize; a mode change before Initialize would reach a null
            // helper.
            this.WizardModeChanged += new EventHandler(ListAndLibraryPropertyWizard_WizardModeChanged);
        }

        public ListAndLibraryPropertyWizardDefinition PropertyWizardDefintion
        {
            get
            {
                return base.Definition as ListAndLibraryPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Valid only after GetEventContext has set _event; null when the event's definition is of
        /// another type.
        /// </summary>
        public ListAndLibraryWizardDefinition WizardDefinition
        {
            get
            {
                return _event.WizardDefinition as ListAndLibraryWizardDefinition;
            }
        }

        /// <summary>
        /// Gets the current ResManager instance
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Gets the current culture info from the resourcemanager
        /// </summary>
        public System.Globalization.CultureInfo CI { get { return System.Globalization.CultureInfo.CurrentUICulture; } }

        /// <summary>
        /// Initializes PropertyWizard
        /// </summary>
        /// <param name="e"></param>
        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // The event context must be set before the helper is built, because the helper
            // receives _event. InitializePages(true) then runs before InitPagesForDisplay.
            _listAndLibraryWizard = base.Wizard as ListAndLibraryWizard;
            this.GetEventContext(e.Parent);
            _listsAndLibrariesCommon = new ListsAndLibrariesCommon(_event, this.PropertyWizardDefintion, this, this._wizardData);
            _listsAndLibrariesCommon.InitializePages(true);
            _listsAndLibrariesCommon.InitPagesForDisplay();
        }

        /// <summary>
        /// Executes PropeertyWizard
        /// </summary>
        /// <param name="host"></param>
        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
        }

        /// <summary>
        /// Overrided from PropertyWizard
        /// </summary>
        /// <param name="destinationPage"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // Visible pages are recomputed first, then the helper may return a different page than
            // the one requested.
            _listsAndLibrariesCommon.InitializePagesForDisplay();
            destinationPage = this._listsAndLibrariesCommon.NavPages(destinationPage, direction);
            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// Click event handler for finish button
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            // Get errorpage if any
            bool retValue = base.OnFinish(host);
            // Checked after the base finish; returning false keeps the wizard open on the error
            // page.
            WizardPage page = WizardHelper.GetErrorPage(this.Host, this.Pages);
            // If errorpage is found, go to error otherwise close
            if (page != null)
            {
                this.OnNavigateToPage(page, Direction.Back);
                return false;
            }
            else
            {
                // Save the event name to the event to display in designer
                _event.Name = WizardDefinition.EventName.DesignTimeValue;
                // Returns the base result, so the base finish can still refuse completion.
                return retValue;
            }

        }

        /// <summary>
        /// Get current event context
        /// </summary>
        /// <param name="parent"></param>
        internal void GetEventContext(object parent)
        {
            // Example: an Activity parent gives a new empty event and takes activity and process
            // from the parent. An event parent is reused and supplies its own activity. Any other
            // parent leaves a new event and does not touch the WizardData activity.
            _event = new ListAndLibraryEvent();
            if (parent is Authoring.Activity)
            {
                _wizardData.CurrentActivity = parent as Authoring.Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            else if (parent is ListAndLibraryEvent)
            {
                _event = parent as ListAndLibraryEvent;
                _wizardData.CurrentActivity = _event.Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            _eventItem = _event.EventItem;
        }

        /// <summary>
        /// Overrided from PropertyWizard disposing all controls that have been created used by this page.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the shared data, the helper and the resource manager only on explicit
            // disposal.
            if (disposing)
            {
                if (this._wizardData != null)
                {
                    this._wizardData.Dispose();
                }
                if (this._listsAndLibrariesCommon != null)
                {
                    this._listsAndLibrariesCommon.Dispose();
                }
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            this._resMngr = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Eventhandler for "wizardmode" propertywizard 
        /// The initialpages must be reinintialized everytime when the wizard changes from design to runtime or vice versa, 
        /// for this reason the eventhandler is implemented
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListAndLibraryPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // Throws if Initialize has not yet created the helper.
            _listsAndLibrariesCommon.InitializePagesForDisplay();
        }

    }
}
