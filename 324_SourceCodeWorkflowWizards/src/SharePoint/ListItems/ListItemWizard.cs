/*
 * Drives a workflow-designer wizard that creates or edits a list-item event on a workflow
 * activity. Each of the four Initialize overrides calls its base method and then InitializeWizard,
 * which passes true only for new executions so that a fresh event is placed into the activity's
 * Events collection. InitializeWizard works out the process, activity and event from the parent,
 * finds the property wizard definition, seeds the event name and builds the ListItemsCommon
 * helper. Page navigation and mode changes are delegated to that helper, so it must exist before
 * either happens. OnFinish saves the event only when no page reports an error.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    [ConfigurationName("5ADF3665-86F4-4eda-B0FB-BC45390ECC0F")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource", "ListItemsDisplayName", typeof(ListItemWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource", "ListItemsDescription", typeof(ListItemWizard))]
    [System.Drawing.ToolboxBitmap(typeof(ListItemWizard), "Resources.SPLists.ico")]
    public class ListItemWizard : Wizard
    {
        /// <summary>
        /// Resource base name that ResManager loads strings from; it matches the base name in the
        /// class attributes.
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource";

        private ListItemPropertyWizardDefinition _propertyWizardDefintion;
        public ListItemPropertyWizardDefinition PropertyWizardDefintion
        {
            get { return _propertyWizardDefintion; }
        }

        public ListItemWizardDefinition WizardDefinition
        {
            get { return Definition as ListItemWizardDefinition; }
        }

        /// <summary>
        /// Holds the current process and activity, is shared with ListItemsCommon, and is disposed
        /// with the wizard.
        /// </summary>
        private WizardData _wizardData = new WizardData();
        private ResManager _resMngr;
        public ResManager ResMngr
        {
            get
            {
                // Created on first access; Dispose sets the field to null, so any later access
                // builds a new manager.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager(ResourceString);
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public ListItemWizard()
        {
            // Set here so that GetEventContext can attach this definition to the event it
            // resolves.
            Definition = new ListItemWizardDefinition();

            WizardModeChanged += new EventHandler(ListItemWizard_WizardModeChanged);
        }

        private ListItemEvent _event;
        private ListItemEventItem _eventItem;
        private WizardStatus _wizardStatus;
        private ListItemsCommon _listItemsCommon;

        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            // New executions pass true, so the resolved event is added to the activity.
            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e.Parent, e.InsertIndex, true);
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            // Re-execution passes false, so nothing is inserted into the activity's Events
            // collection.
            InitializeWizard(e.Parent, e.InsertIndex, false);
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e.Parent, e.InsertIndex, false);
        }

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // ListItemsCommon may replace the requested page before the base navigation runs.
            return base.OnNavigateToPage(_listItemsCommon.NavPages(destinationPage, direction), direction);
        }

        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only activities and processes can be configured, although GetEventContext also
            // accepts an existing ListItemEvent as parent.
            return (parent is Activity || parent is Process);
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            // The base finish runs first, but its result is returned only when no page holds an
            // error.
            bool returnBool = base.OnFinish(host);
            WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);

            if (errorPage == null)
            {
                // Only Create mode stores the event; the false flag is passed through to StoreItem
                // unchanged.
                if (WizardMode.Equals(WizardModes.Create))
                {
                    ListItemsCommon.StoreItem(_event, false);
                }
                // Save data is built in every mode once validation has passed.
                _event.EventItem.CreateSaveData();

                // Copies the design-time name back onto the event, so a name edited on the pages
                // replaces the name that SetEventName seeded.
                _event.Name = ((ListItemWizardDefinition)_event.WizardDefinition).EventName.DesignTimeValue;
                
                return returnBool;
            }
            // Returns to the page with the error and reports failure, so the wizard does not
            // finish.
            OnNavigateToPage(errorPage, Direction.Back);
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_wizardData != null)
                {
                    _wizardData.Dispose();
                }
                if (_listItemsCommon != null)
                {
                    _listItemsCommon.Dispose();
                }
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            _resMngr = null;
            base.Dispose(disposing);
        }

        void ListItemWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // Action-selection items are toggled before the pages are initialized for display.
            _listItemsCommon.ToggleActionSelectionPageItems();
            _listItemsCommon.InitializePagesForDisplay();
        }

        private void InitializeWizard(object parent, int insertIndex, bool AddBase)
        {
            if (parent != null)
            {
                GetEventContext(parent);

                if (AddBase)
                {
                    // Insert is used only when events already exist. For example, with two events
                    // and insertIndex 1, the new event goes between them; an empty collection uses
                    // Add.
                    if (_wizardData.CurrentActivity.Events.Count != 0)
                    {
                        _wizardData.CurrentActivity.Events.Insert(insertIndex, _event);
                    }
                    else
                    {
                        _wizardData.CurrentActivity.Events.Add(_event);
                    }
                }

                // Must follow GetEventContext, because the lookup reads _event.WizardDefinition.
                _propertyWizardDefintion = GetPropertyWizardDefintion();

                if (_propertyWizardDefintion == null)
                {
                    throw new Exception("ListItemPropertyWizardDefinition cannot be null");
                }
                
                // Replaces every part of EventName with a single value part that holds the event's
                // current name.
                SetEventName();

                _listItemsCommon = new ListItemsCommon(_event, _propertyWizardDefintion, this, _wizardData);

                // When this check returns true, page initialization and wizard-mode setup are
                // skipped entirely.
                if (!MelneLinHelper.CheckSharePointListItemsDropEvent(_event))
                {
                    // Normal initialize
                    _listItemsCommon.InitializePages(false);
                    
                    // The mode is set first, and then the mode-change handler is called directly
                    // so that the pages reflect that initial mode.
                    _wizardData.InitializeWizardMode(this, Status, WizardDefinition.RunAdvancedMode);
                    ListItemWizard_WizardModeChanged(this, new EventArgs());

                    _listItemsCommon.InitPagesForDisplay();
                }
            }
        }

        void SetEventName()
        {
            ListItemWizardDefinition listDef = _event.WizardDefinition as ListItemWizardDefinition;
            listDef.EventName.Parts.Clear();
            listDef.EventName.Parts.Add(new ValueTypePart(_event.Name));
        }

        internal void GetEventContext(object parent)
        {
            // A new event is created on every call and is replaced only when the parent is already
            // a ListItemEvent.
            _event = new ListItemEvent();
            if (parent is Process)
            {
                _wizardData.CurrentProcess = parent as Process;
                // For a process parent, the activity comes from WizardHelper rather than from the
                // parent itself.
                _wizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);
            }
            else if (parent is Activity)
            {
                _wizardData.CurrentActivity = parent as Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }
            else if (parent is ListItemEvent)
            {
                _event = parent as ListItemEvent;
                _wizardData.CurrentActivity = _event.Activity;
                _wizardData.CurrentProcess = _wizardData.CurrentActivity.Process;
            }

            // Also applies to an existing event, whose definition is overwritten with this
            // wizard's Definition.
            _event.WizardDefinition = Definition;
            _eventItem = _event.EventItem;
        }

        internal ListItemPropertyWizardDefinition GetPropertyWizardDefintion()
        {
            // Returns the first matching definition, or null if there is none, which
            // InitializeWizard treats as an error.
            foreach (PropertyWizardDefinition previewPd in _event.WizardDefinition.PropertyWizardDefinitions)
            {
                if (previewPd is ListItemPropertyWizardDefinition)
                {
                    return previewPd as ListItemPropertyWizardDefinition;
                }
            }
            return null;
        }
    }
}
