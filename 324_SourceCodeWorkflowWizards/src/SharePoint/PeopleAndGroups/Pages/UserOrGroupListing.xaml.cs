/*
 * Lists the users and groups that a user-management workflow event assigns to SharePoint
 * locations, and lets the designer add, edit and remove them through modal mini-wizards. On
 * activation the page reads EventItem.SharePointPeopleAndGroupsItemCollection and flattens each
 * item and its users into rows of one DataTable. That DataSet becomes the list view's DataContext,
 * and every row carries its owning item's InternalID in column 7 so that a selected row can be
 * traced back to its item. Ribbon and menu clicks either create a new item or clone the selected
 * one, then open one of three page sequences in a modal window. After the window is shown, the
 * shared flags _bIsNewItem and _bModalWindowContinue, set by the click handler and by MyOK or
 * MyCancel, decide whether the item is merged into the collection and the rows rebuilt.
 */
using System;
using System.Globalization;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing.Imaging;
    using System.Resources;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.SharePoint;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Interaction logic for UserOrGroupListing.xaml
    /// </summary>
    public partial class UserOrGroupListing : WizardPage
    {
        #region Members

        /// <summary>
        /// Created on first use by the ResourceManager property; disposed and set to null in
        /// Dispose, so a later access builds a new one.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        /// <summary>
        /// The item being added or edited. The click handlers set it, the mini-wizard pages receive
        /// it, and MyOK appends it to the collection when _bIsNewItem is true.
        /// </summary>
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private IModalWindow _modalWindow;
        /// <summary>
        /// True for the Assign handlers and false for Edit. MyOK only appends the current item when
        /// this is true; edits are merged afterwards by UpdateCollection.
        /// </summary>
        private bool _bIsNewItem;
        /// <summary>
        /// Reset to false just before each modal window is shown. MyOK sets it to true and MyCancel
        /// sets it to false. The mini-wizard methods read it afterwards to choose between merging
        /// the item and only unlocking it.
        /// </summary>
        private bool _bModalWindowContinue;
        /// <summary>
        /// Built once by CreatePeopleAndGroupsContext and reused. ConfigureItemCollection clears
        /// its rows before every refill so that rows are not duplicated.
        /// </summary>
        private DataSet _peopleAndGroupsContext;
        /// <summary>
        /// The single table "PeopleAndGroupsTable". Code here addresses its columns by position: 0
        /// source, 1 login, 2 site, 3 list, 4 folder, 5 list item, 6 group, 7 InternalID.
        /// </summary>
        private DataTable _peopleAndGroupsTable;
        /// <summary>
        /// The row currently being filled. CreateSharePointItemRow writes through this field rather
        /// than through its parameter, so it must point at the row under construction.
        /// </summary>
        private DataRow _peopleAndGroupsRow;
        /// <summary>
        /// Built on the first Loaded event. Its non-null value stops later Loaded events from
        /// adding a second ribbon.
        /// </summary>
        private K2Ribbon _k2Ribbon;
        /// <summary>
        /// Reused for each ribbon button while the ribbon is built. Afterwards it refers to the
        /// last button created.
        /// </summary>
        private K2RibbonItem _k2RibbonItem;
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Compared with the clicked header's text in GridViewColumnHeader_Click. A click on any
        /// other header replaces it and restarts the sort as ascending.
        /// </summary>
        private string _sortColumnName = "name";
        /// <summary>
        /// Starts at the enum's default value, Ascending, and is toggled when the same header is
        /// clicked again.
        /// </summary>
        private System.ComponentModel.ListSortDirection _sortDirection;
        /// <summary>
        /// Pages of the most recently opened mini-wizard. Each run replaces the array, so Dispose
        /// only reaches the last set.
        /// </summary>
        private IWizardPage[] wizardPageCollection;
        /// <summary>
        /// The most recently opened modal window. Each mini-wizard run attaches MyOK and MyCancel
        /// to its new window.
        /// </summary>
        private IModalWindow modalWindow;
        /// <summary>
        /// Reused for each menu item while the Assign drop-down is built. Afterwards it refers to
        /// the last menu item added.
        /// </summary>
        private K2MenuItem MyMI;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor that takes the object as an arguments.
        /// </summary>
        /// <param name="obj">PersistableContainerObject object</param>
        public UserOrGroupListing(PersistableContainerObject obj)
            : base(obj)
        {
            // The ribbon is not created here; UserOrGroupListing_Loaded builds it once the page
            // has loaded.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserOrGroupListing_Loaded);

            // Set Drag and Drop.
            LvUserOrGroupListing.Focusable = true;
            LvUserOrGroupListing.AllowDrop = true;

            // Grid columns 1 to 6 receive K2Field values (see CreatePeopleAndGroupsContext), so
            // each gets a FieldPartRenderer template bound to the DataColumn of the same name.
            // Column 0 holds plain text and keeps the template it already has.
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNLoginName", 1);
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNSharePointSite", 2);
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNSharePointList", 3);
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNSharePointFolder", 4);
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNSharePointListItem", 5);
            InitializeLvFactory(LvUserOrGroupListing, "COLUMNSharePointGroup", 6);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the User Management Event Item object.
        /// </summary>
        private UserManagementEventItem EventItem
        {
            get
            {
                // DataObject must be a UserManagementEvent. Otherwise the "as" cast yields null
                // and reading EventItem throws a NullReferenceException. Every data access on this
                // page goes through this property.
                UserManagementEvent wizardEvent = DataObject as UserManagementEvent;
                return wizardEvent.EventItem;
            }
        }

        /// <summary>
        /// Returns the Wizard Host Service object.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// Returns the User Management Wizard Definition object.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                UserManagementEvent wizardEvent = DataObject as UserManagementEvent;
                // Yields null when the event's WizardDefinition is not a
                // UserManagementWizardDefinition.
                UserManagementWizardDefinition wizardDefinition = wizardEvent.WizardDefinition
                    as UserManagementWizardDefinition;
                return wizardDefinition;
            }
        }

        /// <summary>
        /// Returns the SharePoint People and Groups Item object.
        /// </summary>
        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return _sharePointPeopleAndGroupsItem; }
            set { _sharePointPeopleAndGroupsItem = value; }
        }

        /// <summary>
        /// Returns the SharePoint Validation object.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created lazily, and only once WizardHost has been assigned. Before that the
                // getter returns whatever was last set, possibly null.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }

            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// Returns the ResMagager object.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The resource base name locates the label and error strings looked up
                    // throughout this page.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Returns the culture info object.
        /// </summary>
        public CultureInfo CultureInfo
        {
            // Read on every access, so each string lookup follows the current UI culture rather
            // than the culture at construction.
            get { return CultureInfo.CurrentUICulture; }
        }
        #endregion

        #region WizardPage overrides

        /// <summary>
        /// Handles the Initialized event.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Loads the data when the page activates.
        /// </summary>
        /// <returns>Returns a value indicating whether the page activation is successful.</returns>
        protected override bool OnActivate()
        {
            // Rows are rebuilt on every activation, so changes made to the collection elsewhere in
            // the wizard appear when the page is shown again.
            LoadData();
            return base.OnActivate();
        }

        /// <summary>
        /// Handles the Deactivate event.
        /// </summary>
        /// <returns>Returns a value indicating whether the page deactivation is successful.</returns>
        protected override bool OnDeactivate()
        {
            // Called before the base deactivation; its return value is not used.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Handles the Validate event.
        /// </summary>
        /// <returns>Returns a value indicating whether validation was successful.</returns>
        protected override bool OnValidate()
        {
            // The check counts entries in the list view, not items in the collection. An item
            // whose user lists are both empty contributes no rows (see
            // CreatePeopleAndGroupsContext), so it does not on its own make the page valid.
            bool done = true;

            // Validate, that there are User(s) and/or Group(s) present
            if (LvUserOrGroupListing.Items.Count == 0)
            {
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorUserOrGroupEmpty", CultureInfo));
                done = false;
            }
            else
            {
                HideK2Error(LvUserOrGroupListing);
            }
            
            // Returning here skips both Save and the base validation when the list is empty.
            if (!done)
            {
                return false;
            }

            // Save the page.
            Save();

            return base.OnValidate();
        }

        /// <summary>
        /// Adds helptext to the InfoTip.
        /// </summary>
        protected internal virtual String OnGetInfoTipText()
        {
            // The tip text comes from the same resource set as every other label on this page.
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Handles the setting of the plugin data on the page.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Runs after the base handler. It loads rows too, so rows are built both here and on
            // every OnActivate.
            base.OnSetPluginContext();
            InitializePage();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Supports freeing unmanaged and managed resources materials in subclasses.
        /// </summary>
        /// <param name="disposing">Determines whether to free managed and unmanaged materials or only unmanaged materials.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed objects are only disposed when disposing is true. The reference fields
            // further down are cleared in both cases.
            if (disposing)
            {
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }

                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }

                // Only the pages of the last mini-wizard run are still referenced here.
                if (wizardPageCollection != null)
                {
                    foreach (IWizardPage wizardPage in wizardPageCollection)
                    {
                        wizardPage.Dispose();
                    }
                }

                if (_peopleAndGroupsContext != null)
                {
                    _peopleAndGroupsContext.Dispose();
                }

                if (_peopleAndGroupsTable != null)
                {
                    _peopleAndGroupsTable.Dispose();
                }

                // Finish and Cancel handlers are detached before the window is disposed. The field
                // is nulled afterwards so it cannot be disposed a second time.
                if (modalWindow != null)
                {
                    modalWindow.FinishClicked -= MyOK;
                    modalWindow.CancelClicked -= MyCancel;
                    modalWindow.FinishClicked -= MyOK;
                    modalWindow.CancelClicked -= MyCancel;
                    modalWindow.FinishClicked -= MyOK;
                    modalWindow.CancelClicked -= MyCancel;
                    ((IDisposable)modalWindow).Dispose();
                    modalWindow = null;
                }

                // Detaching Loaded prevents the ribbon handler from running on a page that has
                // been disposed.
                this.Loaded -= UserOrGroupListing_Loaded;

                // MyMI refers only to the last menu item built in UserOrGroupListing_Loaded.
                // Removing a handler that is not attached leaves the event unchanged.
                if (MyMI != null)
                {
                    MyMI.Click -= RunSharePointGroupMiniWizard_Click;
                    MyMI.Click -= RunSharePointSiteMiniWizard_Click;
                    MyMI.Click -= RunSharePointListMiniWizard_Click;
                    MyMI.Click -= RunSharePointFolderMiniWizard_Click;
                    MyMI.Click -= RunSharePointListItemMiniWizard_Click;
                    MyMI.Click -= RunK2FieldMiniWizard_Click;
                    MyMI.Dispose();
                    MyMI = null;
                }

                // After the ribbon is built, _k2RibbonItem refers to the last ribbon button
                // created.
                if (_k2RibbonItem != null)
                {
                    _k2RibbonItem.Click -= RunSharePointSiteMiniWizard_Click;
                    _k2RibbonItem.Click -= EditMiniWizard_Click;
                    _k2RibbonItem.Click -= Remove_Click;
                    _k2RibbonItem.Click -= Remove_All_Click;
                    _k2RibbonItem.Dispose();
                    _k2RibbonItem = null;
                }
            }

            // These references are dropped whether or not disposing is true, so the page no longer
            // holds on to the event's data.
            _sharePointPeopleAndGroupsItem = null;
            _wizardHostService = null;
            _resourceManager = null;
            _peopleAndGroupsContext = null;
            _peopleAndGroupsTable = null;
            _peopleAndGroupsRow = null;
            _sharePointValidation = null;
            wizardPageCollection = null;

            // The base class is disposed last, after this page's own objects.
            base.Dispose(disposing);
        }

        #endregion

        #region Control Events

        /// <summary>
        /// Builds the ribbon the first time the page loads. Item positions are 0 Assign, 1 separator, 2
        /// Edit, 3 separator, 4 Remove, 5 separator, 6 Remove All. The enable and disable code
        /// below addresses buttons by these indices, so any insertion must keep them in step.
        /// </summary>
        private void UserOrGroupListing_Loaded(object sender, RoutedEventArgs e)
        {
            //Ribbon already built on an earlier load
            if (_k2Ribbon != null)
                return;

            // The button positions fixed by this order are assumed by the IsEnabled code below and
            // by LvUserOrGroupListing_SelectionChanged.
            _k2Ribbon = new K2Ribbon();

            // Each button gets a new Image, because a WPF element can have only one visual parent
            // and cannot be shared between buttons.
            Image mi = null;

            mi = new Image();
            mi.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png);
            // Clicking the Assign button itself opens the Site mini-wizard. Its drop-down menu
            // offers the other sources.
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonAssign", CultureInfo), mi);
            _k2RibbonItem.Click += new RoutedEventHandler(RunSharePointSiteMiniWizard_Click);

            // Menu order is SharePoint group, separator, site, list, folder, list item, separator,
            // K2Process item. Each entry creates a new item of the matching type.
            K2ContextMenu subContextMenu = new K2ContextMenu();

            // The menu item variable is overwritten for each entry; every item stays reachable
            // through subContextMenu.
            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonSharePointGroup", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunSharePointGroupMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            // The separator sets group assignments apart from the location-based sources below it.
            subContextMenu.Items.Add(new Separator());

            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonSharePointSite", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunSharePointSiteMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonSharePointList", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunSharePointListMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonSharePointFolder", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunSharePointFolderMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonSharePointListItem", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunSharePointListItemMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            subContextMenu.Items.Add(new Separator());

            MyMI = new K2MenuItem();
            MyMI.Header = ResourceManager.GetString("labelRibbonK2ProcessItem", CultureInfo);
            MyMI.Click += new RoutedEventHandler(RunK2FieldMiniWizard_Click);
            subContextMenu.Items.Add(MyMI);

            // The menu is attached before the button is added to the ribbon.
            _k2RibbonItem.SetContextMenu(subContextMenu);

            // The separator added after each button is what places Edit at 2, Remove at 4 and
            // Remove All at 6.
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            mi = new Image();
            mi.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonEdit", CultureInfo), mi);
            _k2RibbonItem.Click += new RoutedEventHandler(EditMiniWizard_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            mi = new Image();
            mi.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemove", CultureInfo), mi);
            _k2RibbonItem.Click += new RoutedEventHandler(Remove_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            mi = new Image();
            mi.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), mi);
            _k2RibbonItem.Click += new RoutedEventHandler(Remove_All_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);

            ((_k2Ribbon.Items[2] as K2RibbonItem) as FrameworkElement).IsEnabled = false;
            ((_k2Ribbon.Items[4] as K2RibbonItem) as FrameworkElement).IsEnabled = false;
            ((_k2Ribbon.Items[6] as K2RibbonItem) as FrameworkElement).IsEnabled = false;

            // Nothing appears on screen until the finished ribbon is added to this panel.
            UserOrGroupListingRibbon.Children.Add(_k2Ribbon);
        }

        /// <summary>
        /// Any selection change enables Edit, Remove and Remove All, including a change that leaves
        /// nothing selected. Edit and Remove therefore check SelectedItems.Count themselves and
        /// show an error when it is zero.
        /// </summary>
        void LvUserOrGroupListing_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ((_k2Ribbon.Items[2] as K2RibbonItem) as FrameworkElement).IsEnabled = true;
            ((_k2Ribbon.Items[4] as K2RibbonItem) as FrameworkElement).IsEnabled = true;
            ((_k2Ribbon.Items[6] as K2RibbonItem) as FrameworkElement).IsEnabled = true;
        }

        /// <summary>
        /// This method runs a SharePoint Group miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunSharePointGroupMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // Marks the run as an add, so MyOK appends the new item to the collection on Finish.
            _bIsNewItem = true;

            // A fresh item is created for every run, in any wizard mode.
            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            // Group items use their own page sequence (RunSharePointGroupMiniWizard), with a
            // site-group source page instead of the location destination page.
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.Group;
            RunSharePointGroupMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method runs a SharePoint Site miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunSharePointSiteMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // Site, List, Folder and ListItem items all share RunMiniWizard, which hides the role
            // settings page for Site items.
            _bIsNewItem = true;

            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.Site;
            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method runs a SharePoint List miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunSharePointListMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // As for sites, a new List item is created and passed to RunMiniWizard.
            _bIsNewItem = true;
            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.List;
            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method runs a SharePoint Folder miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunSharePointFolderMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // Folder items go through the same mini-wizard as sites and lists.
            _bIsNewItem = true;
            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.Folder;
            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method runs a SharePoint List Item miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunSharePointListItemMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // ListItem items go through the same mini-wizard as sites and lists.
            _bIsNewItem = true;
            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem;
            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method runs a K2 Field miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void RunK2FieldMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // K2Process items use RunK2FieldMiniWizard, whose first page is a process permission
            // source.
            _bIsNewItem = true;
            SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
            SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.K2Process;
            RunK2FieldMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// This method edits an item and runs the corresponding miniwizard.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void EditMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            // Marks the run as an edit, so MyOK does not append anything. The edited copy replaces
            // the original through UpdateCollection when Finish is clicked.
            _bIsNewItem = false;
            // Validate, that there is a User or Group selected
            if (LvUserOrGroupListing.SelectedItems.Count == 0)
            {
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorUserOrGroupEmpty", CultureInfo));
                return;
            }

            // This starting value is overwritten by each pass of the loop below.
            DataRowView dataRow = LvUserOrGroupListing.SelectedItem as DataRowView;

            IList selectedItems = LvUserOrGroupListing.SelectedItems;

            SharePointPeopleAndGroupsItem tmpSharePointPeopleAndGroupsItem = null;

            // All selected rows must resolve to one collection item. Two rows whose column 7 holds
            // the same InternalID return the same instance and pass. A row from another item stops
            // the edit with a mismatch error before any wizard opens.
            foreach (object tmpObject in selectedItems)
            {
                dataRow = tmpObject as DataRowView;
                if (tmpSharePointPeopleAndGroupsItem == null)
                {
                    tmpSharePointPeopleAndGroupsItem = GetSharePointPeopleAndGroupsItem(dataRow);
                }
                // After the loop this holds the item for the last selected row, which is the only
                // item edited.
                SharePointPeopleAndGroupsItem = GetSharePointPeopleAndGroupsItem(dataRow);

                // Compares each row's item with the item found for the first selected row.
                if (!SharePointPeopleAndGroupsItem.Equals(tmpSharePointPeopleAndGroupsItem))
                {
                    ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorUserOrGroupListingItemMismatch", CultureInfo));
                    return;
                }

                // The user entry shown in this row is marked as locked for edit. UnLockForEdit
                // clears the mark once the mini-wizard closes.
                UserOrGroup userOrGroup = GetSharePointPeopleAndGroupsItemUserOrGroup(SharePointPeopleAndGroupsItem, dataRow);
                if (userOrGroup != null)
                {
                    userOrGroup.IsLockedForEdit = true;
                }
                K2UserOrGroup k2UserOrGroup = GetSharePointPeopleAndGroupsItemK2UserOrGroup(SharePointPeopleAndGroupsItem, dataRow);
                if (k2UserOrGroup != null)
                {
                    k2UserOrGroup.IsLockedForEdit = true;
                }
            }

            // Null here means the selected row's InternalID matched no item in the collection.
            if (SharePointPeopleAndGroupsItem != null)
            {
                SharePointPeopleAndGroupsItem.IsLockedForEdit = true;
                // The wizard edits a clone, so the original stays as it was unless Finish is
                // clicked. InternalID is copied explicitly so that UpdateCollection can find the
                // original by that ID.
                SharePointPeopleAndGroupsItem tmpSPItem = SharePointPeopleAndGroupsItem.Clone<SharePointPeopleAndGroupsItem>();
                tmpSPItem.InternalID = SharePointPeopleAndGroupsItem.InternalID;

                // Group items go to the group wizard, K2Process items to the field wizard, and
                // every other type to RunMiniWizard.
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
                {
                    RunSharePointGroupMiniWizard(tmpSPItem);
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2Process)
                {
                    RunMiniWizard(tmpSPItem);
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2Process)
                {
                    RunK2FieldMiniWizard(tmpSPItem);
                }

                // After the wizard, the current item becomes a further clone of the edited copy
                // with the same InternalID.
                SharePointPeopleAndGroupsItem = tmpSPItem.Clone<SharePointPeopleAndGroupsItem>();
                SharePointPeopleAndGroupsItem.InternalID = tmpSPItem.InternalID;
            }
        }

        /// <summary>
        /// Handles the Click  event of the Remove button.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so that a stale item from an earlier add or edit is not left current if
            // nothing is selected.
            SharePointPeopleAndGroupsItem = null;
            // Validate, that there is a User or Group selected
            if (LvUserOrGroupListing.SelectedItems.Count == 0)
            {
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorUserOrGroupEmpty", CultureInfo));
                return;
            }

            DataRowView dataRow = LvUserOrGroupListing.SelectedItem as DataRowView;

            IList selectedItems = LvUserOrGroupListing.SelectedItems;
            // For non-group items only the entry matching the row's login is removed and the item
            // is kept. For example, a Site item with users A and B keeps B when row A is removed.
            // For a Group item the whole item is removed, which removes every row it produced.
            foreach (object tmpObject in selectedItems)
            {
                dataRow = tmpObject as DataRowView;
                SharePointPeopleAndGroupsItem = GetSharePointPeopleAndGroupsItem(dataRow);
                // Skips rows whose item is no longer in the collection, such as a second selected
                // row of a group removed by an earlier row in this loop.
                if (SharePointPeopleAndGroupsItem == null) continue;

                if (SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
                {
                    UserOrGroup userOrGroup = GetSharePointPeopleAndGroupsItemUserOrGroup(SharePointPeopleAndGroupsItem, dataRow);
                    if (userOrGroup != null)
                    {
                        // The entry is matched by comparing column 1 with the user's LoginName
                        // through StandardValidation.IsMatchingK2Fields.
                        SharePointPeopleAndGroupsItem.UserOrGroupCollection.Remove(userOrGroup);
                    }

                    K2UserOrGroup k2UserOrGroup = GetSharePointPeopleAndGroupsItemK2UserOrGroup(SharePointPeopleAndGroupsItem, dataRow);
                    if (k2UserOrGroup != null)
                    {
                        SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Remove(k2UserOrGroup);
                    }
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
                {
                    // The whole group item leaves the event's collection, not just the selected
                    // user.
                    EventItem.SharePointPeopleAndGroupsItemCollection.Remove(SharePointPeopleAndGroupsItem);
                }
            }
            // Rows are rebuilt once after all removals. Items left with empty user lists stay in
            // the collection but show no rows.
            ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        /// <summary>
        /// Handles the Click  event of the Remove All button.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        private void Remove_All_Click(object sender, RoutedEventArgs e)
        {
            // Removes every item of every type at once, with no confirmation step.
            EventItem.SharePointPeopleAndGroupsItemCollection.Clear();
            ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        /// <summary>
        /// Handles the Double Click event of the LvUserOrGroupListing list view.
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the RoutedEventArgs of this method.</param>
        public void LvUserOrGroupListing_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only double-clicks that Shared.IsListViewItemSelected accepts for the event lead to
            // an edit.
            if (Shared.IsListViewItemSelected(e))
            {
                // Validate, that an item is selected
                if (LvUserOrGroupListing.SelectedItems.Count == 0)
                {
                    ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorUserOrGroupEmpty", CultureInfo));
                    return;
                }
                // Records the row at SelectedIndex. EditMiniWizard_Click itself works from
                // SelectedItems.
                _peopleAndGroupsRow =
                    (LvUserOrGroupListing.Items[LvUserOrGroupListing.SelectedIndex] as DataRowView).Row;

                // Reuses the ribbon's Edit handler, so double-click and Edit follow the same
                // validation and dispatch.
                EditMiniWizard_Click(sender, e);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a DataTemplate whose visual tree is one FieldPartRenderer. Its K2FieldProperty is
        /// bound to the DataColumn named ColumnID of each row. The list view's View must be a
        /// GridView with a column at Index.
        /// </summary>
        private void InitializeLvFactory(ListView Lv, string ColumnID, int Index)
        {
            // FrameworkElementFactory lets the template be built in code, producing one renderer
            // instance per cell.
            FrameworkElementFactory textTemplate = new FrameworkElementFactory(typeof(FieldPartRenderer));
            textTemplate.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(ColumnID));
            DataTemplate t = new DataTemplate(typeof(FieldPartRenderer));
            t.VisualTree = textTemplate;
            (Lv.View as GridView).Columns[Index].CellTemplate = t;
        }

        /// <summary>
        /// Initializes the page.
        /// </summary>
        private void InitializePage()
        {
            PageHelpIndex = "21031";
            // LoadData reaches LocalizeHeaderCollection through ConfigureItemCollection. The
            // headers are set once more after InitializeResources has run.
            this.LoadData();
            this.InitializeResources();
            this.LocalizeHeaderCollection();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            // Setting information bar content
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroups)
            {
                // The info bar is set only for the Add and Remove actions; any other Action leaves
                // its content as it was.
                this.InfoBarContent = ResourceManager.GetString("labelUserOrGroupListingInfoBarContentAddUsersAndGroups", CultureInfo);
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroups)
            {
                this.InfoBarContent = ResourceManager.GetString("labelUserOrGroupListingInfoBarContentRemoveUsersAndGroups", CultureInfo);
            }
            // Rebuilds the rows from the event's current collection.
            ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Configures the item collection.
        /// </summary>
        /// <param name="SharePointPeopleAndGroupsItemCollection">The SharePointPeopleAndGroupsItemCollection object.</param>
        private void ConfigureItemCollection(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
        {
            // Headers are reapplied on every rebuild, whatever triggers it.
            LocalizeHeaderCollection();

            // DataSet.Clear empties the rows but keeps the table and its columns. Without it,
            // CreatePeopleAndGroupsContext would append to the old rows, so a collection producing
            // 2 rows would show 4 after one rebuild.
            if (_peopleAndGroupsContext != null)
            {
                _peopleAndGroupsContext.Clear();
            }
            // After the first call this returns the same DataSet, now refilled.
            _peopleAndGroupsContext = CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection);
            this.LvUserOrGroupListing.DataContext = _peopleAndGroupsContext;
            // The layout pass is only forced when there are rows to show.
            if (this.LvUserOrGroupListing.Items.Count > 0)
                this.LvUserOrGroupListing.UpdateLayout();
        }

        /// <summary>
        /// Localizes the header collection.
        /// </summary>
        private void LocalizeHeaderCollection()
        {
            (LvUserOrGroupListing.View as GridView).Columns[0].Header = ResourceManager.GetString("labelColumnSource", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[1].Header = ResourceManager.GetString("labelColumnLoginName", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[2].Header = ResourceManager.GetString("labelColumnSharePointSite", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[3].Header = ResourceManager.GetString("labelColumnSharePointList", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[4].Header = ResourceManager.GetString("labelColumnSharePointFolder", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[5].Header = ResourceManager.GetString("labelColumnSharePointListItem", CultureInfo);
            (LvUserOrGroupListing.View as GridView).Columns[6].Header = ResourceManager.GetString("labelColumnSharePointGroup", CultureInfo);
        }

        /// <summary>
        /// Create a data column collection.
        /// </summary>
        private void CreateColumnCollection()
        {
            // Adds seven columns through CreateColumn with the default string type, unlike the
            // K2Field-typed columns 1 to 6 created in CreatePeopleAndGroupsContext. It needs
            // _peopleAndGroupsTable to exist already.
            CreateColumn("COLUMNSource");
            CreateColumn("COLUMNLoginName");
            CreateColumn("COLUMNSharePointSite");
            CreateColumn("COLUMNSharePointList");
            CreateColumn("COLUMNSharePointFolder");
            CreateColumn("COLUMNSharePointListItem");
            CreateColumn("COLUMNSharePointGroup");
        }

        /// <summary>
        /// Create a People and Groups data set.
        /// </summary>
        /// <param name="SharePointPeopleAndGroupsItemCollection">The SharePointPeopleAndGroupsItemCollection</param>
        private DataSet CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
        {
            // The schema is built only when no DataSet exists yet. Later calls only append rows,
            // which is why ConfigureItemCollection clears the DataSet first.
            if (_peopleAndGroupsContext == null)
            {
                _peopleAndGroupsContext = new DataSet();
                // Clears any row left over from an earlier DataSet.
                _peopleAndGroupsRow = null;
                _peopleAndGroupsTable = _peopleAndGroupsContext.Tables.Add("PeopleAndGroupsTable");

                // Column 0 uses the default string type for the source label.
                DataColumn dataColumn = new DataColumn("COLUMNSource");
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                // Columns 1 to 6 are typed K2Field so the FieldPartRenderer cell templates bound
                // in the constructor receive field objects.
                dataColumn= new DataColumn("COLUMNLoginName", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn("COLUMNSharePointSite", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn("COLUMNSharePointList", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn("COLUMNSharePointFolder", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn("COLUMNSharePointListItem", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn("COLUMNSharePointGroup", typeof(K2Field));
                _peopleAndGroupsTable.Columns.Add(dataColumn);

                // GetSharePointPeopleAndGroupsItem reads this column back with ToString and parses
                // it as a Guid.
                dataColumn = new DataColumn("InternalID");
                _peopleAndGroupsTable.Columns.Add(dataColumn);
            }
            // Rows are produced for every item in the collection, in any wizard mode.
            foreach (SharePointPeopleAndGroupsItem spItem in SharePointPeopleAndGroupsItemCollection)
            {
                // Location items add one row per UserOrGroup, then one per K2UserOrGroup, each
                // with the item's location columns. For example, a Folder item with two users and
                // one K2UserOrGroup yields three rows, each holding site, list, folder and
                // InternalID.
                if (spItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2Process)
                {
                    foreach (UserOrGroup currentUser in spItem.UserOrGroupCollection)
                    {
                        // Every row is created from the table so it has all eight columns before
                        // values are written by position.
                        _peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                        _peopleAndGroupsRow[0] = currentUser.Type.ToString();
                        _peopleAndGroupsRow[1] = currentUser.LoginName;

                        CreateSharePointItemRow(_peopleAndGroupsRow, spItem);

                        _peopleAndGroupsRow[7] = spItem.InternalID;

                        _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                    }

                    foreach (K2UserOrGroup currentK2User in spItem.K2UserOrGroupCollection)
                    {
                        _peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                        // K2UserOrGroup rows carry this fixed label in column 0 instead of a user
                        // Type.
                        _peopleAndGroupsRow[0] = "K2UserOrGroup";
                        _peopleAndGroupsRow[1] = currentK2User.K2Field;

                        CreateSharePointItemRow(_peopleAndGroupsRow, spItem);

                        _peopleAndGroupsRow[7] = spItem.InternalID;

                        _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                    }
                }
                else if (spItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2Process)
                {
                    // K2Process items produce one row for every pairing of a K2SharePointItem with
                    // a user or K2 user. For example, 2 process items and 3 users yield 6 rows.
                    // Columns 2 to 4 and 6 are left empty for these rows.
                    foreach (K2SharePointItem k2SharePointItem in spItem.K2SharePointItemCollection)
                    {
                        foreach (UserOrGroup currentItem in spItem.UserOrGroupCollection)
                        {
                            _peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                            _peopleAndGroupsRow[0] = currentItem.Type.ToString();
                            _peopleAndGroupsRow[1] = currentItem.LoginName;
                            // The process item's field goes into column 5, which is shown under
                            // the list item header.
                            _peopleAndGroupsRow[5] = k2SharePointItem.K2Field;

                            _peopleAndGroupsRow[7] = spItem.InternalID;

                            _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                        }

                        foreach (K2UserOrGroup k2UserOrGroup in spItem.K2UserOrGroupCollection)
                        {
                            _peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                            _peopleAndGroupsRow[0] = "K2UserOrGroup";
                            _peopleAndGroupsRow[1] = k2UserOrGroup.K2Field;
                            _peopleAndGroupsRow[5] = k2SharePointItem.K2Field;

                            _peopleAndGroupsRow[7] = spItem.InternalID;

                            _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                        }
                    }
                }
            }

            // Returns the field itself, so the caller and this page share one DataSet.
            return _peopleAndGroupsContext;
        }

        /// <summary>
        /// Create a column.
        /// </summary>
        /// <param name="ColumnBindingName">The ColumnBindingName</param>
        private void CreateColumn(string ColumnBindingName)
        {
            // _peopleAndGroupsTable must exist before this is called.
            DataColumn dataColumn = new DataColumn(ColumnBindingName);
            _peopleAndGroupsTable.Columns.Add(dataColumn);
        }

        /// <summary>
        /// Create a column content.
        /// </summary>
        /// <param name="Column">The column.</param>
        /// <param name="Content">The content.</param>
        private void CreateColumnContent(string Column, string Content)
        {
            // Adds a row with only the named column set; the other columns keep their defaults.
            DataRow dataRow = _peopleAndGroupsTable.NewRow();
            dataRow[Column] = Content;
            _peopleAndGroupsTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Values fill columns by position starting at 0. More values than the table has columns
        /// makes the DataRow indexer throw.
        /// </summary>
        private void CreateColumnContent(string[] Content)
        {
            DataRow dataRow = _peopleAndGroupsTable.NewRow();
            // A shorter array leaves the remaining columns at their defaults.
            for (int i = 0; i < Content.Length; i++)
            {
                dataRow[i] = Content[i];
            }
            _peopleAndGroupsTable.Rows.Add(dataRow);
        }

        private void CreateSharePointItemRow(DataRow dataRow, SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            // Location columns build up with the item type: Site fills only the site column; List
            // adds the list; Folder adds list and folder; ListItem adds list, folder and list
            // item. A Group item fills the site and group name columns.
            _peopleAndGroupsRow[2] = sharePointPeopleAndGroupsItem.SharePointSite;
            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.List)
            {
                _peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointList;
            }
            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
            {
                _peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointList;
                _peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointFolder;
            }
            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
            {
                _peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointList;
                _peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointFolder;
                _peopleAndGroupsRow[5] = sharePointPeopleAndGroupsItem.SharePointListItem;
            }
            // Only Group items have SharePointGroup read here.
            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
            {
                _peopleAndGroupsRow[6] = sharePointPeopleAndGroupsItem.SharePointGroup.Name;
            }
        }

        private void RunSharePointGroupMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                // The group sequence passes the same item instance to both pages, so their edits
                // land on that item.
                PermissionDestination permissionDestinationPage = new PermissionDestination(EventItem.Event);
                permissionDestinationPage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionDestinationPage.WizardHost = WizardHost;

                SiteGroupSource siteGroupSourcePage = new SiteGroupSource(EventItem.Event);
                siteGroupSourcePage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                siteGroupSourcePage.WizardHost = WizardHost;

                // The source page comes before the destination page in the array handed to the
                // host.
                wizardPageCollection = new IWizardPage[] { siteGroupSourcePage, permissionDestinationPage };

                // The window is created by the host. The text boxes and pages receive its
                // AvalonWindowObject as parent window only after it exists.
                modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);
                siteGroupSourcePage.K2TxTSharePointSite.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                siteGroupSourcePage.K2TxTSharePointGroup.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.AvalonWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.K2TxTUserField.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowUserOrGroupBrowserTitle", CultureInfo));
                // The handlers are attached to this new window, and they update the shared flags
                // read after Show.
                modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                // The undo transaction is tied to the process of the event's activity.
                modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);

                // Reset before showing, so a true value left from an earlier Finish is not
                // mistaken for this run's result.
                _bModalWindowContinue = false;

                modalWindow.EnableStandardWizardBehaviour();
                modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

                modalWindow.Show();

                // On Finish the item is unlocked and then merged by InternalID. A new item already
                // added by MyOK is removed and appended again as the same instance. The rows are
                // then rebuilt.
                if (_bModalWindowContinue)
                {
                    // Contine
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                    // For an edit this swaps the original for the edited copy that has the same
                    // InternalID.
                    UpdateCollection(SharePointPeopleAndGroupsItem);
                    ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    // Abort
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                // Any exception while building or showing the group wizard ends here and is
                // reported on the list view.
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorSharePointWizardGroupException", CultureInfo));
            }
        }

        private void RunMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                // The role settings page is created first because the destination page receives a
                // reference to it.
                SPRoleSettings roleSettingsPage = new SPRoleSettings(EventItem.Event);
                roleSettingsPage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                roleSettingsPage.WizardHost = WizardHost;

                // For Site items the role settings page stays in the sequence but is disabled and
                // hidden.
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Site)
                {
                    roleSettingsPage.Enabled = false;
                    roleSettingsPage.Visibility = System.Windows.Visibility.Hidden;
                }

                // The destination page collects the site, list, folder and list item locations
                // through the text boxes wired below.
                UserOrGroupDestination userOrGroupDestination = new UserOrGroupDestination(EventItem.Event);
                userOrGroupDestination.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                userOrGroupDestination.WizardHost = WizardHost;
                // Gives the destination page access to the role settings page.
                userOrGroupDestination.SPRoleSettings = roleSettingsPage;

                PermissionDestination permissionDestinationPage = new PermissionDestination(EventItem.Event);
                permissionDestinationPage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionDestinationPage.WizardHost = WizardHost;

                // Pages are passed in the order destination, permission, role settings.
                wizardPageCollection = new IWizardPage[] { userOrGroupDestination, permissionDestinationPage, roleSettingsPage };

                // All four location text boxes get the modal window as parent window once it
                // exists.
                modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);
                userOrGroupDestination.K2TxTSharePointSite.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                userOrGroupDestination.K2TxTSharePointList.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                userOrGroupDestination.K2TxTSharePointFolder.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                userOrGroupDestination.K2TxTSharePointListItem.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.AvalonWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.K2TxTUserField.ParentWindow = (Window)modalWindow.AvalonWindowObject;

                modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowUserOrGroupBrowserTitle", CultureInfo));
                modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);

                // Reset before showing, as in the group wizard.
                _bModalWindowContinue = false;

                modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

                modalWindow.EnableStandardWizardBehaviour();
                modalWindow.Show();

                // Finish and Cancel are handled the same way as in RunSharePointGroupMiniWizard.
                if (_bModalWindowContinue)
                {
                    // Contine
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                    UpdateCollection(SharePointPeopleAndGroupsItem);
                    ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                // Any failure in this location wizard is shown with its own error message.
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorSharePointWizardItemException", CultureInfo));
            }
        }

        private void RunK2FieldMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                // The process sequence edits the same item instance on all three of its pages.
                PermissionDestination permissionDestinationPage = new PermissionDestination(EventItem.Event);
                permissionDestinationPage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionDestinationPage.WizardHost = WizardHost;

                // This source page is where the process items in K2SharePointItemCollection, read
                // by CreatePeopleAndGroupsContext, are set up.
                ProcessPermissionSource processPermissionSourcePage = new ProcessPermissionSource(EventItem.Event);
                processPermissionSourcePage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                processPermissionSourcePage.WizardHost = WizardHost;

                SPRoleSettings roleSettingsPage = new SPRoleSettings(EventItem.Event);
                roleSettingsPage.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                roleSettingsPage.WizardHost = WizardHost;

                // Pages are passed in the order process source, permission destination, role
                // settings.
                wizardPageCollection = new IWizardPage[] { processPermissionSourcePage, permissionDestinationPage, roleSettingsPage };

                modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);
                // Both pages need the modal window object, which exists only after
                // ShowModalWindow.
                processPermissionSourcePage.AvalonWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.AvalonWindow = (Window)modalWindow.AvalonWindowObject;
                permissionDestinationPage.K2TxTUserField.ParentWindow = (Window)modalWindow.AvalonWindowObject;

                modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowUserOrGroupBrowserTitle", CultureInfo));
                modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);

                _bModalWindowContinue = false;

                modalWindow.EnableStandardWizardBehaviour();
                modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

                modalWindow.Show();

                // Finish merges and rebuilds; Cancel only removes the edit locks.
                if (_bModalWindowContinue)
                {
                    // Contine
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                    UpdateCollection(SharePointPeopleAndGroupsItem);
                    ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    // Abort
                    UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                ShowK2Error(LvUserOrGroupListing, ResourceManager.GetString("errorOpeningSharePointProcessItems", CultureInfo));
            }
        }

        /// <summary>
        /// OK modal window button clicked
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the ModalWindowButtonClickEventArgs of this method.</param>
        public void MyOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            // For an add, the item that the click handler created and the pages edited is appended
            // here. For an edit nothing is added; UpdateCollection replaces the original
            // afterwards.
            if (_bIsNewItem) EventItem.SharePointPeopleAndGroupsItemCollection.Add(SharePointPeopleAndGroupsItem);
            _bModalWindowContinue = true;
        }

        /// <summary>
        /// Cancel modal window button clicked
        /// </summary>
        /// <param name="sender">Indicates the sender object of this method.</param>
        /// <param name="e">Indicates the ModalWindowButtonClickEventArgs of this method.</param>
        public void MyCancel(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Cancel leaves the collection untouched. The mini-wizard method then only unlocks the
            // item.
            _bModalWindowContinue = false;
        }

        /// <summary>
        /// Linear search of the event's collection for the item whose InternalID equals the Guid in
        /// the row's column 7.
        /// </summary>
        private SharePointPeopleAndGroupsItem GetSharePointPeopleAndGroupsItem(DataRowView dataRow)
        {
            foreach (SharePointPeopleAndGroupsItem tmpSPItem in EventItem.SharePointPeopleAndGroupsItemCollection)
            {
                // Column 7 must hold a Guid string. An empty value makes the Guid constructor
                // throw a FormatException.
                if (tmpSPItem.InternalID == new Guid(dataRow[7].ToString()))
                {
                    return tmpSPItem;
                }
            }
            // Null means the row's item is no longer in the collection. Remove_Click skips such
            // rows.
            return null;
        }

        /// <summary>
        /// Returns the first user whose LoginName matches column 1 of the row. With duplicate
        /// logins, only the first one is found.
        /// </summary>
        private UserOrGroup GetSharePointPeopleAndGroupsItemUserOrGroup(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, DataRowView dataRow)
        {
            foreach (UserOrGroup UserOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
            {
                // Column 1 is read as a K2Field. For rows where it holds another type, the "as"
                // cast passes null to the comparison.
                if (StandardValidation.IsMatchingK2Fields(UserOrGroup.LoginName, (dataRow.Row.ItemArray[1] as K2Field))) return UserOrGroup;
            }
            return null;
        }

        /// <summary>
        /// The same lookup as above, run over the item's K2UserOrGroupCollection and comparing
        /// K2Field values.
        /// </summary>
        private K2UserOrGroup GetSharePointPeopleAndGroupsItemK2UserOrGroup(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, DataRowView dataRow)
        {
            foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
            {
                if (StandardValidation.IsMatchingK2Fields(k2UserOrGroup.K2Field, (dataRow.Row.ItemArray[1] as K2Field))) return k2UserOrGroup;
            }
            return null;
        }

        /// <summary>
        /// UnLock the SharePointPeopleAndGroupsItem for Editing.
        /// </summary>
        /// <param name="sharePointPeopleAndGroupsItem">The SharePointPeopleAndGroupsItem.</param>
        private void UnLockForEdit(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            // Does nothing unless the item itself is marked locked. New items are never locked, so
            // for them this is a no-op.
            if (sharePointPeopleAndGroupsItem.IsLockedForEdit)
            {
                foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
                {
                    if (userOrGroup.IsLockedForEdit) userOrGroup.IsLockedForEdit = false;
                }

                foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                {
                    if (k2UserOrGroup.IsLockedForEdit) k2UserOrGroup.IsLockedForEdit = false;
                }

                // The item's own flag is cleared last, after every user and K2 user entry has been
                // unlocked.
                sharePointPeopleAndGroupsItem.IsLockedForEdit = false;
            }
        }

        /// <summary>
        /// Update the SharePointPeopleAndGroupsItemCollection.
        /// </summary>
        /// <param name="sharePointPeopleAndGroupsItem">The SharePointPeopleAndGroupsItem.</param>
        private void UpdateCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            // Finds the item with the same InternalID, removes it and appends the replacement.
            // This moves it to the end: editing B in [A, B, C] gives [A, C, B']. If no item
            // matches, nothing is added.
            for (int i = 0; i < EventItem.SharePointPeopleAndGroupsItemCollection.Count; i++)
            {
                SharePointPeopleAndGroupsItem tmpSPItem = EventItem.SharePointPeopleAndGroupsItemCollection[i];
                if (tmpSPItem.InternalID == sharePointPeopleAndGroupsItem.InternalID)
                {
                    // Removing before the return keeps the loop from walking a collection it has
                    // just changed.
                    EventItem.SharePointPeopleAndGroupsItemCollection.Remove(tmpSPItem);
                    EventItem.SharePointPeopleAndGroupsItemCollection.Add(sharePointPeopleAndGroupsItem);
                    return;
                }
            }
        }

        /// <summary>
        /// Sorts by the clicked column, using the header's display text, which
        /// LocalizeHeaderCollection sets from resources.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {

            // ignore clicks on the Drag Vis and not on the header
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader) || (e.OriginalSource as GridViewColumnHeader).Column == null)
            {
                // Clicks that do not come from a column header bound to a column are ignored.
                return;
            }

            // check new sort column
            string newColumnHeader = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();
            // A second click on the same header reverses the direction. Clicking a column three
            // times gives ascending, then descending, then ascending.
            if (newColumnHeader.Equals(_sortColumnName))
            {
                // toggle direction for same column
                _sortDirection = (_sortDirection == ListSortDirection.Descending) ?
                    ListSortDirection.Ascending : ListSortDirection.Descending;
            }
            else
            {
                // Apply clicked column
                _sortColumnName = newColumnHeader;
                // A newly chosen column always starts ascending.
                _sortDirection = ListSortDirection.Ascending;
            }

            // Set list view sorting
            Shared.SetListViewSorting(LvUserOrGroupListing, _sortColumnName, _sortDirection);
        }

        /// <summary>
        /// Returns a value indicating whether saving succeeded.
        /// </summary>
        private bool Save()
        {

            // OnDeactivate and OnValidate both call this and neither checks the result.
            return true;
        }

        #endregion

    }
}
