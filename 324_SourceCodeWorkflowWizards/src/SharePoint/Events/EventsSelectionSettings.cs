using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
    /// <summary>
    /// Interaction logic for EventsSelectionSettings.xaml
    /// </summary>
    public partial class EventsSelectionSettings : WizardPage
    {
        #region Private Members

        private PropertyWizard _propertyWizard;

        private EventsPropertyWizardDefinition PropertyWizardDefinition
        {
            get
            {
                return DataObject as EventsPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// A reference to the PropertyWizard's container object.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                // The host Wizard, when present, always wins and is cached. The field is used only
                // when the page is detached, for example after a setter assignment, and the
                // property throws when neither is set.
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
            set { _propertyWizard = value; }
        }

        private WizardData _wizardData;
        /// <summary>
        /// The wizard data
        /// </summary>
        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        private ResManager _resMngr;
        /// <summary>
        /// A reference to the resource manager.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// A reference to the Current UI Culture property.
        /// </summary>
        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        private DataSet _eventsDS = new DataSet("EventsDS");
        /// <summary>
        /// Sorting uses the Path of the clicked column's binding. This initial name only decides
        /// whether the first click on a column toggles or starts ascending.
        /// </summary>
        private string _sortColumnName = "name";
        private bool _newItem;
        private DataTable _eventsDT;
        private ListSortDirection _sortDirection;
        private K2Ribbon _k2Ribbon;
        private K2RibbonItem _additem;
        private K2RibbonItem _editItem;
        private K2RibbonItem _removeItem;
        private K2RibbonItem _removeAllItem;
        private IModalWindow _modalWindow;

        private ConnectionSettingsPage _connectionSettingsPage;
        private EventsSelectionPage _eventsSelectionPage;
        private MetaDataSettingsPage _metaDataSettingsPage;

        private SPEventItems _tempEvents;

        /// <summary>
        /// Gets or sets the list of temp Events selected for the event wizard.
        /// </summary>
        /// <value>The levels of Events.</value>
        public SPEventItems TempEvents
        {
            get
            {
                if (_tempEvents == null)
                {
                    _tempEvents = new SPEventItems(PropertyWizardDefinition);
                }
                return _tempEvents;
            }
            set { _tempEvents = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the page.
        /// </summary>
        /// <param name="obj">The PersistableContainerObject</param>
        /// <param name="wizardData">The wizardData</param>
        public EventsSelectionSettings(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "03007";
            _wizardData = wizardData;

            //Gets called before mouse up
            lvwEvents.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_Click));
        }
        #endregion

        #region Functions
        /// <summary>
        /// Initializes the page context.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializePageContext();
        }
        /// <summary>
        /// Called when the page is activated.
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            ShowEvents();
            return true;
        }
        /// <summary>
        /// Called when the page is deactivated.
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }
        /// <summary>
        /// Called when Finish is clicked on the modal window.
        /// Validates the contents of the page.
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            HideK2Error(lvwEvents);

            // The check counts the grid's rows, not TempEvents, and ShowEvents keeps the two in
            // step.
            if (lvwEvents.Items.Count == 0)
            {
                ShowK2Error(lvwEvents, "At least one entry must exist to continue.");
                return false;
            }

            return true;
        }
        private void LoadData()
        {
            // TempEvents holds clones of the definition's events, so the grid works on copies and
            // the definition is left unchanged by this page.
            TempEvents.Clear();

            foreach (SPEventItem spei in PropertyWizardDefinition.SharePointEvents)
            {
                TempEvents.Add(spei.Clone());
            }

            ShowEvents();
            HideK2Error(lvwEvents);
        }
        private void SaveData()
        {
        }
        internal void ShowEvents()
        {
            //Setup the header columns
            SetupHeaders(_eventsDT);

            // With no entries the table has just been cleared, so the grid empties. The Remove All
            // state is then left to SetRibbonButtons.
            if (TempEvents.Count > 0)
            {
                BuildEventsDataSet();
                lvwEvents.DataContext = _eventsDS;
                _removeAllItem.IsEnabled = true;
            }
        }
        private void SetupHeaders(DataTable dt)
        {
            // The table is created once and added to the DataSet, then only cleared on later
            // calls. This keeps the table the ListView binds to by name, EventsDT, as the same
            // object.
            if (_eventsDT == null)
            {
                _eventsDT = _eventsDS.Tables.Add("EventsDT");
            }
            else
            {
                _eventsDT.Clear();
            }

            var gv = lvwEvents.View as GridView;
            General.ClearColumns(_eventsDT, gv);

            General.AddColumn(gv, _eventsDT, EventsResources.labelSourceType, "colSourceType", 100);
            General.AddColumn(gv, _eventsDT, EventsResources.labelSource, "colSource", 100);
            General.AddColumn(gv, _eventsDT, EventsResources.labelEvents, "colEvents", 250);
            // Width 0 keeps these columns hidden while their values stay available to the rows.
            General.AddColumn(gv, _eventsDT, EventsResources.txbSPSiteURL, "colSiteURL", 0);
            General.AddColumn(gv, _eventsDT, "", "colEventSource", 0);
        }
        private void BuildEventsDataSet()
        {
            foreach (SPEventItem spEventItem in TempEvents)
            {
                DataRow dr = _eventsDT.NewRow();
                // Column order here must match the AddColumn order in SetupHeaders, because rows
                // are filled by position: 0 source type, 1 source, 2 events, 3 site URL, 4 event
                // source type.
                dr[0] = ResMngr.GetString("label" + spEventItem.EventSourceType, CI);
                dr[1] = GetSourceObject(spEventItem);
                dr[2] = GetSelectedEventsDisplayNames(spEventItem.SelectedEvents);
                dr[3] = spEventItem.SiteURL.DesignTimeValue;
                // The raw enum name is stored in a zero-width column so that EditItem can parse it
                // back with Enum.Parse. The text must stay the ToString form of K2SPObjectType.
                dr[4] = spEventItem.EventSourceType.ToString();
                _eventsDT.Rows.Add(dr);
            }
        }
        private void InitializePageContext()
        {
            InitializeResources();
            LoadData();
        }
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);

            lvwEvents.Loaded += lvwEvents_Loaded;
            lvwEvents.MouseDoubleClick += lvwEvents_MouseDoubleClick;
            lvwEvents.SelectionChanged += lvwEvents_SelectionChanged;

            SetupRibbon();
        }
        private void RunMiniWizard(K2SPObjectType eventSourceType)
        {
            HideK2Error(lvwEvents);

            //If this is the only event then populate it, else all the mini wizard pages would be empty.
            if (PropertyWizardDefinition.CurrentItem == null && TempEvents.Count == 0)
            {
                PropertyWizardDefinition.CurrentItem = new SPEventItem(PropertyWizardDefinition).Clone();
            }
            else if (TempEvents.Count > 0 && _newItem) //Else if this is the second event, create a new current event. If it gets cancelled
                //We don't want to cancel the first item which orientates around the index.
            {
                // Each added entry gets its own fresh item, so cancelling the dialog discards only
                // that new item and never touches an existing entry's clone.
                PropertyWizardDefinition.CurrentItem = new SPEventItem(PropertyWizardDefinition).Clone();
            }

            //Set the content type
            PropertyWizardDefinition.CurrentItem.EventSourceType = eventSourceType;

            //Setup the mini wizards
            IWizardPage[] miniWizardPages = SetupMiniWizardPages(PropertyWizardDefinition.CurrentItem);

            //Start the modal window which will host the mini wizard's pages
            _modalWindow = 
                PropertyWizard.Host.ShowModalWindow(miniWizardPages, new System.Drawing.Size(Convert.ToInt16(ActualWidth), Convert.ToInt16(ActualHeight)), false);
            _modalWindow.SetTitle(EventsResources.labelMiniWizardTitle);
            _modalWindow.NextClicked += _modalWindow_NextClicked;
            _modalWindow.BackClicked += _modalWindow_BackClicked;
            _modalWindow.FinishClicked += _modalWindow_FinishClicked;

            // Dialog changes run in an undo transaction on the current process, so a cancel can
            // roll them back.
            _modalWindow.EnabledUndoTransaction(WizardData.CurrentProcess);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Back);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Next);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
            _modalWindow.DisableButton(ModalWindowButtonTypes.Back);
            _modalWindow.EnableStandardWizardBehaviour();
            _modalWindow.Show();

            //Retrieve the metadata, if it is a "new" fresh metadata then it needs to be cloned as
            //it has a reference of k2field to pcobj.  If it is a "new" it has a parent indicating that
            //it has been processed, so it needs to be cloned to get rid of the parent.
            PropertyWizardDefinition.CurrentItem.MetaData = _metaDataSettingsPage.MetaData.Clone();
        }
        private IWizardPage[] SetupMiniWizardPages(SPEventItem spEventItem)
        {
            //Instantiate mini wizard pages and set their property wizard(Host Modal Window)
            _connectionSettingsPage = new ConnectionSettingsPage(PropertyWizardDefinition, _wizardData);
            _connectionSettingsPage.PropertyWizard = PropertyWizard;

            _eventsSelectionPage = new EventsSelectionPage(PropertyWizardDefinition, _wizardData);
            _eventsSelectionPage.PropertyWizard = PropertyWizard;

            _metaDataSettingsPage = new MetaDataSettingsPage(PropertyWizardDefinition, _wizardData);
            _metaDataSettingsPage.PropertyWizard = PropertyWizard;

            InitializeMetaDataPage();

            return new IWizardPage[] { _connectionSettingsPage, _eventsSelectionPage, _metaDataSettingsPage };
        }
        private void SetupRibbon()
        {
            _k2Ribbon = new K2Ribbon();

            string strImageURL = string.Empty;

            // Add
            _additem = new K2RibbonItem();
            _additem.SetContent(EventsResources.labelAdd, Shared.GetIcon(SPSharedResources.Add));
            _additem.Click += AddNewEvent_Click;
            _additem.SetContextMenu(SetupDropMenu());
            _k2Ribbon.Items.Add(_additem);

            // Seperator
            K2RibbonSeperator seperator = new K2RibbonSeperator();
            _k2Ribbon.Items.Add(seperator);

            // Edit
            _editItem = new K2RibbonItem();
            _editItem.SetContent(EventsResources.labelEdit, Shared.GetIcon(SPSharedResources.Edit));
            _editItem.Click += EditEvent_Click;
            _k2Ribbon.Items.Add(_editItem);

            // Seperator
            seperator = new K2RibbonSeperator();
            _k2Ribbon.Items.Add(seperator);

            // Remove
            _removeItem = new K2RibbonItem();
            _removeItem.SetContent(EventsResources.labelRemove, Shared.GetIcon(SPSharedResources.Delete));
            _removeItem.Click += RemoveEvent_Click;
            _k2Ribbon.Items.Add(_removeItem);

            // Seperator
            seperator = new K2RibbonSeperator();
            _k2Ribbon.Items.Add(seperator);

            // Remove All
            _removeAllItem = new K2RibbonItem();
            _removeAllItem.SetContent(EventsResources.labelRemoveAll, Shared.GetIcon(SPSharedResources.DeleteAll));
            _removeAllItem.Click += RemoveAllEvent_Click;
            _k2Ribbon.Items.Add(_removeAllItem);

            EventsRibbon.Children.Add(_k2Ribbon);
        }
        /// <summary>
        /// Set up the drop down menu for the CALRELIO Ribbon button Add.
        /// </summary>
        /// <returns></returns>
        private ContextMenu SetupDropMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItemListView = new MenuItem();
            menuItemListView.Header = EventsResources.labelEventsForLists;
            menuItemListView.Click += mnuLists_Click;
            contextMenu.Items.Add(menuItemListView);

            menuItemListView = new MenuItem();
            menuItemListView.Header = EventsResources.labelEventsForListItems;
            menuItemListView.Click += mnuListItems_Click;
            contextMenu.Items.Add(menuItemListView);

            return contextMenu;
        }
        private void ConfigureSPEventsCollection()
        {
            // A first entry is always appended, even when it came from an edit, because there is
            // nothing at any index to replace. Otherwise _newItem, set by the add menus and
            // cleared by EditItem, decides between appending and replacing.
            if (TempEvents.Count == 0 || _newItem)
            {
                TempEvents.Add(PropertyWizardDefinition.CurrentItem.Clone());
            }
            else
            {
                // Edits replace the entry whose DataTable row is selected in the grid. Table rows
                // are built in TempEvents order, so the row's table index is the TempEvents index
                // even after a header sort.
                TempEvents[GetSelectedEventIndex()] = PropertyWizardDefinition.CurrentItem.Clone();
            }
            ShowEvents();
        }
        private void EditItem()
        {
            _newItem = false;
            if (!lvwEvents.SelectedIndex.Equals(-1))
            {
                // The row is read back through the view, so its column 4 always matches the
                // visible row. TempEvents is read below by the row's table index, which matches
                // the TempEvents order.
                DataRow dr = ((DataRowView)lvwEvents.Items[lvwEvents.SelectedIndex]).Row;
                // Using the PropertyWizardDefinition which is the parent of the loaded events.
                // This way the reference in the loaded event can be used to change the loaded event settings.
                // This is needed in cases where the loaded events change settings in the property wizard page lvwEvents_MouseDoubleClick.
                PropertyWizardDefinition.CurrentItem = TempEvents[_eventsDT.Rows.IndexOf(dr)].Clone();

                // If the event type is a list item then use the action type of 
                // List Item, otherwise use the action type of List.
                if (PropertyWizardDefinition.CurrentItem.EventSourceType == K2SPObjectType.ListItem)
                {
                    PropertyWizardDefinition.ActionType = ActionTypes.Item;
                } else
                {
                    PropertyWizardDefinition.ActionType = ActionTypes.List;
                }
                
                K2SPObjectType eventSourceType = (K2SPObjectType)Enum.Parse(typeof(K2SPObjectType), dr[4].ToString());
                RunMiniWizard(eventSourceType);
            }
        }
        private int GetSelectedEventIndex()
        {
            DataRow dr = ((DataRowView)lvwEvents.Items[lvwEvents.SelectedIndex]).Row;
            return _eventsDT.Rows.IndexOf(dr);
        }
        private object GetSelectedEventsDisplayNames(string events)
        {
            // Event names are a comma-separated list. Each is trimmed and looked up as "label" +
            // name in the resources, so a name with no resource entry shows whatever ResManager
            // returns for a missing key.
            string[] strEvents = events.Split(new[] { ',' });
            string strDisplayNames = "";

            foreach (string s in strEvents)
            {
                strDisplayNames += ResMngr.GetString("label" + s.Trim(), CI) + ", ";
            }

            // Strips the trailing ", " added after the last name. For "A, B" the loop builds
            // "labelA-text, labelB-text, " and two characters are removed. An empty events string
            // still yields one lookup, so the length is at least 2 before the cut.
            return strDisplayNames.Substring(0, strDisplayNames.Length - 2);
        }
        private object GetSourceObject(SPEventItem spEventItem)
        {
            if (spEventItem.EventSourceType == K2SPObjectType.Content)
            {
                return spEventItem.ContentType.DesignTimeValue;
            }
            return spEventItem.List.DesignTimeValue;
        }
        /// <summary>
        /// Enables/disables the actions available for a user to take in the ribbon.
        /// </summary>
        private void SetRibbonButtons()
        {
            // Edit and Remove are disabled and the selection is cleared after every change, so
            // neither can act on a stale index until a row is selected again.
            _editItem.IsEnabled = false;
            // Bug #68025 where you could delete the event after adding and not saving!
            _removeItem.IsEnabled = false;
            lvwEvents.SelectedIndex = -1;

            if (TempEvents.Count == 0)
            {
                _removeAllItem.IsEnabled = false;
            }
            else
            {
                _removeAllItem.IsEnabled = true;
            }
        }
        private void InitializeMetaDataPage()
        {
            // Passes the raw field rather than the PropertyWizard property, so it receives null
            // when the host Wizard was never cached here.
            EventsCommon common = new EventsCommon(PropertyWizardDefinition, WizardData, _propertyWizard);
            common.InitializeMetaDataPage(_metaDataSettingsPage);
        }
        private void HoldMetaDataSettings()
        {
            if (_metaDataSettingsPage != null)
            {
                _metaDataSettingsPage.SaveOnMoveBack();
            }
        }
        private void SetListViewSorting()
        {
            //Clear the SortDescriptions collection so only one column is sorted at a time
            lvwEvents.Items.SortDescriptions.Clear();
            lvwEvents.Items.SortDescriptions.Add(new SortDescription(_sortColumnName, _sortDirection));
            lvwEvents.Items.Refresh();
        }
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is GridViewColumnHeader)
            {
                if ((e.OriginalSource as GridViewColumnHeader).Column != null)
                {
                    //For some reason if two of the same bindings are added, a sort equals comparison doesn't work due to different references.
                    string strColumnName = ((((e.OriginalSource as GridViewColumnHeader).Column).DisplayMemberBinding as System.Windows.Data.Binding).Path.Path);
                    // A second click on the same column flips the direction, and a click on a new
                    // column always starts ascending.
                    if (strColumnName.Equals(_sortColumnName))
                    {
                        if (_sortDirection == ListSortDirection.Ascending)
                        {
                            _sortDirection = ListSortDirection.Descending;
                        }
                        else
                        {
                            _sortDirection = ListSortDirection.Ascending;
                        }
                    }
                    else
                    {
                        _sortColumnName = strColumnName;
                        _sortDirection = ListSortDirection.Ascending;
                    }
                    SetListViewSorting();
                }
            }
        }
        private void mnuWebs_Click(object sender, RoutedEventArgs e)
        {
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.Web;
            RunMiniWizard(K2SPObjectType.Web);
        }
        private void mnuLists_Click(object sender, RoutedEventArgs e)
        {
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.List;
            RunMiniWizard(K2SPObjectType.List);
        }
        private void mnuListItems_Click(object sender, RoutedEventArgs e)
        {
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.Item;
            RunMiniWizard(K2SPObjectType.ListItem);
        }
        private void mnuDocuments_Click(object sender, RoutedEventArgs e)
        {
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.Document;
            RunMiniWizard(K2SPObjectType.Document);
        }
        private void mnuCTypes_Click(object sender, RoutedEventArgs e)
        {
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.ContentType;
            RunMiniWizard(K2SPObjectType.Content);
        }
        private void AddNewEvent_Click(object sender, RoutedEventArgs e)
        {
            //Show list events selection by default
            _newItem = true;
            PropertyWizardDefinition.ActionType = ActionTypes.Item;
            RunMiniWizard(K2SPObjectType.ListItem);
        }
        private void EditEvent_Click(object sender, RoutedEventArgs e)
        {
            EditItem();
            SetRibbonButtons();
        }
        private void RemoveEvent_Click(object sender, RoutedEventArgs e)
        {
            if (WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, EventsResources.confirmationTitle, EventsResources.labelConfirmDeleteItem,
                new[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) == ModalWindowButtonTypes.Yes)
            {
                // Removes the entry whose DataTable row is selected in the grid, which matches
                // the TempEvents position even when sorted. With no selection the index is -1 and
                // the grid's indexer is reached with it; the Remove button is normally disabled
                // then by SetRibbonButtons.
                TempEvents.Remove(TempEvents[GetSelectedEventIndex()]);
                PropertyWizardDefinition.CurrentItem = null;
                ShowEvents();
                SetRibbonButtons();
            }
        }
        private void RemoveAllEvent_Click(object sender, RoutedEventArgs e)
        {
            if (WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, EventsResources.confirmationTitle, EventsResources.labelConfirmDeleteItem,
                new[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) == ModalWindowButtonTypes.Yes)
            {
                TempEvents.Clear();
                ShowEvents();
                SetRibbonButtons();
            }
        }
        private void lvwEvents_Loaded(object sender, RoutedEventArgs e)
        {
            SetRibbonButtons();
        }
        /// <summary>
        /// This event opens the edit dialog to the same page no matter the type.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvwEvents_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Shared.IsListViewItemSelected(e))
            {
                EditItem();
            }
        }
        private void lvwEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bug #68025 where you could delete the event after adding and not saving!
            if (lvwEvents.SelectedIndex > -1)
            {
                _removeItem.IsEnabled = true;
                _editItem.IsEnabled = true;
            }
        }
        private void _modalWindow_NextClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Finish becomes available only after the events page has a non-empty selection, and
            // Next is then disabled because the metadata page is the last step.
            if (_modalWindow.CurrentPage is EventsSelectionPage &&
                (_modalWindow.CurrentPage as EventsSelectionPage).Events != string.Empty)
            {
                //Pass Events to Status page
                InitializeMetaDataPage();
                _modalWindow.DisableButton(ModalWindowButtonTypes.Next);
                _modalWindow.EnableButton(ModalWindowButtonTypes.Finish);
            }
            if (_modalWindow.CurrentPage is ConnectionSettingsPage)
            {
                _modalWindow.EnableButton(ModalWindowButtonTypes.Back);
            }
        }
        private void _modalWindow_BackClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _modalWindow.EnableButton(ModalWindowButtonTypes.Next);

            // Metadata edits are saved before leaving the metadata page, so going Back does not
            // lose them.
            if (_modalWindow.CurrentPage is MetaDataSettingsPage)
            {
                HoldMetaDataSettings();
            }

            if (_modalWindow.CurrentPage is EventsSelectionPage)
            {
                _modalWindow.DisableButton(ModalWindowButtonTypes.Back);
            }
        }
        private void _modalWindow_FinishClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            ConfigureSPEventsCollection();
        }
        #endregion
        #region Disposable
        /// <summary>
        /// Disposes all used properties.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (lvwEvents != null)
                {
                    lvwEvents.Loaded -= lvwEvents_Loaded;
                    lvwEvents.MouseDoubleClick -= lvwEvents_MouseDoubleClick;
                    lvwEvents.SelectionChanged -= lvwEvents_SelectionChanged;
                    lvwEvents = null;
                }
                if (_modalWindow != null)
                {
                    _modalWindow.NextClicked -= _modalWindow_NextClicked;
                    _modalWindow.BackClicked -= _modalWindow_BackClicked;
                    _modalWindow.FinishClicked -= _modalWindow_FinishClicked;
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }
                if (_additem != null)
                {
                    _additem.Click -= AddNewEvent_Click;
                    _additem.Dispose();
                    _additem = null;
                }
                if (_editItem != null)
                {
                    _editItem.Click -= EditEvent_Click;
                    _editItem.Dispose();
                    _editItem = null;
                }
                if (_removeItem != null)
                {
                    _removeItem.Click -= RemoveEvent_Click;
                    _removeItem.Dispose();
                    _removeItem = null;
                }
                if (_removeAllItem != null)
                {
                    _removeAllItem.Click -= RemoveAllEvent_Click;
                    _removeAllItem.Dispose();
                    _removeAllItem = null;
                }

                // Dispose mini wizard pages.
                if (_connectionSettingsPage != null) { _connectionSettingsPage.Dispose(); }
                if (_eventsSelectionPage != null) { _eventsSelectionPage.Dispose(); }
                if (_metaDataSettingsPage != null) { _metaDataSettingsPage.Dispose(); }

                // The DataSet is disposed before the table it owns, and both fields are cleared
                // below whether or not the method is disposing.
                if (_eventsDS != null) { _eventsDS.Dispose(); }
                if (_eventsDT != null) { _eventsDT.Dispose(); }
                if (_tempEvents != null)
                {
                    _tempEvents.Clear();
                    _tempEvents.Dispose();
                }
                if (_resMngr != null) { _resMngr.Dispose(); }
                EventsRibbon = null;
                pageEventsSelectionSettings = null;
                grdEvents = null;
                gridMain = null;
            }
            _connectionSettingsPage = null;
            _eventsSelectionPage = null;
            _metaDataSettingsPage = null;
            _eventsDS = null;
            _eventsDT = null;
            _tempEvents = null;
            _wizardData = null;
            _propertyWizard = null;
            _resMngr = null;
            _k2Ribbon = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
