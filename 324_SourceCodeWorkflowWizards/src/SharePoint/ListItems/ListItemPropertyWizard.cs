/*
 * Configures a list item event through a property wizard whose pages are set up and navigated by a
 * shared ListItemsCommon helper. The constructor installs the definition and subscribes to wizard
 * mode changes. Initialize then resolves the event and its activity from the parent and builds the
 * helper, which must exist before any mode change is handled. On finish, a page that reports an
 * error cancels completion. Otherwise new events are stored, save data is created and the event
 * takes its name from the definition.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
	/// <summary>
	/// This wizard is used for configuring an event.
	/// </summary>
	[global::SourceCode.Configuration.ConfigurationName("C552E22E-DD5D-4bb0-97EF-EA5FA4F3EAE7"), DisplayName("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource", "ListItemsDisplayName", typeof(ListItemPropertyWizard)), Description("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource", "ListItemsDescription", typeof(ListItemPropertyWizard))]
    public class ListItemPropertyWizard : PropertyWizard
    {
        /// <summary>
        /// Resource Manager for this plugin.
        /// </summary>
        private ResManager _resMngr;
        /// <summary>
        /// Set from Wizard in Initialize; the cast yields null when the host wizard is of another
        /// type.
        /// </summary>
        private ListItemWizard _listItemWizard;
        /// <summary>
        /// Either a newly created event or the ListItemEvent passed as the parent; see
        /// GetEventContext.
        /// </summary>
        private ListItemEvent _event;
        private ListItemEventItem _eventItem;
        private WizardStatus _wizardStatus = null;
        private ListItemsCommon _listItemsCommon;
        
        #region Public Properties
        /// <summary>
        /// Null when Definition is not a ListItemPropertyWizardDefinition.
        /// </summary>
        public ListItemPropertyWizardDefinition PropertyWizardDefintion { get { return Definition as ListItemPropertyWizardDefinition; } }
        /// <summary>
        /// Reads through _event, so it is only usable after GetEventContext has run in Initialize.
        /// </summary>
        public ListItemWizardDefinition WizardDefinition { get { return _event.WizardDefinition as ListItemWizardDefinition; } }

        /// <summary>
        /// The plugin's resource manager
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // Created lazily; Dispose sets the field back to null, so a later access builds a
                // new manager.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }

                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }
        #endregion
        /// <summary>
        /// Shared with ListItemsCommon and filled by GetEventContext with the current activity and
        /// its process.
        /// </summary>
        private WizardData _wizardData = new WizardData();

        public ListItemPropertyWizard()
		{
			Definition = new ListItemPropertyWizardDefinition();
			// The handler calls into _listItemsCommon, which exists only after Initialize, so mode
			// changes are expected only once Initialize has run.
			this.WizardModeChanged += ListItemPropertyWizard_WizardModeChanged;
        }

        public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);
			_listItemWizard = this.Wizard as ListItemWizard;
		    // Must come before the helper is built, because it sets _event and _wizardData, which
		    // the helper receives.
		    GetEventContext(e.Parent);
			_listItemsCommon = new ListItemsCommon(_event, PropertyWizardDefintion, this, _wizardData);
            // Page setup runs in this order: initialize the pages, then prepare them for display
            // twice through the two display methods.
            _listItemsCommon.InitializePages(true);
			_listItemsCommon.InitializePagesForDisplay();
			_listItemsCommon.InitPagesForDisplay();		
		}

		public override void Execute(IWizardHostService host)
		{
			base.Execute(host);
		}
		
		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // The helper may substitute another destination page, and the base navigates to the
            // page it returns.
            return base.OnNavigateToPage(_listItemsCommon.NavPages(destinationPage, direction), direction);
        }

		protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
		{
			// The base finish always runs, but its result is returned only when no page reports an
			// error.
			bool retValue = base.OnFinish(host);
			WizardPage errorPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
			if (errorPage == null)
			{
				if (WizardMode == WizardModes.New)
				{
					// Only events in New mode are stored here; the flag passed is false.
					ListItemsCommon.StoreItem(_event, false);
				}
				this._event.EventItem.CreateSaveData();
				// The event name is copied from the design-time value of the definition's
				// EventName field.
				_event.Name = WizardDefinition.EventName.DesignTimeValue;
				return retValue;
			}
			else
			{
				// Shows the failing page and returns false, so the wizard stays open.
				OnNavigateToPage(errorPage, Direction.Forward);
				return false;
			}
		}
        /// <summary>
        /// Cleans up resources
        /// </summary>
        /// <param name="disposing"></param>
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
                if(_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            _resMngr = null;
            base.Dispose(disposing);
        }

        #region Methods
        void ListItemPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            //Toggle the events to Generic instead of specific ListItem Event Actions
            _listItemsCommon.ToggleActionSelectionPageItems();
			_listItemsCommon.InitializePagesForDisplay();
		}
		internal void GetEventContext(object parent)
		{
			_event = new ListItemEvent();
            // With an Activity parent, the new empty event is kept and the context comes from the
            // activity. With a ListItemEvent parent, that event replaces it. Any other parent
            // leaves the wizard data untouched.
            if (parent is Activity)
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
			// Cached only here; a later change of _event does not update it.
			_eventItem = this._event.EventItem;
		}
        #endregion Methods
	}
}
