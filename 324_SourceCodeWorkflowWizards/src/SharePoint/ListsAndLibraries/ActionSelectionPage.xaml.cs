/*
 * Presents a wizard page where the user names a list-and-library event and picks one of three
 * actions (create, update or delete), then writes that choice back into the wizard definition and
 * the event item. Setting the plugin context builds the page: it loads resources, rebuilds the
 * three action items, restores the stored action and places the event-name box in the grid. The
 * chosen action is kept in two places, as an ActionTypes value on the shared wizard definition and
 * as a single value part on the event item's SelectedAction field. OnActivate snapshots the
 * selected item so that OnValidate and OnDeactivate can detect a changed action and reset
 * design-time fields. Changing the selection while this page is current clears event and page data
 * and asks the shared ListsAndLibrariesCommon helper to rebuild the page set, so that property
 * must be assigned before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework.PropertyGrid;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.ActivityDesigners;
using SourceCode.Framework.Serialization;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Wizards.SharePoint.Common.Exceptions;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework.Modes;
using SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources;
using SourceCode.Workflow.Wizards.SharePoint.Common.Helpers;


namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    /// <summary>
    /// Interaction logic for ActionSelectionPage.xaml
    /// </summary>
    public partial class ActionSelectionPage : WizardPage
    {
        /// <summary>
        /// Cached wizard; the PropertyWizard getter overwrites it with the host Wizard whenever one
        /// exists.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.PropertyWizard _propertyWizard = null;
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr = null;

        private SourceCode.Workflow.Wizards.SharePoint.Common.WizardData _wizardData;
        private K2TextBox _k2TxtEventName = new K2TextBox();
        private K2ActionSelector _actionSelector = new K2ActionSelector();
        private K2ActionItem _createAction = new K2ActionItem();
        private K2ActionItem _updateAction = new K2ActionItem();
        private K2ActionItem _deleteAction = new K2ActionItem();
        /// <summary>
        /// Item that was selected when the page was last activated; while it is null, the
        /// action-change checks in OnValidate and OnDeactivate are skipped.
        /// </summary>
        private K2ActionItem _actionState = null;
        private ListsAndLibrariesCommon _listsAndLibrariesCommon;
        /// <summary>
        /// Definition shared with the other pages; it receives the selected action, the event name
        /// and the reset design-time fields.
        /// </summary>
        private ListAndLibraryWizardDefinition _listAndLibraryWizardDefintion = null;

        public ActionSelectionPage(SourceCode.Framework.PersistableContainerObject obj, SourceCode.Workflow.Wizards.SharePoint.Common.WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // Cast with as, so it is null when the event's definition is of another type, and
            // later writes through it would throw.
            _listAndLibraryWizardDefintion = Event.WizardDefinition as ListAndLibraryWizardDefinition;
            this._wizardData = wizardData;
            this.PageHelpIndex = "14002";

            // ToggleActionSelectorItems later replaces these three items with new instances that
            // are wired with their own handlers.
            _createAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(createAction_DoubleClick);
            _updateAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(updateAction_DoubleClick);
            _deleteAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(deleteAction_DoubleClick);
            _actionSelector.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(_actionSelector_SelectedItemChanged);
            // Loaded only sets focus and tab order; content is built in OnSetPluginContext.
            Loaded += new RoutedEventHandler(ListAndLibraryActionPage_Loaded);
        }
        public SourceCode.Workflow.WizardFramework.PropertyWizard PropertyWizard
        {
            get
            {
                // Throws only when nothing is cached and there is no Wizard. When a Wizard exists
                // it is re-cast on every read, so a value given to the setter is replaced, and the
                // result is null if the Wizard is not a PropertyWizard.
                if (_propertyWizard == null && Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }
                if (Wizard != null)
                {
                    this._propertyWizard = this.Wizard as PropertyWizard;
                }
                return _propertyWizard;
            }
            set { this._propertyWizard = value; }
        }
        public ListAndLibraryEvent Event
        {
            get { return this.DataObject as ListAndLibraryEvent; }
        }
        public ListAndLibraryEventItem EventItem
        {
            // Throws NullReferenceException when DataObject is not a ListAndLibraryEvent.
            get { return (this.DataObject as ListAndLibraryEvent).EventItem; }
        }
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created lazily on first use and disposed together with the page.
                if (_resMngr == null)
                {
                    _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
                }
                return _resMngr;
            }
        }
        /// <summary>
        /// Read from the current thread on each access and never cached.
        /// </summary>
        public System.Globalization.CultureInfo CI { get { return System.Globalization.CultureInfo.CurrentUICulture; } }
        public WizardData WizardData
        {
            get { return this._wizardData; }
            set { this._wizardData = value; }
        }

        public ListsAndLibrariesCommon ListsAndLibrariesCommon
        {
            get { return _listsAndLibrariesCommon; }
            set { _listsAndLibrariesCommon = value; }
        }

        /// <summary>
        /// On Set Plugin Context, initialize the page with CALRELIO pluginContext
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Can run more than once, because InitializePageContent removes its controls before
            // adding them again.
            this.InitializePageContent();
        }

        /// <summary>
        /// On Activate, set action state
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Snapshot that later calls compare against to see whether the user switched actions.
            this._actionState = _actionSelector.SelectedItem as K2ActionItem;
            return true;
        }

        /// <summary>
        /// On Deactivate, store the selected action and the event name
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // Stores the action first, so the definition holds the current choice before the
            // change check below.
            this.StoreSelectedAction();
            // The event name is copied to the definition on every deactivate, even when validation
            // failed.
            _listAndLibraryWizardDefintion.EventName = _k2TxtEventName.K2Field;
            // Example: the page was activated with Update and the user leaves with Delete
            // selected. Site URL, list name and content type are then replaced with empty fields,
            // which drops the values chosen for the previous action.
            if (_actionState != null && !_actionState.Equals(_actionSelector.SelectedItem as K2ActionItem))
            {
                _listAndLibraryWizardDefintion.DesignTimeSiteURL = new K2Field();
                _listAndLibraryWizardDefintion.DesignTimeListName = new K2Field();
                _listAndLibraryWizardDefintion.DesignTimeContentType = new K2Field();
            }
            return true;
        }

        /// <summary>
        /// Validates the stored data on navigation of the page
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            bool retValue = true;
            string errorMessage = string.Empty;
            //Validate Event Name
            if (!StandardValidation.IsValidK2ObjectName(this.Event, _k2TxtEventName.DesignTimeValue, out errorMessage))
            {
                this.ShowK2Error(this._k2TxtEventName, errorMessage);
                retValue = false;
            }
            else
            {
                this.HideK2Error(this._k2TxtEventName);
            }

            // Only when the name is valid, this page is still current and the action differs from
            // the snapshot is the site URL cleared. List name and content type are reset later, in
            // OnDeactivate.
            if(retValue)
                if (this.PropertyWizard.CurrentPage.Equals(this))
                    if (this._actionState != null)
                        if (!this._actionState.Equals(this._actionSelector.SelectedItem as K2ActionItem))
                        {
                            _listAndLibraryWizardDefintion.DesignTimeSiteURL = new K2Field(); ;
                        }

            return retValue;
        }


        /// <summary>
        /// On disposing all controls used by this page will be disposed
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached before the controls are disposed. A new delegate over the same
            // method and target compares equal, so -= removes the one added earlier.
            if (disposing)
            {
                if (this._createAction!=null)
                {
                    this._createAction.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.createAction_DoubleClick);
                }
                if (this._updateAction != null)
                {
                    this._updateAction.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.updateAction_DoubleClick);
                }
                if (this._deleteAction != null)
                {
                    this._deleteAction.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.deleteAction_DoubleClick);
                }
                if (this._actionSelector != null)
                {
                    this._actionSelector.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(_actionSelector_SelectedItemChanged);
                }
                this.Loaded -= new RoutedEventHandler(ListAndLibraryActionPage_Loaded);

                if (this._actionSelector != null)
                {
                    this._actionSelector.Dispose();
                    this._actionSelector = null;
                }
                if (this._createAction != null)
                {
                    this._createAction.Dispose();
                    this._createAction = null;
                }
                if (this._deleteAction != null)
                {
                    this._deleteAction.Dispose();
                    this._deleteAction = null;
                }
                if (this._k2TxtEventName != null)
                {
                    this._k2TxtEventName.Dispose();
                    this._k2TxtEventName = null;
                }
                if (this._updateAction != null)
                {
                    this._updateAction.Dispose();
                    this._updateAction = null;
                }
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false, so any later ResMngr access creates a new
            // manager.
            this._resMngr = null;
            
            base.Dispose(disposing);
        }


        #region Event Handlers
        /// <summary>
        /// Event handler for create action double click event
        /// </summary>
        private void createAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Stores the choice before advancing, so the next page sees the action that was
            // double-clicked.
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for update action double click event
        /// </summary>
        private void updateAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same store-then-advance pattern as the create item.
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for update document action double click event
        /// </summary>
        private void updateDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same store-then-advance pattern as the handlers above.
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for update PF action double click event
        /// </summary>
        private void updatePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for copy action double click event
        /// </summary>
        private void copyAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for copy document action double click event
        /// </summary>
        private void copyDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for copy PF action double click event
        /// </summary>
        private void copyPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for load action double click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for delete action double click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same store-then-advance pattern for the delete item.
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for delete action double click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for delete action double click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deletePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            this.Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Event handler for actionSelector selectedItemChangedevent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection changes that happen while another page is current are ignored, so event
            // data is left untouched.
            if (this.PropertyWizard.CurrentPage.Equals(this))
            {
                /*Update data properties*/
                this.EventItem.ResetDataProps();
                // Order matters: event data and page data are cleared before the new action is
                // stored, and the page set is rebuilt only after that, using the new action.
                ListsAndLibrariesCommon.ClearWizardPageData();
                this.StoreSelectedAction();
                _listsAndLibrariesCommon.InitializePagesForDisplay();
                _listsAndLibrariesCommon.InitPagesForDisplay();
            }
        }

        /// <summary>
        /// Event handler for loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListAndLibraryActionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts focus on the name box and orders tabbing from the name to the action selector.
            _k2TxtEventName.Focus();
            _k2TxtEventName.TabIndex = 0;
            _actionSelector.TabIndex = 1;
        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Initialize content on page
        /// </summary>
        private void InitializePageContent()
        {
            // Resources load before the action items are built, because the item texts come from
            // resource strings.
            this.InitializeResources();
            this.InitActionSelector();
            // Remove-then-add keeps exactly one name box in the grid when this runs again.
            if(this.grdMain.Children.Contains(_k2TxtEventName))
                this.grdMain.Children.Remove(_k2TxtEventName);
            Grid.SetColumn(_k2TxtEventName, 1);
            this.grdMain.Children.Add(_k2TxtEventName);

            //Initialize event name
            this._k2TxtEventName.K2Field = Shared.GetNewK2Field(this.Event.Name);
            this._k2TxtEventName.IsRequired = true;
            // Restricts the name field to value-type parts.
            this._k2TxtEventName.FieldPartFilter = FieldFilters.ValueTypeParts;
            this._k2TxtEventName.OverrideInfoMessage = true;
            this._k2TxtEventName.InfoMessage = Wizards.Resources.k2textbox_TypeText;
        }

        /// <summary>
        /// Initialize page resources
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Initialize action selector
        /// </summary>
        private void InitActionSelector()
        {
            // Items are rebuilt before the selector is re-added to the grid in row 2, spanning
            // four columns.
            this.ToggleActionSelectorItems();
            if (this.grdMain.Children.Contains(_actionSelector))
                this.grdMain.Children.Remove(_actionSelector);
            Grid.SetColumnSpan(_actionSelector, 4);
            Grid.SetRow(this._actionSelector, 2);
            this.grdMain.Children.Add(_actionSelector);
        }

        /// <summary>
        /// Sets the selected action based on what has been stored in the K2field. If no action has been stored create action is selected
        /// </summary>
        private void SetSelectedAction()
        {
            // A stored action exists only when the event item already holds a part. The switch
            // reads the definition's SelectedAction, not the part text. Example: with a part
            // present and the definition set to Update, the update item is selected. A value
            // outside the three cases selects nothing.
            if (this.EventItem.SelectedAction.Parts.Count > 0)
            {
                switch ( _listAndLibraryWizardDefintion.SelectedAction)
                {
                    case ActionTypes.Create:
                        this._createAction.IsSelected = true;
                        _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Create;
                        break;
                    case ActionTypes.Update:
                        this._updateAction.IsSelected = true;
                        _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Update;
                        break;
                    case ActionTypes.Delete:
                        this._deleteAction.IsSelected = true;
                        _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Delete;
                        break;
                }
            }
            else
            {
                //default selected item
                this._createAction.IsSelected = true;
            }
        }
        

        /// <summary>
        /// Stores the selected action in a K2Field
        /// </summary>
        private void StoreSelectedAction()
        {
            // Does nothing when no item is selected.
            K2ActionItem k2ActionItem = this._actionSelector.SelectedItem as K2ActionItem;

            if (k2ActionItem!=null)
            {
                // Maps the item to an action by comparing its text with the same resource strings
                // ToggleActionSelectorItems used. When no text matches, the definition keeps its
                // previous action, and that previous value is still written to the part below.
                if (k2ActionItem.Text.Equals(Resource.actionCreate))
                {
                    _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Create;
                }
                else if (k2ActionItem.Text.Equals(Resource.actionUpdate))
                {
                    _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Update;
                }
                else if (k2ActionItem.Text.Equals(Resource.actionDelete))
                {
                    _listAndLibraryWizardDefintion.SelectedAction = ActionTypes.Delete;
                }
                // Clearing first leaves exactly one part, which SetSelectedAction later checks
                // through Parts.Count.
                this.EventItem.SelectedAction.Parts.Clear();
                this.EventItem.SelectedAction.Parts.Add(new ValueTypePart(_listAndLibraryWizardDefintion.SelectedAction.ToString()));
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Empties the selector and creates three new items on every call, wiring a double-click
        /// handler to each new instance and setting its text from resources.
        /// </summary>
        public void ToggleActionSelectorItems()
        {
            _actionSelector.Items.Clear();

            _createAction = new K2ActionItem();
            _createAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(createAction_DoubleClick);
            _createAction.Text = Resource.actionCreate;
            _actionSelector.Items.Add(_createAction);
            
            _updateAction = new K2ActionItem();
            _updateAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(updateAction_DoubleClick);
            _updateAction.Text = Resource.actionUpdate;
            _actionSelector.Items.Add(_updateAction);

            _deleteAction = new K2ActionItem();
            _deleteAction.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(deleteAction_DoubleClick);
            _deleteAction.Text = Resource.actionDelete;
            _actionSelector.Items.Add(_deleteAction);

            // The selection is restored only after all three items are in the selector, since
            // SetSelectedAction sets IsSelected on them.
            SetSelectedAction();
        }
    }
}
