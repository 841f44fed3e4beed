using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.SmartObjects.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Pages;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.Globalization;
using SourceCode.Framework;
namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
#pragma warning disable 1591
    [ConfigurationName("5124C082-EE80-4d6a-8129-420309C9FEE1")]
    [DisplayName(ResourceString, "labelProcessWizardDisplayName", typeof(ListAndLibraryWizard))]
    [Description(ResourceString, "labelProcessWizardDescription", typeof(ListAndLibraryWizard))]
    [ToolboxBitmap(typeof(ListAndLibraryWizard), "Resources.SharePoint_Lists_and_Document_Libraries.ico")]
#pragma warning restore 1591
    public class ListAndLibraryWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        #region Constants and Fields

        /// <summary>
        /// Default name space for the strings resources of this Wizard
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource";
        private ListAndLibraryPropertyWizardDefinition _propertyWizardDefintion;
        private ResManager _resMngr;
        private ListAndLibraryEvent _event;
        private ListAndLibraryEventItem _eventItem;
        private WizardStatus _wizardStatus;
        private WizardData _wizardData = new WizardData();
        private ListsAndLibrariesCommon _listsAndLibrariesCommon;
        #endregion
        #region Public Properties

        /// <summary>
        /// The property wizard definition
        /// </summary>
        public ListAndLibraryPropertyWizardDefinition PropertyWizardDefintion
        {
            get
            {
                return _propertyWizardDefintion;
            }
        }
        /// <summary>
        /// The list and library wizard definition
        /// </summary>
        public ListAndLibraryWizardDefinition WizardDefinition
        {
            get
            {
                return Definition as ListAndLibraryWizardDefinition;
            }
        }

        public ResManager ResMngr
        {
            get
            {
                // The resource manager is created on first use and kept for the life of the
                // wizard.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager(ResourceString);
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Convenient property for CurrentUICulture Info
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        #endregion

        /// <summary>
        /// Initialize the new ListAndLibraryWizard with its default settings
        /// </summary>
        public ListAndLibraryWizard()
            : base()
        {
            // The definition must exist before any Initialize call, since GetEventContext attaches
            // it to the event.
            this.Definition = new ListAndLibraryWizardDefinition();
            WizardModeChanged += new EventHandler(ListAndLibraryWizard_WizardModeChanged);
        }
        /// <summary>
        /// Initializes a Wizard for a NEW execution (insert)
        /// </summary>
        /// <param name="e">WizardInitializeArgs contains data of the destination execution instance (number Of execution and corresponding plugin definition ID)</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            // New insertions add the event to the activity; the re-execution overloads below pass
            // false because the event is already in place.
            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        /// <summary>
        /// Initializes a Wizard for a NEW delayed execution (insert)
        /// </summary>
        /// <param name="e">WizardInitializeArgs contains data of the destination execution instance (number Of execution and corresponding plugin definition ID)</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        /// <summary>
        /// Initializes a Wizard for a RE-execution (edit)
        /// </summary>
        /// <param name="e">WizardInitializeArgs contains data of the destination execution instance (number Of execution and corresponding plugin definition ID)</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e.Parent, e.InsertIndex, false);
        }

        /// <summary>
        /// Initializes a Wizard for a RE-execution (edit) delayed execution
        /// </summary>
        /// <param name="e">WizardInitializeArgs contains data of the destination execution instance (number of execution and corresponding plugin definition ID)</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e.Parent, e.InsertIndex, false);
        }


        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // Every page change goes through the page helper first, so it can send the wizard to a
            // different page than the one asked for, depending on the direction.
            return base.OnNavigateToPage(_listsAndLibrariesCommon.NavPages(destinationPage, direction), direction);
        }
        /// <summary>
        /// Determine whether the wizard is for an activity or for a process event.
        /// </summary>
        /// <param name="parent">Activity or Pocess</param>
        /// <returns>true if valid parent (activity or process), else false</returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only an activity or a process can hold this event, so any other parent type turns
            // the wizard away.
            if (parent is Activity || parent is SourceCode.Workflow.Authoring.Process)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add Event or Update Event according to Execution mode
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool baseRes = base.OnFinish(host);

            // The event takes its name from the definition only when no page reports an error;
            // otherwise the wizard moves to the first error page and Finish fails, even if the
            // base Finish succeeded.
            WizardPage errpage = WizardHelper.GetErrorPage(Host, Pages);
            if (errpage == null)
            {
                // The name typed on the pages is copied back to the event here, the reverse of
                // what SetEventName does when the wizard opens.
                _event.Name = (_event.WizardDefinition as SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryWizardDefinition).EventName.DesignTimeValue;
            }
            else
            {
                OnNavigateToPage(errpage, Direction.Forward);
                return false;
            }
            return baseRes;
        }
        #region Event handling
        private void ListAndLibraryWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // This dereferences the page helper, so a mode change raised before InitializeWizard
            // has built it, or after a null parent skipped it, would throw.
            _listsAndLibrariesCommon.InitializePagesForDisplay();
        }
        /// <summary>
        /// Initializes and configures the wizard.
        /// </summary>
        /// <param name="parent">The object containing the event.</param>
        /// <param name="insertIndex">The index of the event we are configuring.</param>
        /// <param name="AddBase">Whether the new event is added to the activity.</param>
        private void InitializeWizard(object parent, int insertIndex, bool AddBase)
        {
            // We neeed a valid parent.
            if (parent != null)
            {
                //Build the Wizard context information from our parent
                GetEventContext(parent);

                //Insert/Add the new event before executing wizard pages
                if (AddBase)
                {
                    // When the activity already has events, the new event is inserted at the
                    // requested position; when the list is empty it is appended, so an insert
                    // index into an empty list is never used.
                    if (_wizardData.CurrentActivity.Events.Count != 0)
                    {
                        _wizardData.CurrentActivity.Events.Insert(insertIndex, _event);
                    }
                    else
                    {
                        _wizardData.CurrentActivity.Events.Add(_event);
                    }
                }

                _propertyWizardDefintion = GetPropertyWizardDefintion();
                // An event whose definition holds no list-and-library property wizard definition
                // cannot be configured, so this stops initialization before any pages are built.
                if (_propertyWizardDefintion == null)
                {
                    throw new Exception("ListAndLibraryPropertyWizardDefinition cannot be null");
                }

                SetEventName();

                // The page helper is built only after the event, the property wizard definition
                // and the event name are in place, since it is handed the event and that
                // definition.
                _listsAndLibrariesCommon = new ListsAndLibrariesCommon(_event, _propertyWizardDefintion, this, _wizardData);
                _listsAndLibrariesCommon.InitializePages(false);

                _wizardData.InitializeWizardMode(this, Status, false);

                // Runs the mode-changed handler once by hand, because the mode was just set in the
                // line above and the page helper must see it before the pages are prepared for
                // display.
                ListAndLibraryWizard_WizardModeChanged(this, new EventArgs());

                _listsAndLibrariesCommon.InitPagesForDisplay();
            }
        }
        private void SetEventName()
        {
            ListAndLibraryWizardDefinition definition = _event.WizardDefinition as ListAndLibraryWizardDefinition;
            //ensure that the collection is clear
            definition.EventName.Parts.Clear();
            // The event name becomes a single fixed-value part built from the event's current
            // name, so reopening the wizard never piles up parts from earlier runs.
            definition.EventName.Parts.Add(new ValueTypePart(_event.Name));
        }
        internal void GetEventContext(object parent)
        {
            // Initialize all our member variables
            _event = new ListAndLibraryEvent();
            if (parent is Process)
            {
                _wizardData.CurrentProcess = parent as Process;
                // An event attached to a process is placed on the activity that the helper returns
                // for that process.
                _wizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);
            }
            else if (parent is Activity)
            {
                _wizardData.CurrentActivity = parent as Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            else if (parent is ListAndLibraryEvent)
            {
                // When an existing event is passed, the wizard edits that instance in place
                // instead of the new one created above, and takes its activity and process from
                // it.
                _event = parent as ListAndLibraryEvent;
                _wizardData.CurrentActivity = _event.Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            // The wizard definition is always attached to the event, for new and existing events
            // alike, so later reads of the event's definition see this wizard's settings.
            _event.WizardDefinition = Definition;
            _eventItem = _event.EventItem;
        }

        internal ListAndLibraryPropertyWizardDefinition GetPropertyWizardDefintion()
        {
            // The first matching definition wins; any later ones of the same type are ignored, and
            // null is returned when none matches.
            foreach (PropertyWizardDefinition pwd in this._event.WizardDefinition.PropertyWizardDefinitions)
            {
                if (pwd is ListAndLibraryPropertyWizardDefinition)
                    return pwd as ListAndLibraryPropertyWizardDefinition;
            }
            return null;
        }
        #endregion
    }
}
