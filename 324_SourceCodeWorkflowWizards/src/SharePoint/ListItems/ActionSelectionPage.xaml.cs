/*
 * Provides the wizard page where the user names a list item event and picks its action (create,
 * create folder, update, copy, load or delete). In basic mode, update, copy and delete are
 * category nodes with Item and Process Field children; advanced mode shows a flat list of six
 * actions. ToggleActionSelectorItems builds the tree and restores the saved choice.
 * StoreSelectedAction writes the selection back to the ListItemWizardDefinition and to the event
 * item's SelectedAction field. It does so on double-click, on selection change, and on leaving the
 * page. OnValidate compares the selection with the one captured in OnActivate and clears site,
 * list and content type when it changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Common.SharePoint.ListItem;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Globalization;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Wizards.Validation;
using ListItemResources = SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource;
using WizardResources = SourceCode.Workflow.Wizards.Resources;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// select the action/operation for the list item event
    /// </summary>
    public partial class ActionSelectionPage : WizardPage
    {
        #region Member fields...

        /// <summary>
        /// Cached wizard returned by PropertyWizard; the getter overwrites it with Wizard whenever
        /// Wizard is available.
        /// </summary>
        private PropertyWizard _propertyWizard;

        /// <summary>
        /// Created lazily by ResMngr, disposed in Dispose(true) and cleared on every Dispose call.
        /// </summary>
        private ResManager _resMngr;

        private WizardData _wizardData;

        private ListItemsCommon _listItemsCommon;

        /// <summary>
        /// Wizard definition of the active event; SelectedAction, SubActionType, RunAdvancedMode
        /// and EventName on this page are all read from and written to it.
        /// </summary>
        private ListItemWizardDefinition _listItemWizardDefintion;

        /// <summary>
        /// Selected item captured in OnActivate; OnValidate compares it with the current selection
        /// to decide whether the design-time site, list and content type must be cleared.
        /// </summary>
        private K2ActionItem _actionState;

        #region Controls

        #region K2 TextBox
        /// <summary>
        /// Event name input; InitializePageContent places it in grid column 1, and OnDeactivate
        /// copies its K2Field into the definition's EventName.
        /// </summary>
        K2TextBox _k2TxtEventName = new K2TextBox();
        #endregion

        #region Action Selector
        /// <summary>
        /// Tree-like selector holding either the flat advanced list or the basic list with category
        /// nodes, rebuilt by ToggleActionSelectorItems.
        /// </summary>
        K2ActionSelector _actionSelector = new K2ActionSelector();
        #endregion

        #region Action Categories

        /// <summary>
        /// Category nodes used only in basic mode; each groups an Item and a Process Field child,
        /// and StoreSelectedAction maps no action for the node itself.
        /// </summary>
        K2ActionItem _k2ActionItemUpdateCategory = new K2ActionItem();
        K2ActionItem _k2ActionItemCopyCategory = new K2ActionItem();
        K2ActionItem _k2ActionItemDeleteCategory = new K2ActionItem();

        #endregion

        #region Actions

        /// <summary>
        /// The create, create folder, load and three plain update/copy/delete items appear in
        /// advanced mode; the Document/Item and PF items are the basic-mode children of the
        /// categories. Create, create folder and load appear in both modes.
        /// </summary>
        K2ActionItem _createAction = new K2ActionItem();
        K2ActionItem _createFolderAction = new K2ActionItem();
        K2ActionItem _updateAction = new K2ActionItem();
        K2ActionItem _copyAction = new K2ActionItem();
        K2ActionItem _loadAction = new K2ActionItem();
        K2ActionItem _deleteAction = new K2ActionItem();
        K2ActionItem _updateDocumentAction = new K2ActionItem();
        K2ActionItem _updatePFAction = new K2ActionItem();
        K2ActionItem _copyItemAction = new K2ActionItem();
        K2ActionItem _copyPFAction = new K2ActionItem();
        K2ActionItem _deleteDocumentAction = new K2ActionItem();
        K2ActionItem _deletePFAction = new K2ActionItem();

        #endregion

        #endregion

        #endregion

        #region Properties...

        /// <summary>
        /// handle the actual workflow-property-wizard
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            // Returns Wizard when it is set, caching it in the field; falls back to the cached
            // value otherwise. It throws only when both are null, so a successful call always
            // leaves _propertyWizard non-null.
            get
            {
                if (_propertyWizard == null && Wizard == null)
                    throw new NullReferenceException("PropertyWizard cannot be null.");

                if (Wizard != null)
                    _propertyWizard = Wizard;

                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        /// <summary>
        /// get the active list item event.
        /// </summary>
        public ListItemEvent Event
        {
            // Yields null when DataObject is not a ListItemEvent.
            get { return this.DataObject as ListItemEvent; }
        }

        /// <summary>
        /// get the event item of the active list item event.
        /// </summary>
        public ListItemEventItem EventItem
        {
            // Requires DataObject to be a ListItemEvent; otherwise the as-cast gives null and
            // reading EventItem throws NullReferenceException.
            get { return (this.DataObject as ListItemEvent).EventItem; }
        }

        /// <summary>
        /// get the current ResourceManager to handles fitting postfixes for UI elemnts.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // Built on first use with the list item resource base name and reused afterwards.
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                return _resMngr;
            }
        }

        /// <summary>
        /// get the selected client culture.
        /// </summary>
        public CultureInfo CI
        {
            // Always reflects the thread's current UI culture at the time of the call; nothing is
            // stored.
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// set/get the WizardData
        /// </summary>
        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// set/get the general functional object
        /// </summary>
        public ListItemsCommon ListItemsCommon
        {
            get { return _listItemsCommon; }
            set { _listItemsCommon = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Page content is not built here but in OnSetPluginContext; the constructor only resolves
        /// the definition and wires handlers.
        /// </summary>
        public ActionSelectionPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // Event reads DataObject, so the definition can only be taken after base(obj) has run.
            _listItemWizardDefintion = Event.WizardDefinition as ListItemWizardDefinition;
            _wizardData = wizardData;

            PageHelpIndex = "15002";

            #region Add Eventhandling

            // action events --- edit
            _createAction.DoubleClick += new MouseButtonEventHandler(createAction_DoubleClick);
            // Every action item, in both modes, advances the wizard on double-click; the category
            // nodes get no handler and only expand or collapse.
            _createFolderAction.DoubleClick += new MouseButtonEventHandler(createFolderAction_DoubleClick);
            _updateAction.DoubleClick += new MouseButtonEventHandler(updateAction_DoubleClick);
            _updateDocumentAction.DoubleClick += new MouseButtonEventHandler(updateDocumentAction_DoubleClick);
            _updatePFAction.DoubleClick += new MouseButtonEventHandler(updatePFAction_DoubleClick);
            _copyAction.DoubleClick += new MouseButtonEventHandler(copyAction_DoubleClick);
            _copyItemAction.DoubleClick += new MouseButtonEventHandler(copyDocumentAction_DoubleClick);
            _copyPFAction.DoubleClick += new MouseButtonEventHandler(copyPFAction_DoubleClick);
            _loadAction.DoubleClick += new MouseButtonEventHandler(loadAction_DoubleClick);
            _deleteAction.DoubleClick += new MouseButtonEventHandler(deleteAction_DoubleClick);
            _deleteDocumentAction.DoubleClick += new MouseButtonEventHandler(deleteDocumentAction_DoubleClick);
            _deletePFAction.DoubleClick += new MouseButtonEventHandler(deletePFAction_DoubleClick);

            // Selection changes drive storing the action, refreshing dependent pages and
            // collapsing other categories.
            _actionSelector.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(_actionSelector_SelectedItemChanged);

            //Special Focus
            this.Loaded += new RoutedEventHandler(ListItemActionPage_Loaded);

            #endregion
        }

        #endregion

        #region Methodes

        #region Internal

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Builds resources, selector and event name box each time the plugin context is set;
            // InitializePageContent removes existing children first so repeated calls do not
            // duplicate them.
            InitializePageContent();
        }

        protected override bool OnActivate()
        {
            // Snapshot of the selection on entry; if the user picks another action before
            // validation, OnValidate detects the difference.
            _actionState = _actionSelector.SelectedItem as K2ActionItem;

            return true;
        }

        protected override bool OnDeactivate()
        {
            // Persists the selection even when the page is left without a double-click.
            StoreSelectedAction();

            // store EventName
            _listItemWizardDefintion.EventName = _k2TxtEventName.K2Field;
            
            return true;
        }

        protected override bool OnValidate()
        {
            // Both checks run before returning, so a bad name and a missing action are flagged
            // together rather than one at a time.
            bool result = true;
            string message = string.Empty;

            K2ActionItem selectedItem = _actionSelector.SelectedItem as K2ActionItem;

            // The name is checked against its design-time value, in the context of Event.
            if (!StandardValidation.IsValidK2ObjectName(Event, _k2TxtEventName.DesignTimeValue, out message))
            {
                ShowK2Error(_k2TxtEventName, message);
                result = false;
            }
            else
                HideK2Error(_k2TxtEventName);

            if (selectedItem == null)
            {
                // A selected category node counts as a selection here because only null is
                // rejected.
                ShowK2Error(_actionSelector, SPSharedResources.errorNoActionSelected);
                result = false;
            }
            else
                HideK2Error(_actionSelector);

            if (result)
            {
                // The reset and cleanup run only while this page is the current one, not when
                // validation is triggered from another page.
                if (PropertyWizard.CurrentPage.Equals(this))
                {
                    // Example: entering with Update selected and leaving with Delete clears the
                    // three design-time fields so the later pages do not reuse the old site, list
                    // and content type. With no snapshot (null) nothing is cleared.
                    if (_actionState != null && !_actionState.Equals(_actionSelector.SelectedItem as K2ActionItem))
                    {
                        _listItemWizardDefintion.DesignTimeSiteURL = new K2Field();
                        _listItemWizardDefintion.DesignTimeListName = new K2Field();
                        _listItemWizardDefintion.DesignTimeContentType = new K2Field();
                    }

                    // Drops the stored action items other than the active one once validation has
                    // passed.
                    EventItem.RemoveAllNonActiveActionItems();
                }
            }
            
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are unhooked first so no double-click or selection event reaches the
                // page while its items are being disposed.
                if (_createAction != null)
                    _createAction.DoubleClick -= createAction_DoubleClick;

                if (_createFolderAction != null)
                    _createFolderAction.DoubleClick -= createFolderAction_DoubleClick;

                if (_updateAction != null)
                    _updateAction.DoubleClick -= updateAction_DoubleClick;

                if (_updateDocumentAction != null)
                    _updateDocumentAction.DoubleClick -= updateDocumentAction_DoubleClick;

                if (_updatePFAction != null)
                    _updatePFAction.DoubleClick -= updatePFAction_DoubleClick;

                if (_copyAction != null)
                    _copyAction.DoubleClick -= copyAction_DoubleClick;

                if (_copyItemAction != null)
                    _copyItemAction.DoubleClick -= copyDocumentAction_DoubleClick;

                if (_copyPFAction != null)
                    _copyPFAction.DoubleClick -= copyPFAction_DoubleClick;

                if (_loadAction != null)
                    _loadAction.DoubleClick -= loadAction_DoubleClick;

                if (_deleteAction != null)
                    _deleteAction.DoubleClick -= deleteAction_DoubleClick;

                if (_deleteDocumentAction != null)
                    _deleteDocumentAction.DoubleClick -= deleteDocumentAction_DoubleClick;

                if (_deletePFAction != null)
                    _deletePFAction.DoubleClick -= deletePFAction_DoubleClick;

                if (_actionSelector != null)
                    _actionSelector.SelectedItemChanged -= _actionSelector_SelectedItemChanged;

                // Each control is then disposed and its field set to null so later null checks
                // skip it.
                this.Loaded -= ListItemActionPage_Loaded;


                if (_actionSelector != null)
                {
                    _actionSelector.Dispose();
                    _actionSelector = null;
                }

                if (_copyAction != null)
                {
                    _copyAction.Dispose();
                    _copyAction = null;
                }

                if (_copyItemAction != null)
                {
                    _copyItemAction.Dispose();
                    _copyItemAction = null;
                }

                if (_copyPFAction != null)
                {
                    _copyPFAction.Dispose();
                    _copyPFAction = null;
                }

                if (_createAction != null)
                {
                    _createAction.Dispose();
                    _createAction = null;
                }

                if (_createFolderAction != null)
                {
                    _createFolderAction.Dispose();
                    _createFolderAction = null;
                }

                if (_deleteAction != null)
                {
                    _deleteAction.Dispose();
                    _deleteAction = null;
                }

                if (_deleteDocumentAction != null)
                {
                    _deleteDocumentAction.Dispose();
                    _deleteDocumentAction = null;
                }

                if (_deletePFAction != null)
                {
                    _deletePFAction.Dispose();
                    _deletePFAction = null;
                }

                if (_k2ActionItemCopyCategory != null)
                {
                    _k2ActionItemCopyCategory.Dispose();
                    _k2ActionItemCopyCategory = null;
                }
                if (_k2ActionItemDeleteCategory != null)
                {
                    _k2ActionItemDeleteCategory.Dispose();
                    _k2ActionItemDeleteCategory = null;
                }

                if (_k2ActionItemUpdateCategory != null)
                {
                    _k2ActionItemUpdateCategory.Dispose();
                    _k2ActionItemUpdateCategory = null;
                }

                if (_k2TxtEventName != null)
                {
                    _k2TxtEventName.Dispose();
                    _k2TxtEventName = null;
                }

                if (_loadAction != null)
                {
                    _loadAction.Dispose();
                    _loadAction = null;
                }

                if (_updateAction != null)
                {
                    _updateAction.Dispose();
                    _updateAction = null;
                }

                if (_updateDocumentAction != null)
                {
                    _updateDocumentAction.Dispose();
                    _updateDocumentAction = null;
                }

                if (_updatePFAction != null)
                {
                    _updatePFAction.Dispose();
                    _updatePFAction = null;
                }

                // Disposed only on the disposing path, but the reference is cleared on every call,
                // including finalization.
                if (_resMngr != null)
                    _resMngr.Dispose();
            }

            // Nulling the field lets ResMngr build a fresh manager if the page is used again.
            _resMngr = null;

            base.Dispose(disposing);
        }

        #region EventHandling Actions - handle doubleclick

        void createAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Storing first makes sure the definition holds this action before the next page is
            // shown; each double-click handler below follows the same two steps.
            this.StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void createFolderAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void updateAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void updateDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void updatePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void copyAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void copyDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }
        void copyPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void loadAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void deleteAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void deleteDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        void deletePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }
        #endregion

        /// <summary>
        /// Ignores selection changes while another page is current, such as those caused by
        /// SetSelectedAction during setup.
        /// </summary>
        private void _actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (PropertyWizard.CurrentPage.Equals(this))
            {
                // Reads the field directly; the PropertyWizard getter just above has already
                // filled it or thrown.
                if (_propertyWizard.WizardMode == WizardModes.CreateNew)
                    _listItemWizardDefintion.SelectedItemID = -1;

                StoreSelectedAction();

                // Both preparation calls on the shared ListItemsCommon run after the new action is
                // stored, so they see the updated definition.
                _listItemsCommon.InitializePagesForDisplay();
                _listItemsCommon.InitPagesForDisplay();

                // Called last so the expansion state follows the final selection.
                CollapsAllButSelected();
            }
        }

        void ListItemActionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded so focus and tab order apply after the visual tree exists: the name
            // box is first, the selector second.
            this._k2TxtEventName.Focus();
            this._k2TxtEventName.TabIndex = 0;
            this._actionSelector.TabIndex = 1;
        }

        #endregion Internal

        #region Private

        private void InitializePageContent()
        {
            //Lade Resources:
            InitializeResources();

            InitActionSelector();

            // Removed and re-added so repeated initialization never adds the box to grdMain twice.
            if (grdMain.Children.Contains(_k2TxtEventName))
                grdMain.Children.Remove(_k2TxtEventName);

            Grid.SetColumn(_k2TxtEventName, 1);
            grdMain.Children.Add(_k2TxtEventName);

            // initialize for first opening the event wizard page
            _k2TxtEventName.K2Field = Shared.GetNewK2Field(Event.Name);
            _k2TxtEventName.IsRequired = true;
            // Limits the box to value-type field parts, which matches the ValueTypePart values
            // this page writes elsewhere.
            _k2TxtEventName.FieldPartFilter = FieldFilters.ValueTypeParts;

            // set infomessage
            _k2TxtEventName.OverrideInfoMessage = true;
            // Overriding the info message replaces the control's default hint with the shared
            // type-text resource.
            _k2TxtEventName.InfoMessage = WizardResources.k2textbox_TypeText;

        }

        private void InitializeResources()
        {
            // Applies this library's localized strings to the page's elements via the lazily
            // created ResManager.
            ResMngr.InitializeResources(this);
        }

        private void InitActionSelector()
        {
            // Rebuilds and selects items before the selector is placed in the grid.
            ToggleActionSelectorItems();

            // Same remove-then-add guard as for the name box, so each call leaves exactly one
            // selector in grdMain.
            if (grdMain.Children.Contains(_actionSelector))
            {
                grdMain.Children.Remove(_actionSelector);
            }

            // Placed on row 2 spanning four columns, below the name box.
            Grid.SetColumnSpan(_actionSelector, 4);
            Grid.SetRow(_actionSelector, 2);

            grdMain.Children.Add(_actionSelector);
        }

        /// <summary>
        /// select the current action
        /// </summary>
        private void SetSelectedAction()
        {
            // A non-empty SelectedAction field means a choice was saved before; the enum on the
            // definition, not the parts, decides which item is selected. Any other SelectedAction
            // value selects nothing.
            if (Event.EventItem.SelectedAction.Parts.Count > 0)
            {
                switch (_listItemWizardDefintion.SelectedAction)
                {
                    case ActionTypes.CreateItem:
                        _createAction.IsSelected = true;
                        break;
                    case ActionTypes.CreateFolder:
                        _createFolderAction.IsSelected = true;
                        break;
                    case ActionTypes.Update:

                        // Advanced mode selects the flat item; basic mode expands the category and
                        // picks a child.
                        if (_listItemWizardDefintion.RunAdvancedMode)
                            _updateAction.IsSelected = true;
                        else
                        {
                            _k2ActionItemUpdateCategory.IsExpanded = true;
                            _listItemWizardDefintion.SubActionType = SubActionTypes.Item;
                            // Example: Update saved, basic mode,
                            // UpdateColl[0].UsePartOfProcessItems true gives SubActionType
                            // PartOfProcess and selects _updatePFAction; an empty UpdateColl stays
                            // at Item and selects _updateDocumentAction.
                            if (EventItem.UpdateColl.Count > 0 && EventItem.UpdateColl[0].UsePartOfProcessItems)
                                _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;

                            switch (_listItemWizardDefintion.SubActionType)
                            {
                                case SubActionTypes.PartOfProcess:
                                    _updatePFAction.IsSelected = true;
                                    break;
                                default:
                                    _updateDocumentAction.IsSelected = true;
                                    break;
                            }
                        }

                        break;
                    case ActionTypes.Copy:
                        // Same pattern as Update, using CopyColl's first entry to choose between
                        // _copyPFAction and _copyItemAction.
                        if (_listItemWizardDefintion.RunAdvancedMode)
                            _copyAction.IsSelected = true;
                        else
                        {
                            _k2ActionItemCopyCategory.IsExpanded = true;
                            _listItemWizardDefintion.SubActionType = SubActionTypes.Item;
                            if (EventItem.CopyColl.Count > 0 && EventItem.CopyColl[0].UsePartOfProcessItems)
                                _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;

                            switch (_listItemWizardDefintion.SubActionType)
                            {
                                case SubActionTypes.PartOfProcess:
                                    _copyPFAction.IsSelected = true;
                                    break;
                                default:
                                    _copyItemAction.IsSelected = true;
                                    break;
                            }

                        }
                        break;
                    case ActionTypes.Load:
                        _loadAction.IsSelected = true;
                        break;
                    case ActionTypes.Delete:

                        // Same pattern again with DeletionColl deciding between _deletePFAction
                        // and _deleteDocumentAction.
                        if (_listItemWizardDefintion.RunAdvancedMode)
                            _deleteAction.IsSelected = true;
                        else
                        {
                            _k2ActionItemDeleteCategory.IsExpanded = true;
                            _listItemWizardDefintion.SubActionType = SubActionTypes.Item;
                            if (EventItem.DeletionColl.Count > 0 && EventItem.DeletionColl[0].UsePartOfProcessItems)
                                _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;

                            switch (_listItemWizardDefintion.SubActionType)
                            {
                                case SubActionTypes.PartOfProcess:
                                    _deletePFAction.IsSelected = true;
                                    break;
                                default:
                                    _deleteDocumentAction.IsSelected = true;
                                    break;
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // default action selection -> Create
                _createAction.IsSelected = true;
            }
        }

        /// <summary>
        /// save selected action in the model
        /// </summary>
        private void StoreSelectedAction()
        {
            // Does nothing when nothing is selected, leaving the definition and the SelectedAction
            // parts untouched.
            K2ActionItem selectedItem = _actionSelector.SelectedItem as K2ActionItem;

            if (selectedItem != null)
            {
                // Reset first so only the three PF items end with PartOfProcess; every other
                // choice leaves Item.
                _listItemWizardDefintion.SubActionType = SubActionTypes.Item;

                // A category node matches none of these branches, so SelectedAction keeps its
                // earlier value while SubActionType is still reset to Item.
                if (selectedItem.Equals(_createAction))
                   _listItemWizardDefintion.SelectedAction = ActionTypes.CreateItem;
                else if (selectedItem.Equals(_createFolderAction))
                    _listItemWizardDefintion.SelectedAction = ActionTypes.CreateFolder;
                else if (selectedItem.Equals(_updateAction) || selectedItem.Equals(_updateDocumentAction) || selectedItem.Equals(_updatePFAction))
                {
                    _listItemWizardDefintion.SelectedAction = ActionTypes.Update;
                    if (selectedItem.Equals(_updatePFAction))
                        _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;
                }
                else if (selectedItem.Equals(_copyAction) || selectedItem.Equals(_copyItemAction) || selectedItem.Equals(_copyPFAction))
                {
                    _listItemWizardDefintion.SelectedAction = ActionTypes.Copy;
                    if (selectedItem.Equals(_copyPFAction))
                        _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;
                }
                else if (selectedItem.Equals(_loadAction))
                    _listItemWizardDefintion.SelectedAction = ActionTypes.Load;
                else if (selectedItem.Equals(_deleteAction) || selectedItem.Equals(_deleteDocumentAction) || selectedItem.Equals(_deletePFAction))
                {
                    _listItemWizardDefintion.SelectedAction = ActionTypes.Delete;
                    if (selectedItem.Equals(_deletePFAction))
                        _listItemWizardDefintion.SubActionType = SubActionTypes.PartOfProcess;
                }

               // The field is replaced by one part holding the enum name, so after choosing
               // _copyPFAction it contains the single value Copy and SetSelectedAction later sees
               // a non-empty field.
               Event.EventItem.SelectedAction.Parts.Clear();
               Event.EventItem.SelectedAction.Parts.Add(new ValueTypePart(_listItemWizardDefintion.SelectedAction.ToString()));
            }
        }

        private void CollapsAllButSelected()
        {
            // Applies only in basic mode, where the category nodes exist; advanced mode has
            // nothing to collapse.
            K2ActionItem selectedItem = _actionSelector.SelectedItem as K2ActionItem;

            if (selectedItem != null && !_listItemWizardDefintion.RunAdvancedMode)
            {
                // A category stays expanded when it or one of its children is selected; otherwise
                // it collapses. Example: selecting _copyPFAction keeps Copy open and closes Update
                // and Delete; selecting Load closes all three.
                if (selectedItem.Equals(_k2ActionItemUpdateCategory))
                    _k2ActionItemUpdateCategory.IsExpanded = true;
                else if (!selectedItem.Equals(_updateDocumentAction) && !selectedItem.Equals(_updatePFAction))
                    _k2ActionItemUpdateCategory.IsExpanded = false;

                if (selectedItem.Equals(_k2ActionItemCopyCategory))
                    _k2ActionItemCopyCategory.IsExpanded = true;
                else if (!selectedItem.Equals(_copyItemAction) && !selectedItem.Equals(_copyPFAction))
                    _k2ActionItemCopyCategory.IsExpanded = false;

                if (selectedItem.Equals(_k2ActionItemDeleteCategory))
                    _k2ActionItemDeleteCategory.IsExpanded = true;
                else if (!selectedItem.Equals(_deleteDocumentAction) && !selectedItem.Equals(_deletePFAction))
                    _k2ActionItemDeleteCategory.IsExpanded = false;
            }
        }

        /// <summary>
        /// Public so the tree can be rebuilt when the mode changes; clearing the categories and the
        /// selector first lets the same item instances be added again without duplicates.
        /// </summary>
        public void ToggleActionSelectorItems()
        {
            _k2ActionItemUpdateCategory.Items.Clear();
            _k2ActionItemCopyCategory.Items.Clear();
            _k2ActionItemDeleteCategory.Items.Clear();

            _actionSelector.Items.Clear();

            // Advanced mode lists six flat items in the order create, create folder, update, copy,
            // load, delete.
            if (_listItemWizardDefintion.RunAdvancedMode)
            {
                _createAction.Text = ListItemResources.actionCreate;
                _actionSelector.Items.Add(_createAction);
                _createFolderAction.Text = ListItemResources.actionCreateFolder;
                _actionSelector.Items.Add(_createFolderAction);
                _updateAction.Text = ListItemResources.actionUpdate;
                _actionSelector.Items.Add(_updateAction);
                _copyAction.Text = ListItemResources.actionCopy;
                _actionSelector.Items.Add(_copyAction);
                _loadAction.Text = ListItemResources.actionLoad;
                _actionSelector.Items.Add(_loadAction);
                _deleteAction.Text = ListItemResources.actionDelete;
                _actionSelector.Items.Add(_deleteAction);
            }
            else
            {
                // Basic mode keeps the same order but replaces update, copy and delete with
                // collapsed categories, each holding an Item and a Process Field child.
                _createAction.Text = ListItemResources.actionCreate;
                _actionSelector.Items.Add(_createAction);
                _createFolderAction.Text = ListItemResources.actionCreateFolder;
                _actionSelector.Items.Add(_createFolderAction);
                _k2ActionItemUpdateCategory.Text = ListItemResources.actionUpdate;
                _k2ActionItemUpdateCategory.IsExpanded = false;
                _updateDocumentAction.Text = ListItemResources.actionItem;
                _updatePFAction.Text = ListItemResources.actionProcessField;
                _k2ActionItemUpdateCategory.Items.Add(_updateDocumentAction);
                _k2ActionItemUpdateCategory.Items.Add(_updatePFAction);
                _actionSelector.Items.Add(_k2ActionItemUpdateCategory);
                _k2ActionItemCopyCategory.Text = ListItemResources.actionCopy;
                _k2ActionItemCopyCategory.IsExpanded = false;
                _copyItemAction.Text = ListItemResources.actionItem;
                _copyPFAction.Text = ListItemResources.actionProcessField;
                _k2ActionItemCopyCategory.Items.Add(_copyItemAction);
                _k2ActionItemCopyCategory.Items.Add(_copyPFAction);
                _actionSelector.Items.Add(_k2ActionItemCopyCategory);
                _loadAction.Text = ListItemResources.actionLoad;
               _actionSelector.Items.Add(_loadAction);
                _k2ActionItemDeleteCategory.Text = ListItemResources.actionDelete;
                _k2ActionItemDeleteCategory.IsExpanded = false;
                _deleteDocumentAction.Text = ListItemResources.actionItem;
                _deletePFAction.Text = ListItemResources.actionProcessField;
                _k2ActionItemDeleteCategory.Items.Add(_deleteDocumentAction);
                _k2ActionItemDeleteCategory.Items.Add(_deletePFAction);
                _actionSelector.Items.Add(_k2ActionItemDeleteCategory);
            }

            // Restores the saved choice only after all items exist, so the selected item is
            // already in the tree.
            this.SetSelectedAction();
        }

        #endregion

        #endregion
    }
}
