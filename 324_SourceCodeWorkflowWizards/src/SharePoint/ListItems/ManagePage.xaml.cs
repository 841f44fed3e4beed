/*
 * Hosts the wizard page that lists the entries configured for a list-item event and lets the user
 * add, edit and remove them, with one collection on EventItem per action type. The action comes
 * from the ListItemWizardDefinition and decides the title, the ribbon buttons, which collection
 * fills the list view and which modal pages open. Add and edit write the working entry and its row
 * index into the definition, open a modal built from SettingsPage, MetaDataPage, ProcessFieldPage
 * or CreateFolderPage, and on a Finish or Yes close hand the result to ListItemsCommon.StoreItem
 * before reloading the rows. Every list row keeps the entry's collection index in a hidden column,
 * which is how selection maps back to the collection. Activation rebuilds the whole page whenever
 * the selected action differs from the one cached in _state.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Resources;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.VisualDesigners.WizardHost.Services;
using SourceCode.Workflow.Management;
using SourceCode.Framework;

using RuleEditor = SourceCode.Workflow.VisualDesigners.WizardHost.RuleEditor.RuleEditor;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Common.SharePoint.ListItem;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for ManagePage.xaml
    /// </summary>
    public partial class ManagePage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Cached wizard, filled lazily by the PropertyWizard getter from base.Wizard or set from
        /// outside.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private ResManager _resMngr;
        private WizardData _wizardData;
        private ListItemWizardDefinition _listItemWizardDefinition;
        /// <summary>
        /// Ribbon built by InitRibbon; ToggleRibbonOptions reaches its buttons by position, so the
        /// order they are added in matters.
        /// </summary>
        private K2Ribbon _listRibbon;
        /// <summary>
        /// Modal opened by the latest add or edit; it is replaced on each open and read by
        /// _modal_WindowClosed.
        /// </summary>
        private IModalWindow _modal;
        /// <summary>
        /// Reset to false before each modal opens, set by the Cancel handler and passed to
        /// ListItemsCommon.StoreItem when the modal closes.
        /// </summary>
        private bool _modalCanceled;
        /// <summary>
        /// Holds the entries shown in the list view, in row order; rebuilt by PopulateListViewItems
        /// and counted by removeAll_Click to know how many entries to drop.
        /// </summary>
        private ArrayList _list;
        private GenericListView _lstItemsView;
        /// <summary>
        /// Action the page content was last built for; starts as DESIGNTIME so the first OnActivate
        /// sees a change and rebuilds. The add, edit and remove handlers switch on this value
        /// rather than on the definition.
        /// </summary>
        private ActionTypes _state = ActionTypes.DESIGNTIME;
        private FrameworkElementFactory _feTitle;
        private DataTemplate _dtTitle;
        /// <summary>
        /// Scratch field reused by FormatItemIDDisplayValue to assemble row titles; disposed in
        /// Dispose.
        /// </summary>
        private K2Field _tmpK2Field;
        /// <summary>
        /// Sort state for header clicks; the direction starts at its default, Ascending, so a first
        /// click on a different column sorts ascending.
        /// </summary>
        private string _sortColumnName = "name";
        private ListSortDirection _sortDirection;

        #endregion

        #region Properties

        /// <summary>
        /// Returns base.Wizard whenever it is available, caching it so a later call still works
        /// after the base value goes away; throws only when neither a cached nor a base wizard
        /// exists.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null) { throw new NullReferenceException("PropertyWizard cannot be null."); }
                else if (Wizard != null) { _propertyWizard = base.Wizard; }
                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        /// <summary>
        /// Null when DataObject is not a ListItemEvent.
        /// </summary>
        public ListItemEvent Event
        {
            get { return DataObject as ListItemEvent; }
        }

        /// <summary>
        /// Unlike Event, this dereferences the cast directly, so it throws if DataObject is not a
        /// ListItemEvent.
        /// </summary>
        public ListItemEventItem EventItem
        {
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        /// <summary>
        /// Created on first use and disposed in Dispose; hides the base member of the same name.
        /// </summary>
        public new ResManager ResMngr
        {
            get
            {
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

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        public IModalWindow MiniWizardHost
        {
            get { return _modal; }
        }
        #endregion

        #region Contructor

        /// <summary>
        /// Reads the definition through EventItem's parent event, so DataObject must already be a
        /// ListItemEvent when the base constructor returns.
        /// </summary>
        public ManagePage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            _listItemWizardDefinition = ((this.EventItem.Parent as ListItemEvent).WizardDefinition as ListItemWizardDefinition);
            _wizardData = wizardData;
            // Built once and reused for every ID-based row title.
            _tmpK2Field = new K2Field(this.EventItem);

            // Picks the help topic for the action; CREATEFOLDER and any other value leave
            // PageHelpIndex unchanged.
            switch (_listItemWizardDefinition.SelectedAction)
            {
                case ActionTypes.CREATE:
                    this.PageHelpIndex = "15018";
                    break;
                case ActionTypes.UPDATE:
                    this.PageHelpIndex = "15019";
                    break;
                case ActionTypes.COPY:
                    this.PageHelpIndex = "15021";
                    break;
                case ActionTypes.GET:
                    this.PageHelpIndex = "15022";
                    break;
                case ActionTypes.DELETE:
                    this.PageHelpIndex = "15023";
                    break;
            }

            _lstItemsView = new GenericListView();
            _lstItemsView.MouseDoubleClick += new MouseButtonEventHandler(lstItemsView_MouseDoubleClick);
            _lstItemsView.SelectionChanged += new SelectionChangedEventHandler(lstItemsView_SelectionChanged);
            // Header clicks are caught as routed ButtonBase clicks on the list view, since
            // GridViewColumnHeader derives from ButtonBase; GridViewColumnHeader_Click filters out
            // the other buttons.
            _lstItemsView.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_Click));
            Loaded += new RoutedEventHandler(ListItemMaintainPage_Loaded);
        }

        #endregion

        #region Event Handlers and Overriden functions

        /// <summary>
        /// Builds the page content once the base class has the plugin context, as the modal
        /// builders and help service depend on the host reached through PropertyWizard.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializePageContent();
        }

        /// <summary>
        /// Rebuilds the ribbon, columns, bars and rows only when the definition's action differs
        /// from the one cached in _state, so going back and forth between pages keeps the current
        /// view. Always allows activation.
        /// </summary>
        protected override bool OnActivate()
        {
            if (!this._state.Equals(_listItemWizardDefinition.SelectedAction))
            {
                _state = (ActionTypes)_listItemWizardDefinition.SelectedAction;
                InitializePageContent();

                switch (_listItemWizardDefinition.SelectedAction)
                {
                    case ActionTypes.CREATE:
                        this.PageHelpIndex = "15018";
                        break;
                    case ActionTypes.UPDATE:
                        this.PageHelpIndex = "15019";
                        break;
                    case ActionTypes.COPY:
                        this.PageHelpIndex = "15021";
                        break;
                    case ActionTypes.GET:
                        this.PageHelpIndex = "15022";
                        break;
                    case ActionTypes.DELETE:
                        this.PageHelpIndex = "15023";
                        break;
                }
            }

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// The page is valid only when the list view holds at least one row; otherwise the shared
        /// error is shown against the list view.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isValidated = true;

            if (_lstItemsView.Items.Count == 0)
            {
                this.ShowK2Error(_lstItemsView, SPSharedResources.errorRequireOneValue);
                isValidated = false;
            }
            else
            {
                this.HideK2Error(_lstItemsView);
            }

            return isValidated;
        }

        /// <summary>
        /// Detaches the modal and list view handlers before disposing the objects that raised them,
        /// then drops the remaining references whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            #region Dispose Managed code
            if (disposing)
            {
                if (_modal != null)
                {
                    _modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                    _modal.WindowClosed -= new EventHandler(_modal_WindowClosed);
                }

                if (_lstItemsView != null)
                {
                    _lstItemsView.MouseDoubleClick -= new MouseButtonEventHandler(lstItemsView_MouseDoubleClick);
                    _lstItemsView.SelectionChanged -= new SelectionChangedEventHandler(lstItemsView_SelectionChanged);
                }

                this.Loaded -= new RoutedEventHandler(ListItemMaintainPage_Loaded);

                if (_tmpK2Field != null)
                {
                    _tmpK2Field.Dispose();
                    _tmpK2Field = null;
                }

                if (_modal != null)
                {
                    _modal.Dispose();
                    _modal = null;
                }

                if (_resMngr != null) { _resMngr.Dispose(); }
            }
            #endregion

            #region Cleanup
            _resMngr = null;
            _list = null;
            _lstItemsView = null;
            _feTitle = null;
            _dtTitle = null;
            #endregion

            base.Dispose(disposing);
        }

        #endregion

        #region Events

        /// <summary>
        /// Opens a modal for a new entry: SelectedItemID of -1 marks it as not tied to an existing
        /// row, and SubActionType Settings selects the settings path. Each action gets a fresh
        /// entry of its own type in CurrentItem and a matching modal, e.g. COPY gets a CopyItem and
        /// two SettingsPage instances, DELETE a DeletionItem and one SettingsPage.
        /// </summary>
        private void addItem_Click(object sender, RoutedEventArgs e)
        {
            _modalCanceled = false;

            _listItemWizardDefinition.SelectedItemID = -1;
            _listItemWizardDefinition.SubActionType = SubActionTypes.Settings;

            switch (_state)
            {
                case ActionTypes.CREATE:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.CreateItem(this.EventItem);
                    _modal = GetSettingsAndMetaDataModal();
                    break;
                case ActionTypes.CREATEFOLDER:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.CreateFolderItem(this.EventItem);
                    _modal = GetCreateFolderModal();
                    break;
                case ActionTypes.UPDATE:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.UpdateItem(this.EventItem);
                    _modal = GetSettingsAndMetaDataModal();
                    break;
                case ActionTypes.COPY:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.CopyItem(this.EventItem);
                    _modal = GetSettingsAndSettingsModal();
                    break;
                case ActionTypes.GET:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.LoadMetaDataItem(this.EventItem);
                    _modal = GetSettingsAndMetaDataModal();
                    break;
                case ActionTypes.DELETE:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.DeletionItem(this.EventItem);
                    _modal = GetSettingsModal();
                    break;
            }

            // Handlers are attached to each newly built modal; the stored result is applied in
            // _modal_WindowClosed, not here.
            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.SetTitle(Resources.Resource.ListItemsDisplayName);
            _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
            _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
            _modal.Show();
        }

        /// <summary>
        /// Same flow as addItem_Click but with SubActionType ProcessField and modals that start
        /// with ProcessFieldPage. Only UPDATE, COPY and DELETE are handled, matching InitRibbon,
        /// which adds this menu entry only for those actions.
        /// </summary>
        private void addProcessField_Click(object sender, RoutedEventArgs e)
        {
            IWizardHostService hs = this.PropertyWizard.Host;

            _modalCanceled = false;

            _listItemWizardDefinition.SelectedItemID = -1;
            _listItemWizardDefinition.SubActionType = SubActionTypes.ProcessField;

            switch (_state)
            {
                case ActionTypes.UPDATE:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.UpdateItem(this.EventItem);
                    _modal = GetProcessFieldAndMetaDataModal();
                    break;
                case ActionTypes.COPY:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.CopyItem(this.EventItem);
                    _modal = GetProcessFieldAndSettingsModal();
                    break;
                case ActionTypes.DELETE:
                    _listItemWizardDefinition.CurrentItem = new Design.SharePoint.ListItems.DeletionItem(this.EventItem);
                    _modal = GetProcessFieldModal();
                    break;
            }

            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.SetTitle(Resources.Resource.ListItemsDisplayName);
            _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
            _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
            _modal.Show();
        }

        private void editItem_Click(object sender, RoutedEventArgs e)
        {
            EditListViewItem();
        }

        /// <summary>
        /// Maps the selected rows back to collection entries through the hidden index column
        /// (drv[1]), which stays correct even after the view has been sorted.
        /// </summary>
        private void removeSingle_Click(object sender, RoutedEventArgs e)
        {
            int SelectedIndex = -1;

            if (_lstItemsView.SelectedItems.Count > 0)
            {
                if (_lstItemsView.SelectedItems.Count.Equals(1))
                {
                    // Items[SelectedIndex] is the row at the selected position in the current view
                    // order, and its hidden column holds the collection index written by the
                    // Add*Item methods.
                    DataRowView drv = (DataRowView)_lstItemsView.Items[_lstItemsView.SelectedIndex];
                    SelectedIndex = int.Parse(drv[1].ToString());

                    RemoveSelectedItem(SelectedIndex);
                }
                else
                {
                    // Collect the indexes of the selected records and remove them from the highest index down.
                    List<int> selectedIndexes = new List<int>();
                    for (int i = _lstItemsView.SelectedItems.Count - 1; i > -1; i--)
                    {
                        DataRowView drv = (DataRowView)_lstItemsView.SelectedItems[i];
                        selectedIndexes.Add(int.Parse(drv[1].ToString()));
                    }

                    // Indexes are removed from highest to lowest so earlier removals do not shift
                    // the ones still pending, e.g. selected 1 and 3: removing 3 then 1 hits both
                    // entries, while removing 1 first would move the old 3 to position 2.
                    selectedIndexes.Sort();
                    for (int i = selectedIndexes.Count - 1; i > -1; i--)
                    {
                        SelectedIndex = selectedIndexes[i];

                        RemoveSelectedItem(SelectedIndex);
                    }
                }

                // The collection indexes changed, so the rows and their hidden indexes are rebuilt
                // from scratch.
                PopulateListViewItems();
                ToggleRibbonOptions();
            }
        }

        /// <summary>
        /// Removes the first entry of the current action's collection once per item in _list, so
        /// the number removed equals the number of rows loaded by the last PopulateListViewItems.
        /// </summary>
        private void removeAll_Click(object sender, RoutedEventArgs e)
        {
            switch (_state)
            {
                case ActionTypes.CREATE:
                    while (_list.Count > 0)
                    {
                        this.EventItem.CreateColl.Remove(this.EventItem.CreateColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;

                case ActionTypes.UPDATE:
                    while (_list.Count > 0)
                    {
                        this.EventItem.UpdateColl.Remove(this.EventItem.UpdateColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;

                case ActionTypes.COPY:
                    while (_list.Count > 0)
                    {
                        this.EventItem.CopyColl.Remove(this.EventItem.CopyColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;

                case ActionTypes.GET:
                    while (_list.Count > 0)
                    {
                        this.EventItem.LoadMetaDataColl.Remove(this.EventItem.LoadMetaDataColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;

                case ActionTypes.DELETE:
                    while (_list.Count > 0)
                    {
                        this.EventItem.DeletionColl.Remove(this.EventItem.DeletionColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;
                case ActionTypes.CREATEFOLDER:
                    while (_list.Count > 0)
                    {
                        this.EventItem.CreateFolderColl.Remove(this.EventItem.CreateFolderColl[0]);
                        _list.RemoveAt(0);
                    }
                    break;
            }

            // remove all items from the list view
            _lstItemsView.RemoveAllRows();

            // enable/disable edit and remove
            ToggleRibbonOptions();

            // Clear the relevant properties in the Definition object
            _listItemWizardDefinition.DesignTimeSiteURL =new K2Field();
            // Clearing every entry also resets the design-time site, list and content type on the
            // definition to new, empty K2Field objects.
            _listItemWizardDefinition.DesignTimeListName = new K2Field();
            _listItemWizardDefinition.DesignTimeContentType = new K2Field();
        }

        private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // cancelled from the modal - don't store when the window closes.
            _modalCanceled = true;
        }

        /// <summary>
        /// Opens the editor only when the double-click actually landed on a list item, as decided
        /// by Common.Shared.IsListViewItemSelected.
        /// </summary>
        private void lstItemsView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Common.Shared.IsListViewItemSelected(e))
            {
                EditListViewItem();
            }
        }

        /// <summary>
        /// Entries are stored only when the modal closed through Finish or Yes; any other close
        /// leaves the collection as it was, and the rows are not reloaded.
        /// </summary>
        private void _modal_WindowClosed(object sender, EventArgs e)
        {
            if (_modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.Finish) || _modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.Yes))
            {
                // ListItemsCommon.StoreItem reads the working entry from the event's definition
                // (CurrentItem and SelectedItemID set before the modal opened) together with the
                // cancel flag.
                ListItemsCommon.StoreItem(Event, this._modalCanceled);
                PopulateListViewItems();
                ToggleRibbonOptions();
            }
        }

        private void ListItemMaintainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // set focus to the listview
            _lstItemsView.Focus();

            // set the tab index to 0 so when someone tabs onto the page,
            // they will automatically be directed to the listview.
            _lstItemsView.TabIndex = 0;
        }

        /// <summary>
        /// Keeps Edit and Remove enabled only while a row is selected.
        /// </summary>
        void lstItemsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToggleRibbonOptions();
        }

        /// <summary>
        /// Ignores clicks that did not come from a header with a column. Clicking the sorted column
        /// again flips the direction, a new column starts ascending, e.g. Title ascending, Title
        /// again gives descending, then another column resets to ascending.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader) || (e.OriginalSource as GridViewColumnHeader).Column == null) { return; }

            // The header text is used as the sort property name, so it must match a column name of
            // the bound row data.
            string colName = ((e.OriginalSource as GridViewColumnHeader).Column.Header).ToString();

            if (colName.Equals(this._sortColumnName))
            {
                if (this._sortDirection == ListSortDirection.Ascending)
                {
                    this._sortDirection = ListSortDirection.Descending;
                }
                else
                {
                    this._sortDirection = ListSortDirection.Ascending;
                }
            }
            else
            {
                this._sortColumnName = colName;
                this._sortDirection = ListSortDirection.Ascending;
            }

            SetListViewSorting();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: resources and the ribbon come first because ToggleRibbonOptions indexes
        /// ribbon buttons, and the columns must exist before PopulateListViewItems adds rows. _list
        /// is replaced so the old row entries are dropped.
        /// </summary>
        internal void InitializePageContent()
        {
            InitializeResources();
            _list = new ArrayList();

            InitRibbon();
            SetListViewHeadings();
            SetBarDetails();
            InitPageLayout();
            PopulateListViewItems();
            ToggleRibbonOptions();
        }

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Builds a new ribbon on each call and places it in row 0, column 0 of grdMain. Buttons go
        /// in at fixed positions: 0 add, 2 edit, 4 remove single, 6 remove all, with separators at
        /// 1, 3 and 5.
        /// </summary>
        private void InitRibbon()
        {
            _listRibbon = new K2Ribbon();
            Grid.SetColumn(_listRibbon, 0);
            Grid.SetRow(_listRibbon, 0);
            if (!this.grdMain.Children.Contains(_listRibbon))
            {
                this.grdMain.Children.Add(_listRibbon);
            }

            // Create the add menu
            K2ContextMenu addMenu = new K2ContextMenu();

            // Create the buttons
            K2RibbonItem addItemButton = new K2RibbonItem();
            K2RibbonSeperator ribbonSeperator1;
            K2RibbonItem editItemButton = new K2RibbonItem();
            K2RibbonSeperator ribbonSeperator2;
            K2RibbonItem removeSingleButton = new K2RibbonItem();
            K2RibbonSeperator ribbonSeperator3;
            K2RibbonItem removeAllButton = new K2RibbonItem();

            // Create the popout menu
            K2MenuItem addItem;            

            // Only UPDATE, COPY and DELETE get a drop-down offering both a plain item and a
            // process-field item; the button itself still opens the plain item modal on click.
            if (_listItemWizardDefinition.SelectedAction == ActionTypes.UPDATE ||
                _listItemWizardDefinition.SelectedAction == ActionTypes.COPY ||
                _listItemWizardDefinition.SelectedAction == ActionTypes.DELETE)
            {
                addItem = new K2MenuItem();
                addItem.Header = SPSharedResources.ribbonAddItem;
                addItem.Click += new RoutedEventHandler(addItem_Click);
                addMenu.Items.Add(addItem);

                K2MenuItem addProcessFieldItem = new K2MenuItem();
                addProcessFieldItem.Header = SPSharedResources.ribbonAddPrcessField;
                addProcessFieldItem.Click += new RoutedEventHandler(addProcessField_Click);
                addMenu.Items.Add(addProcessFieldItem);

                // Add the menu to the button
                addItemButton.SetContent(SPSharedResources.ribbonAdd, Common.Shared.GetImage(SPSharedResources.Add));
                addItemButton.Click += new RoutedEventHandler(addItem_Click);
                addItemButton.ContextMenu = addMenu;
                _listRibbon.Items.Add(addItemButton);
            }
            else
            {
                // For the other actions the add button starts disabled, though ToggleRibbonOptions
                // later enables position 0 unconditionally.
                addItemButton.SetContent(SPSharedResources.ribbonAdd, Common.Shared.GetImage(SPSharedResources.Add));
                addItemButton.IsEnabled = false;
                addItemButton.Click += new RoutedEventHandler(addItem_Click);
                _listRibbon.Items.Add(addItemButton);
            }

            ribbonSeperator1 = new K2RibbonSeperator();
            _listRibbon.Items.Add(ribbonSeperator1);

            editItemButton.SetContent(SPSharedResources.ribbonEdit, Common.Shared.GetImage(SPSharedResources.Edit));
            editItemButton.IsEnabled = false;
            editItemButton.Click += new RoutedEventHandler(editItem_Click);
            _listRibbon.Items.Add(editItemButton);

            ribbonSeperator2 = new K2RibbonSeperator();
            _listRibbon.Items.Add(ribbonSeperator2);

            removeSingleButton.SetContent(SPSharedResources.ribbonRemoveSingle, Common.Shared.GetImage(SPSharedResources.Delete));
            removeSingleButton.IsEnabled = false;
            removeSingleButton.Click += new RoutedEventHandler(removeSingle_Click);
            _listRibbon.Items.Add(removeSingleButton);

            ribbonSeperator3 = new K2RibbonSeperator();
            _listRibbon.Items.Add(ribbonSeperator3);

            removeAllButton.SetContent(SPSharedResources.ribbonRemoveAll, Common.Shared.GetImage(SPSharedResources.DeleteAll));
            removeAllButton.IsEnabled = false;
            removeAllButton.Click += new RoutedEventHandler(removeAll_Click);
            _listRibbon.Items.Add(removeAllButton);

        }

        /// <summary>
        /// Clears all columns, then adds the visible title column and a zero-width ItemIndex column
        /// that stores each row's collection index as text.
        /// </summary>
        private void SetListViewHeadings()
        {
            // remove all columns
            _lstItemsView.RemoveAllColumns();
            (_lstItemsView.View as System.Windows.Controls.GridView).Columns.Clear();

            // The width is a fixed number of device-independent pixels; the type argument marks
            // the column as holding K2Field values.
            this._lstItemsView.AddColumn(Resources.Resource.listViewItemTitle, Convert.ToDouble(508), typeof(K2Field), false);
            this._lstItemsView.AddColumn("ItemIndex", Convert.ToDouble(0));

            // The title cells are drawn by a FieldPartRenderer whose K2Field is bound to the title
            // column, so the parts of each row's K2Field are rendered rather than its ToString
            // text.
            _feTitle = new FrameworkElementFactory(typeof(FieldPartRenderer));
            _feTitle.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(Resources.Resource.listViewItemTitle));
            _dtTitle = new DataTemplate(typeof(FieldPartRenderer));
            _dtTitle.VisualTree = _feTitle;
            (_lstItemsView.View as System.Windows.Controls.GridView).Columns[0].CellTemplate = _dtTitle;
        }

        /// <summary>
        /// Sets the title and info text per action; any value not listed keeps the previous bar
        /// content.
        /// </summary>
        private void SetBarDetails()
        {
            switch (_listItemWizardDefinition.SelectedAction)
            {
                case ActionTypes.CREATE:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_Create;
                    this.InfoBarContent = Resources.Resource.infoManagePage_Create;
                    break;
                case ActionTypes.CREATEFOLDER:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_CreateFolder;
                    this.InfoBarContent = Resources.Resource.infoManagePage_CreateFolder;
                    break;
                case ActionTypes.UPDATE:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_Update;
                    this.InfoBarContent = Resources.Resource.infoManagePage_Update;
                    break;
                case ActionTypes.COPY:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_Copy;
                    this.InfoBarContent = Resources.Resource.infoManagePage_Copy;
                    break;
                case ActionTypes.GET:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_GetMetaData;
                    this.InfoBarContent = Resources.Resource.infoManagePage_GetMetaData;
                    break;
                case ActionTypes.DELETE:
                    this.TitleBarContent = Resources.Resource.labelManagePageTitle_Delete;
                    this.InfoBarContent = Resources.Resource.infoManagePage_Delete;
                    break;
            }
        }

        /// <summary>
        /// The list view is removed before being re-added to row 2 because WPF throws when a visual
        /// that already has a parent is added again, and InitializePageContent can run more than
        /// once.
        /// </summary>
        private void InitPageLayout()
        {
            if (this.grdMain.Children.Contains(_lstItemsView))
            {
                this.grdMain.Children.Remove(_lstItemsView);
            }
            Grid.SetRow(_lstItemsView, 2);
            this.grdMain.Children.Add(_lstItemsView);
        }

        /// <summary>
        /// Rebuilds rows from the collection of the definition's action; row i always carries index
        /// i in its hidden column and _list gains the same entry at position i.
        /// </summary>
        private void PopulateListViewItems()
        {
            #region Remove All Rows From View and Clear The List
            // remove all records from the listview - this will reinitialize the content with information
            _lstItemsView.RemoveAllRows();
            _list.Clear();
            #endregion

            switch (_listItemWizardDefinition.SelectedAction)
            {
                case ActionTypes.CREATE:
                    if (this.EventItem.CreateColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.CreateColl.Count; i++)
                        {
                            AddCreateItem(i);
                        }
                    }
                    break;

                case ActionTypes.CREATEFOLDER:
                    if (this.EventItem.CreateFolderColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.CreateFolderColl.Count; i++)
                        {
                            AddCreateFolderItem(i);
                        }
                    }
                    break;

                case ActionTypes.UPDATE:
                    if (this.EventItem.UpdateColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.UpdateColl.Count; i++)
                        {
                            AddUpdateItem(i);
                        }
                    }
                    break;

                case ActionTypes.COPY:
                    if (this.EventItem.CopyColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.CopyColl.Count; i++)
                        {
                            AddCopyItem(i);
                        }
                    }
                    break;

                case ActionTypes.GET:
                    if (this.EventItem.LoadMetaDataColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.LoadMetaDataColl.Count; i++)
                        {
                            AddLoadMetaDataItem(i);
                        }
                    }
                    break;

                case ActionTypes.DELETE:
                    if (this.EventItem.DeletionColl.Count > 0)
                    {
                        for (int i = 0; i < this.EventItem.DeletionColl.Count; i++)
                        {
                            AddDeletionItem(i);
                        }
                    }
                    break;
            }

            // With at least one row, the selection is cleared and any earlier "requires one value"
            // error is hidden; an empty list keeps whatever error is showing.
            if (!_lstItemsView.Items.Count.Equals(0))
            {
                _lstItemsView.SelectedItems.Clear();
                this.HideK2Error(_lstItemsView);
            }
        }

        /// <summary>
        /// Add (position 0) is always enabled here. Remove all follows whether any rows exist,
        /// while Edit and Remove single need both rows and a current selection: the second check
        /// overrides the first for positions 2 and 4.
        /// </summary>
        private void ToggleRibbonOptions()
        {
            (_listRibbon.Items[0] as K2RibbonItem).IsEnabled = true;

            if (_lstItemsView.Items.Count > 0)
            {
                (_listRibbon.Items[2] as K2RibbonItem).IsEnabled = true;
                (_listRibbon.Items[4] as K2RibbonItem).IsEnabled = true;
                (_listRibbon.Items[6] as K2RibbonItem).IsEnabled = true;
            }
            else
            {
                // no records exist - disable edit, remove single and remove all
                (_listRibbon.Items[2] as K2RibbonItem).IsEnabled = false;
                (_listRibbon.Items[4] as K2RibbonItem).IsEnabled = false;
                (_listRibbon.Items[6] as K2RibbonItem).IsEnabled = false;
            }

            if (!_lstItemsView.SelectedIndex.Equals(-1))
            {
                // edit/remove    
                (_listRibbon.Items[2] as K2RibbonItem).IsEnabled = true;
                (_listRibbon.Items[4] as K2RibbonItem).IsEnabled = true;
            }
            else
            {
                (_listRibbon.Items[2] as K2RibbonItem).IsEnabled = false;
                (_listRibbon.Items[4] as K2RibbonItem).IsEnabled = false;
            }
        }

        /// <summary>
        /// Creates show the entry's ItemTitle as the row text.
        /// </summary>
        private void AddCreateItem(int itemIndex)
        {
            object[] data = new object[2];
            data[0] = this.EventItem.CreateColl[itemIndex].ItemTitle;
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.CreateColl[itemIndex]);
        }

        private void AddCreateFolderItem(int itemIndex)
        {
            object[] data = new object[2];
            data[0] = this.EventItem.CreateFolderColl[itemIndex].FolderName;
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.CreateFolderColl[itemIndex]);
        }

        /// <summary>
        /// UPDATE, COPY and DELETE entries that take their targets from a process field show that
        /// field; the others show their ItemID prefixed by "ID: ".
        /// </summary>
        private void AddUpdateItem(int itemIndex)
        {
            object[] data = new object[2];
            if (this.EventItem.UpdateColl[itemIndex].UsePartOfProcessItems)
            {
                data[0] = this.EventItem.UpdateColl[itemIndex].ProcessField;
            }
            else
            {
                data[0] = FormatItemIDDisplayValue(this.EventItem.UpdateColl[itemIndex].ItemID);
            }
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.UpdateColl[itemIndex]);
        }

        private void AddCopyItem(int itemIndex)
        {
            object[] data = new object[2];
            if (this.EventItem.CopyColl[itemIndex].UsePartOfProcessItems)
            {
                data[0] = this.EventItem.CopyColl[itemIndex].ProcessField;
            }
            else
            {
                data[0] = FormatItemIDDisplayValue(this.EventItem.CopyColl[itemIndex].ItemID);
            }
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.CopyColl[itemIndex]);
        }

        /// <summary>
        /// Metadata loads always show the ID form, as they have no process-field option.
        /// </summary>
        private void AddLoadMetaDataItem(int itemIndex)
        {
            object[] data = new object[2];
            data[0] = FormatItemIDDisplayValue(this.EventItem.LoadMetaDataColl[itemIndex].ItemID);
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.LoadMetaDataColl[itemIndex]);
        }

        private void AddDeletionItem(int itemIndex)
        {
            object[] data = new object[2];
            if (this.EventItem.DeletionColl[itemIndex].UsePartOfProcessItems)
            {
                data[0] = this.EventItem.DeletionColl[itemIndex].ProcessField;
            }
            else
            {
                data[0] = FormatItemIDDisplayValue(this.EventItem.DeletionColl[itemIndex].ItemID);
            }
            data[1] = itemIndex.ToString();

            _lstItemsView.AddRow(data);
            _list.Add(this.EventItem.DeletionColl[itemIndex]);
        }

        /// <summary>
        /// Removes by collection index using _state, so callers must pass indexes taken from the
        /// hidden column and, for several, in descending order.
        /// </summary>
        private void RemoveSelectedItem(int selectedIndex)
        {
            switch (_state)
            {

                case ActionTypes.CREATE:
                    this.EventItem.CreateColl.Remove(this.EventItem.CreateColl[selectedIndex]);
                    break;

                case ActionTypes.CREATEFOLDER:
                    this.EventItem.CreateFolderColl.Remove(this.EventItem.CreateFolderColl[selectedIndex]);
                    break;

                case ActionTypes.UPDATE:
                    this.EventItem.UpdateColl.Remove(this.EventItem.UpdateColl[selectedIndex]);
                    break;

                case ActionTypes.COPY:
                    this.EventItem.CopyColl.Remove(this.EventItem.CopyColl[selectedIndex]);
                    break;

                case ActionTypes.GET:
                    this.EventItem.LoadMetaDataColl.Remove(this.EventItem.LoadMetaDataColl[selectedIndex]);
                    break;

                case ActionTypes.DELETE:
                    this.EventItem.DeletionColl.Remove(this.EventItem.DeletionColl[selectedIndex]);
                    break;
            }
        }

        /// <summary>
        /// Does nothing without a selection. The modal works on a Clone of the stored entry placed
        /// in CurrentItem, with SelectedItemID set to the entry's index so the stored result can be
        /// matched back to it.
        /// </summary>
        private void EditListViewItem()
        {
            if (!_lstItemsView.SelectedIndex.Equals(-1))
            {
                DataRowView drv = (DataRowView)_lstItemsView.Items[_lstItemsView.SelectedIndex];
                _modalCanceled = false;

                _listItemWizardDefinition.SelectedItemID = int.Parse(drv[1].ToString());

                switch (_state)
                {
                    case ActionTypes.CREATE:
                        // The clone is given the original entry's ParentContainer so it resolves
                        // against the same container as the stored entry.
                        _listItemWizardDefinition.CurrentItem = this.EventItem.CreateColl[_listItemWizardDefinition.SelectedItemID].Clone<Design.SharePoint.ListItems.CreateItem>();
                        (_listItemWizardDefinition.CurrentItem as CreateItem).ParentContainer = this.EventItem.CreateColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;
                        _modal = GetSettingsAndMetaDataModal();
                        break;
                    case ActionTypes.CREATEFOLDER:
                        _listItemWizardDefinition.CurrentItem = this.EventItem.CreateFolderColl[_listItemWizardDefinition.SelectedItemID].Clone<Design.SharePoint.ListItems.CreateFolderItem>();
                        (_listItemWizardDefinition.CurrentItem as Design.SharePoint.ListItems.CreateFolderItem).ParentContainer = this.EventItem.CreateFolderColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;
                        _modal = GetCreateFolderModal();
                        break;
                    case ActionTypes.UPDATE:
                        _listItemWizardDefinition.CurrentItem = this.EventItem.UpdateColl[_listItemWizardDefinition.SelectedItemID].Clone<UpdateItem>();
                        (_listItemWizardDefinition.CurrentItem as UpdateItem).ParentContainer = this.EventItem.UpdateColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;

                        // The entry's UsePartOfProcessItems flag picks both the modal and
                        // SubActionType, so an entry created through the process-field path
                        // reopens on that path.
                        if (this.EventItem.UpdateColl[_listItemWizardDefinition.SelectedItemID].UsePartOfProcessItems)
                        {
                            _modal = GetProcessFieldAndMetaDataModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                        }
                        else
                        {
                            _modal = GetSettingsAndMetaDataModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.Settings;
                        }
                        break;
                    case ActionTypes.COPY:
                        _listItemWizardDefinition.CurrentItem = this.EventItem.CopyColl[_listItemWizardDefinition.SelectedItemID].Clone<Design.SharePoint.ListItems.CopyItem>();
                        (_listItemWizardDefinition.CurrentItem as Design.SharePoint.ListItems.CopyItem).ParentContainer = this.EventItem.CopyColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;

                        if (this.EventItem.CopyColl[_listItemWizardDefinition.SelectedItemID].UsePartOfProcessItems)
                        {
                            _modal = GetProcessFieldAndSettingsModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                        }
                        else
                        {
                            _modal = GetSettingsAndSettingsModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.Settings;
                        }
                        break;
                    case ActionTypes.GET:
                        _listItemWizardDefinition.CurrentItem = this.EventItem.LoadMetaDataColl[_listItemWizardDefinition.SelectedItemID].Clone<LoadMetaDataItem>();
                        (_listItemWizardDefinition.CurrentItem as LoadMetaDataItem).ParentContainer = this.EventItem.LoadMetaDataColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;
                        _modal = GetSettingsAndMetaDataModal();
                        break;
                    case ActionTypes.DELETE:
                        _listItemWizardDefinition.CurrentItem = this.EventItem.DeletionColl[_listItemWizardDefinition.SelectedItemID].Clone<DeletionItem>();
                        (_listItemWizardDefinition.CurrentItem as DeletionItem).ParentContainer = this.EventItem.DeletionColl[_listItemWizardDefinition.SelectedItemID].ParentContainer;
                        if (this.EventItem.DeletionColl[_listItemWizardDefinition.SelectedItemID].UsePartOfProcessItems)
                        {
                            _modal = GetProcessFieldModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                        }
                        else
                        {
                            _modal = GetSettingsModal();
                            _listItemWizardDefinition.SubActionType = SubActionTypes.Settings;
                        }
                        break;
                }

                // Unlike the add paths, the OK button is not shown explicitly here.
                _modal.SetTitle(Resources.Resource.ListItemsDisplayName);
                _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
                _modal.Show();
            }
        }

        /// <summary>
        /// Each builder creates its pages, gives them the shared PropertyWizard and gets a window
        /// of 560 by 380 from ShowModalWindow with the host handle and help service; callers then
        /// attach handlers and call Show. This one pairs a SettingsPage with a MetaDataPage that
        /// also receives this page.
        /// </summary>
        private IModalWindow GetSettingsAndMetaDataModal()
        {
            IModalWindow window = null;

            SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, true, false);
            MetaDataPage metadataPage = new MetaDataPage(this.Event, this.WizardData, this);
            settingsPage.PropertyWizard = this.PropertyWizard;
            metadataPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, metadataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            // The WPF window behind the modal is passed to the page as its parent for dialogs it
            // raises.
            settingsPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// Walks outward from context until it finds a T: an ExecutableItem climbs to its Parent, a
        /// PersistableObject first jumps to its enclosing ExecutableItem and recurses, and only if
        /// there is none asks for an enclosing T directly. Null input or any other type returns
        /// null.
        /// </summary>
        private T FindContainer<T>(object context) where T : class
        {
            if (context == null) { return null; }
            if (context is T) { return context as T; }
            if (context is ExecutableItem)
            {
                return FindContainer<T>((context as ExecutableItem).Parent);
            }

            if (context is PersistableObject)
            {
                ExecutableItem item = (context as PersistableObject).FindContainerOfType<ExecutableItem>();
                if (item != null)
                {
                    return FindContainer<T>(item);
                }
                return (context as PersistableObject).FindContainerOfType<T>();
            }
            return null;
        }

        /// <summary>
        /// A single CreateFolderPage, used for the CREATEFOLDER action on both add and edit.
        /// </summary>
        private IModalWindow GetCreateFolderModal()
        {
            IModalWindow window = null;

            CreateFolderPage folderPage = new CreateFolderPage(this.Event, this.WizardData);
            folderPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { folderPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            folderPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// Process-field page followed by the metadata page, used for UPDATE entries on the
        /// process-field path.
        /// </summary>
        private IModalWindow GetProcessFieldAndMetaDataModal()
        {
            IModalWindow window = null;

            ProcessFieldPage processfieldPage = new ProcessFieldPage(this.Event, this.WizardData);
            MetaDataPage metadataPage = new MetaDataPage(this.Event, this.WizardData, this);
            processfieldPage.PropertyWizard = this.PropertyWizard;
            metadataPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processfieldPage, metadataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            processfieldPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// Process-field page followed by a SettingsPage; both pages get the window as parent. Used
        /// for COPY entries on the process-field path.
        /// </summary>
        private IModalWindow GetProcessFieldAndSettingsModal()
        {
            IModalWindow window = null;

            ProcessFieldPage processfieldPage = new ProcessFieldPage(this.Event, this.WizardData);
            SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, false, true);
            processfieldPage.PropertyWizard = this.PropertyWizard;
            settingsPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processfieldPage, settingsPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            processfieldPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;
            settingsPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// Two SettingsPage instances created with different flags, used for COPY entries on the
        /// settings path; both get the window as parent.
        /// </summary>
        private IModalWindow GetSettingsAndSettingsModal()
        {
            IModalWindow window = null;

            SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, false, false);
            SettingsPage settingsPage2 = new SettingsPage(this.Event, this.WizardData, false, true);
            settingsPage.PropertyWizard = this.PropertyWizard;
            settingsPage2.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, settingsPage2 }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            settingsPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;
            settingsPage2.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// A single process-field page, used for DELETE entries on the process-field path.
        /// </summary>
        private IModalWindow GetProcessFieldModal()
        {
            IModalWindow window = null;

            ProcessFieldPage processfieldPage = new ProcessFieldPage(this.Event, this.WizardData);
            processfieldPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processfieldPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            processfieldPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// A single SettingsPage, used for DELETE entries on the settings path.
        /// </summary>
        private IModalWindow GetSettingsModal()
        {
            IModalWindow window = null;

            SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, false, false);
            settingsPage.PropertyWizard = this.PropertyWizard;

            window = WizardHost.ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
            settingsPage.ControlParentWindow = (System.Windows.Window)window.AvalonWindowObject;

            return window;
        }

        /// <summary>
        /// Builds "ID: " followed by the parts of selectedField in the scratch field, e.g. an ID
        /// field with one part X yields the parts "ID: " and X. A Clone is returned so each row
        /// holds its own field rather than the scratch instance that the next call clears.
        /// </summary>
        private K2Field FormatItemIDDisplayValue(K2Field selectedField)
        {
            _tmpK2Field.Parts.Clear();
            _tmpK2Field.Parts.Add(new Design.ValueTypePart("ID: "));
            _tmpK2Field.Parts.AddRange(selectedField.Parts.ToArray());

            return _tmpK2Field.Clone<K2Field>();
        }
        #endregion

        /// <summary>
        /// Replaces any earlier sort with one on the stored column and direction, then refreshes
        /// the view so existing rows are reordered.
        /// </summary>
        private void SetListViewSorting()
        {
            this._lstItemsView.Items.SortDescriptions.Clear();
            this._lstItemsView.Items.SortDescriptions.Add(new SortDescription(this._sortColumnName, this._sortDirection));
            this._lstItemsView.Items.Refresh();
        }
    }
}
