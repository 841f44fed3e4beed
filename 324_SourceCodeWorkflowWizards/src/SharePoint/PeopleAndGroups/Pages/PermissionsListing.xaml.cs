/*
 * Lists the SharePoint permission assignments held in the event item's
 * SharePointPeopleAndGroupsItemCollection and lets the user add, edit and remove them from a
 * ribbon. CreatePeopleAndGroupsContext flattens that collection into a one-table DataSet, and
 * ConfigureItemCollection binds it to the list view and is called again after every change. Each
 * row is one SharePoint group, user or K2 user field, and holds the granted permission names, the
 * target site, list, folder, list item or group, and the owning item's InternalID in column 8.
 * Ribbon and menu handlers pick or create an item and open one of three modal mini wizards. MyOK
 * and MyCancel record the outcome in a shared flag that the runner reads after the window closes,
 * and on Finish UnLockForEdit, UpdateCollection and a rebuild follow. Rows are mapped back to
 * their items through column 8 and the K2Field in column 2, so the table's column order must stay
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Interop;
using System.ComponentModel;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Design.VisualItems;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common.Validation;
using SourceCode.Workflow.Wizards.Validation;

using Image = System.Windows.Controls.Image;
using Size = System.Drawing.Size;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    public partial class PermissionsListing : WizardPage
    {
        #region Fields

        /// <summary>
        /// Backing store of the WizardHost property, which is passed to every mini-wizard page and
        /// used to open the modal windows.
        /// </summary>
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Backing store of the SharePointPeopleAndGroupsItem property: the item the current
        /// Assign, Edit or Remove action works on, and the item MyOK adds to the collection when a
        /// new assignment is finished.
        /// </summary>
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
        private ResManager _resourceManager;

        #region Private Members

        private IWizardHostService _wizardHostService;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        /// <summary>
        /// True after an Assign menu or ribbon click and false after Edit, so that MyOK adds the
        /// item to the event's collection only for new assignments.
        /// </summary>
        private bool _bIsNewItem;
        /// <summary>
        /// Set by MyOK and cleared by MyCancel and before each modal window is shown; the
        /// mini-wizard runners read it after Show returns to decide whether to apply the changes.
        /// </summary>
        private bool _bIModalWindowContinue;
        /// <summary>
        /// Created once by CreatePeopleAndGroupsContext and reused afterwards:
        /// ConfigureItemCollection clears its rows and has them rebuilt, so the column schema is
        /// built only on the first call.
        /// </summary>
        private DataSet _peopleAndGroupsContext;
        /// <summary>
        /// The single table of the data set, with columns 0 to 8 for source, permissions, login
        /// name, site, list, folder, list item, group and InternalID.
        /// </summary>
        private DataTable _peopleAndGroupsTable;
        /// <summary>
        /// The row being filled by CreatePeopleAndGroupsContext; CreateSharePointItemRow writes
        /// into this field, so it must point at the current row before that call.
        /// </summary>
        private DataRow _peopleAndGroupsRow;
        /// <summary>
        /// Built once in PermissionsListing_Loaded; a non-null value is what stops the ribbon from
        /// being built twice.
        /// </summary>
        private K2Ribbon _k2Ribbon;
        /// <summary>
        /// Reassigned for each ribbon button, so after loading it refers to the Remove All button.
        /// </summary>
        private K2RibbonItem _k2RibbonItem;
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Sort state for GridViewColumnHeader_Click; a second click on the same header flips the
        /// direction.
        /// </summary>
        private ListSortDirection _sortDirection;
        private string _sortColumnName = "name";
        /// <summary>
        /// Pages of the most recently opened mini wizard, replaced on every run and disposed with
        /// this page.
        /// </summary>
        private IWizardPage[] wizardPageCollection;
        /// <summary>
        /// Window of the most recently opened mini wizard; each run overwrites it with the window
        /// returned by ShowModalWindow.
        /// </summary>
        private IModalWindow modalWindow;
        private K2MenuItem k2MenuItem;

        #endregion Private Members

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Columns 2 to 7 of the grid display K2Field values, so each one gets a FieldPartRenderer
        /// cell template bound to the data column of the same name; the indexes must match the
        /// GridView column order and the names must match the columns created in
        /// CreatePeopleAndGroupsContext.
        /// </summary>
        public PermissionsListing(PersistableContainerObject obj) : base(obj)
        {
            InitializeComponent();

            // The ribbon is built on the first Loaded event, because PermissionsListingRibbon is
            // only filled in once the page is loaded; later loads return early.
            Loaded += PermissionsListing_Loaded;
            LvPermissionsListing.Focusable = true;
            LvPermissionsListing.AllowDrop = true;

            InitializeLvFactory(LvPermissionsListing, "COLUMNLoginName", 2);
            InitializeLvFactory(LvPermissionsListing, "COLUMNSharePointSite", 3);
            InitializeLvFactory(LvPermissionsListing, "COLUMNSharePointList", 4);
            InitializeLvFactory(LvPermissionsListing, "COLUMNSharePointFolder", 5);
            InitializeLvFactory(LvPermissionsListing, "COLUMNSharePointListItem", 6);
            InitializeLvFactory(LvPermissionsListing, "COLUMNSharePointGroup", 7);
        }

        #endregion Constructors

        #region Properties

        #region Private Properties

        /// <summary>
        /// Requires DataObject to be a UserManagementEvent; with any other object the as-cast
        /// yields null and reading EventItem throws.
        /// </summary>
        private UserManagementEventItem EventItem
        {
            get { return (DataObject as UserManagementEvent).EventItem; }
        }

        #endregion Private Properties

        #region Public Properties

        public IWizardHostService WizardHost
        {
            set { this._IWizardHostService = value; }
            get { return this._IWizardHostService; }
        }

        /// <summary>
        /// Uses the same cast as EventItem, so it has the same requirement on DataObject.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get { return (this.DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition; }
        }

        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return _SharePointPeopleAndGroupsItem; }
            set { _SharePointPeopleAndGroupsItem = value; }
        }

        /// <summary>
        /// Created lazily from the wizard host, the event item and its credential cache. If
        /// WizardHost is still null, the getter returns the current value, which may be null, and
        /// tries again on the next read.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            set { this._sharePointValidation = value; }

            get
            {
                if (this.WizardHost != null && this._sharePointValidation == null)
                {
                    this._sharePointValidation = new SharePointValidation(this.WizardHost, this.EventItem, this.EventItem.CredentialCache);
                }

                return this._sharePointValidation;
            }
        }

        /// <summary>
        /// Created on first use and disposed in Dispose; every localized label and error message on
        /// this page comes through it.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (this._resourceManager == null)
                {
                    this._resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }

                return this._resourceManager;
            }
        }

        /// <summary>
        /// Read on each access, so a change of UI culture is picked up by the next string lookup.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        #endregion Public Properties

        #endregion Properties

        #region Methods

        #region Computed Methods

        #region Protected Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// The list is rebuilt from the event item every time the page becomes active, so changes
        /// made on other pages show up.
        /// </summary>
        protected override bool OnActivate()
        {
            this.LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            this.Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// The page is valid only when at least one permission row is listed; an empty list shows
        /// the required-permissions error on the list view and returns false without calling the
        /// base validation.
        /// </summary>
        protected override bool OnValidate()
        {

            bool valid = true;

            if (this.LvPermissionsListing.Items.Count == 0)
            {
                base.ShowK2Error(this.LvPermissionsListing, ResourceManager.GetString("errorRequiredPermissionsListing", CultureInfo));
                valid = false;
            }
            else
            {
                base.HideK2Error(this.LvPermissionsListing);
            }

            if (valid)
            {
                this.Save();
                return base.OnValidate();
            }
            else
            {
                return false;
            }
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// InitializePage runs after the base call, so whatever the base class sets up for the
        /// plugin context is in place before the list is first filled.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            this.InitializePage();
        }

        /// <summary>
        /// Disposes the resources this page created and then clears the references. The clearing of
        /// references runs whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._resourceManager != null) { this._resourceManager.Dispose(); }
                if (this._sharePointValidation != null) { _sharePointValidation.Dispose(); }

                // The ribbon is only dropped, not disposed; its buttons are handled through
                // _k2RibbonItem.
                if (this._k2Ribbon != null) { this._k2Ribbon = null; }
                if (this._k2RibbonItem != null) { this._k2RibbonItem.Dispose(); this._k2RibbonItem = null; }

                if (this.modalWindow != null) { this.modalWindow.Dispose(); this.modalWindow = null; }

                if (this._peopleAndGroupsContext != null) { this._peopleAndGroupsContext.Dispose(); }
                if (this._peopleAndGroupsTable != null) { this._peopleAndGroupsTable.Dispose(); }

                // Only the pages of the last mini wizard opened are held here, so only those are
                // disposed.
                if (this.wizardPageCollection != null)
                {
                    foreach (IWizardPage page in this.wizardPageCollection)
                    {
                        page.Dispose();
                    }
                }

                this.Loaded -= new RoutedEventHandler(PermissionsListing_Loaded);

                if (this.modalWindow != null)
                {
                    this.modalWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                    this.modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);

                    this.modalWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                    this.modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);

                    this.modalWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                    this.modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                }

                // k2MenuItem refers to the last menu entry created in PermissionsListing_Loaded,
                // the K2 process item entry. Removing a handler that the entry never had leaves
                // its event unchanged.
                if (this.k2MenuItem != null)
                {
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunSharePointGroupMiniWizard_Click);
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunSharePointSiteMiniWizard_Click);
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunSharePointListMiniWizard_Click);
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunSharePointFolderMiniWizard_Click);
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunSharePointListItemMiniWizard_Click);
                    this.k2MenuItem.Click -= new RoutedEventHandler(this.RunK2FieldMiniWizard_Click);

                    this.k2MenuItem.Dispose();
                    this.k2MenuItem = null;
                }

                if (this._k2RibbonItem != null)
                {
                    this._k2RibbonItem.Click -= new RoutedEventHandler(this.RunSharePointSiteMiniWizard_Click);
                    this._k2RibbonItem.Click -= new RoutedEventHandler(this.EditMiniWizard_Click);
                    this._k2RibbonItem.Click -= new RoutedEventHandler(this.Remove_Click);
                    this._k2RibbonItem.Click -= new RoutedEventHandler(this.Remove_All_Click);

                    this._k2RibbonItem.Dispose();
                    this._k2RibbonItem = null;
                }
            }

            // These references are cleared even when disposing is false.
            this._sharePointPeopleAndGroupsItem = null;
            this._IWizardHostService = null;
            this._resourceManager = null;
            this._peopleAndGroupsContext = null;
            this._peopleAndGroupsTable = null;
            this._peopleAndGroupsRow = null;
            this._sharePointValidation = null;
            this.wizardPageCollection = null;

            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Builds the ribbon the first time the page loads: Assign with a type drop-down, Edit, Remove and
        /// Remove All, with separators between them. Edit, Remove and Remove All sit at positions
        /// 2, 4 and 6, and those positions are used to enable and disable them, so inserting an
        /// item or a separator shifts them.
        /// </summary>
        private void PermissionsListing_Loaded(object sender, RoutedEventArgs e)
        {
            //Ribbon already built on an earlier load
            if (this._k2Ribbon != null)
                return;

            // Creating the ribbon first also marks it as built, which is what the guard above
            // checks on later loads.
            this._k2Ribbon = new K2Ribbon();

            // Assign
            Image Image = null;

            // Each button image is built from a shared bitmap resource converted as PNG.
            Image = new Image();
            Image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png);
            // Clicking the Assign button itself starts the site mini wizard, the same as choosing
            // the site entry from its drop-down menu.
            this._k2RibbonItem = new K2RibbonItem();
            this._k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonAssign", this.CultureInfo), Image);
            this._k2RibbonItem.Click += new RoutedEventHandler(this.RunSharePointSiteMiniWizard_Click);

            // Drop-down entries in order: SharePoint group, separator, site, list, folder, list
            // item, separator, K2 process item. Each entry sets the item type and picks which of
            // the three mini wizards runs.
            K2ContextMenu k2ContextMenu = new K2ContextMenu();
            // The same field is reassigned for every entry, so after loading it holds only the
            // last one, which is what Dispose unhooks.
            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonSharePointGroup", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunSharePointGroupMiniWizard_Click);
            k2ContextMenu.Items.Add(k2MenuItem);
            k2ContextMenu.Items.Add(new Separator());

            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonSharePointSite", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunSharePointSiteMiniWizard_Click);
            k2ContextMenu.Items.Add(this.k2MenuItem);

            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonSharePointList", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunSharePointListMiniWizard_Click);
            k2ContextMenu.Items.Add(this.k2MenuItem);

            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonSharePointFolder", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunSharePointFolderMiniWizard_Click);
            k2ContextMenu.Items.Add(this.k2MenuItem);

            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonSharePointListItem", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunSharePointListItemMiniWizard_Click);
            k2ContextMenu.Items.Add(this.k2MenuItem);
            k2ContextMenu.Items.Add(new Separator());

            this.k2MenuItem = new K2MenuItem();
            this.k2MenuItem.Header = this.ResourceManager.GetString("labelRibbonK2ProcessItem", this.CultureInfo);
            this.k2MenuItem.Click += new RoutedEventHandler(this.RunK2FieldMiniWizard_Click);
            k2ContextMenu.Items.Add(this.k2MenuItem);

            // The menu is attached to the Assign button before the button is added, making it item
            // 0 of the ribbon.
            this._k2RibbonItem.SetContextMenu(k2ContextMenu);
            this._k2Ribbon.Items.Add(this._k2RibbonItem);
            this._k2Ribbon.Items.Add(new K2RibbonSeperator());

            // Edit
            Image = new Image();
            Image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, ImageFormat.Png);
            this._k2RibbonItem = new K2RibbonItem();
            this._k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonEdit", this.CultureInfo), Image);
            this._k2RibbonItem.Click += new RoutedEventHandler(this.EditMiniWizard_Click);
            this._k2Ribbon.Items.Add(this._k2RibbonItem);
            this._k2Ribbon.Items.Add(new K2RibbonSeperator());

            // Remove
            Image = new Image();
            Image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png);
            this._k2RibbonItem = new K2RibbonItem();
            this._k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonRemove", this.CultureInfo), Image);
            this._k2RibbonItem.Click += new RoutedEventHandler(this.Remove_Click);
            this._k2Ribbon.Items.Add(this._k2RibbonItem);
            this._k2Ribbon.Items.Add(new K2RibbonSeperator());

            // RemoveAll
            Image = new Image();
            Image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png);
            this._k2RibbonItem = new K2RibbonItem();
            this._k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonRemoveAll", this.CultureInfo), Image);
            this._k2RibbonItem.Click += new RoutedEventHandler(this.Remove_All_Click);
            this._k2Ribbon.Items.Add(this._k2RibbonItem);

            (this._k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = false;
            (this._k2Ribbon.Items[4] as K2RibbonItem).IsEnabled = false;
            (this._k2Ribbon.Items[6] as K2RibbonItem).IsEnabled = false;

            // The ribbon only becomes visible once it is placed in the page's ribbon panel.
            this.PermissionsListingRibbon.Children.Add(this._k2Ribbon);
            this._k2Ribbon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any selection change turns on Edit, Remove and Remove All at ribbon positions 2, 4 and
        /// 6; the handlers still check for an empty selection themselves.
        /// </summary>
        private void LvPermissionsListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this._k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = true;
            (this._k2Ribbon.Items[4] as K2RibbonItem).IsEnabled = true;
            (this._k2Ribbon.Items[6] as K2RibbonItem).IsEnabled = true;
        }

        /// <summary>
        /// In NewItem mode a fresh group item is created. In any other mode the current
        /// SharePointPeopleAndGroupsItem is passed as it is. The item only joins the event's
        /// collection if the user presses Finish, through MyOK.
        /// </summary>
        private void RunSharePointGroupMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup;
            }

            RunSharePointGroupMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// Also runs for the main Assign button. Site items go through RunMiniWizard, which hides
        /// the role settings page for this type.
        /// </summary>
        private void RunSharePointSiteMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite;
            }

            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// Same pattern as the site handler, with the list item type.
        /// </summary>
        private void RunSharePointListMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList;
            }

            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// Same pattern as the site handler, with the folder item type.
        /// </summary>
        private void RunSharePointFolderMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder;
            }

            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// Same pattern as the site handler, with the list item type for a single SharePoint list
        /// item.
        /// </summary>
        private void RunSharePointListItemMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem;
            }

            RunMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// K2 field items use their own mini wizard, which starts with ProcessPermissionSource
        /// instead of PermissionSource.
        /// </summary>
        private void RunK2FieldMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = true;

            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                this.SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
                this.SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.K2Field;
            }

            RunK2FieldMiniWizard(SharePointPeopleAndGroupsItem);
        }

        /// <summary>
        /// Edits the item behind the selected rows. All selected rows must belong to one item, and
        /// the mini wizard works on a clone of it. The clone is applied by UpdateCollection only
        /// when the user presses Finish, so Cancel leaves the stored item as it was.
        /// </summary>
        private void EditMiniWizard_Click(object sender, RoutedEventArgs e)
        {
            this._bIsNewItem = false;

            // Edit needs a selection. With none, the required-permissions error is shown on the
            // list view and nothing is opened.
            if (this.LvPermissionsListing.SelectedItems.Count == 0)
            {
                base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("errorRequiredPermissionsListing", this.CultureInfo));
                return;
            }

            DataRowView dataRowView = this.LvPermissionsListing.SelectedItem as DataRowView;
            System.Collections.IList collection = this.LvPermissionsListing.SelectedItems;

            SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItemSource = null;

            // Each selected row is looked up through its InternalID column. For example, two rows
            // for different users of the same list item pass, but a row of a group item together
            // with a row of a site item stop with the mismatch error.
            foreach (Object itemChecker in collection)
            {
                dataRowView = itemChecker as DataRowView;

                // The first row's item becomes the reference that every later row is compared
                // with.
                if (sharePointPeopleAndGroupsItemSource == null)
                {
                    sharePointPeopleAndGroupsItemSource = this.GetSharePointPeopleAndGroupsItem(dataRowView);
                }

                this.SharePointPeopleAndGroupsItem = this.GetSharePointPeopleAndGroupsItem(dataRowView);

                if (!this.SharePointPeopleAndGroupsItem.Equals(sharePointPeopleAndGroupsItemSource))
                {
                    base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("errorPermissionsListingItemMismatching", this.CultureInfo));
                    return;
                }

                // For non-group items, the user or K2 user field behind each selected row is
                // flagged IsLockedForEdit. UnLockForEdit clears these flags after the mini wizard
                // closes, and a rebuild of the list in NewItem mode resets them too.
                if (this.SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                {
                    UserOrGroup userOrGroup = this.GetSharePointPeopleAndGroupsItemUserOrGroup(this.SharePointPeopleAndGroupsItem, dataRowView);
                    if (userOrGroup != null) { userOrGroup.IsLockedForEdit = true; }

                    K2UserOrGroup k2UserOrGroup = this.GetSharePointPeopleAndGroupsItemK2UserOrGroup(this.SharePointPeopleAndGroupsItem, dataRowView);
                    if (k2UserOrGroup != null) { k2UserOrGroup.IsLockedForEdit = true; }
                }
            }

            // Here the property holds the item of the last selected row, which the check above
            // made equal to the first.
            if (this.SharePointPeopleAndGroupsItem != null)
            {
                this.SharePointPeopleAndGroupsItem.IsLockedForEdit = true;
                // The clone is what the mini wizard edits. InternalID is set explicitly so that
                // the clone keeps the identity UpdateCollection matches on when it replaces the
                // stored item.
                SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem = this.SharePointPeopleAndGroupsItem.Clone<SharePointPeopleAndGroupsItem>();
                sharePointPeopleAndGroupsItem.InternalID = this.SharePointPeopleAndGroupsItem.InternalID;

                // The mini wizard is chosen by item type: groups get the group wizard, K2 field
                // items get the K2 field wizard, and every other type gets RunMiniWizard.
                if (this.SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                {
                    RunSharePointGroupMiniWizard(sharePointPeopleAndGroupsItem);
                }
                else if (this.SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2Field)
                {
                    RunMiniWizard(sharePointPeopleAndGroupsItem);
                }
                else if (this.SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2Field)
                {
                    RunK2FieldMiniWizard(sharePointPeopleAndGroupsItem);
                }

                // The property is left holding a copy of the edited clone with the same
                // InternalID, so later actions see the values from the mini wizard.
                this.SharePointPeopleAndGroupsItem = sharePointPeopleAndGroupsItem.Clone<SharePointPeopleAndGroupsItem>();
                this.SharePointPeopleAndGroupsItem.InternalID = sharePointPeopleAndGroupsItem.InternalID;
            }
        }

        /// <summary>
        /// Removes what the selected rows stand for. A user or K2 user row removes only that entry
        /// from its item, and the item stays in the collection even when it ends up with no users.
        /// A group row removes the whole group item. The list is rebuilt once, after the loop.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The property is cleared first, so it never keeps an item from an earlier action if
            // the method returns early.
            this.SharePointPeopleAndGroupsItem = null;

            if (this.LvPermissionsListing.SelectedItems.Count == 0)
            {
                base.ShowK2Error(this.LvPermissionsListing, ResourceManager.GetString("errorRequiredPermissionsListing", CultureInfo));
                return;
            }

            DataRowView dataRowView = this.LvPermissionsListing.SelectedItem as DataRowView;
            System.Collections.IList collection = this.LvPermissionsListing.SelectedItems;

            // The list is rebuilt only after this loop, so the selection being walked stays the
            // same while entries are removed.
            foreach (Object item in collection)
            {
                dataRowView = item as DataRowView;

                this.SharePointPeopleAndGroupsItem = this.GetSharePointPeopleAndGroupsItem(dataRowView);

                // Users and K2 users are matched to the row by the K2Field in column 2; an entry
                // that cannot be found is skipped.
                if (this.SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                {
                    UserOrGroup userOrGroup = this.GetSharePointPeopleAndGroupsItemUserOrGroup(this.SharePointPeopleAndGroupsItem, dataRowView);
                    if (userOrGroup != null)
                    {
                        this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Remove(userOrGroup);
                    }

                    K2UserOrGroup k2UserOrGroup = this.GetSharePointPeopleAndGroupsItemK2UserOrGroup(this.SharePointPeopleAndGroupsItem, dataRowView);
                    if (k2UserOrGroup != null)
                    {
                        this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Remove(k2UserOrGroup);
                    }
                }
                else if (this.SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                {
                    // A group item has a single row, so removing that row removes the item from
                    // the event's collection.
                    this.EventItem.SharePointPeopleAndGroupsItemCollection.Remove(this.SharePointPeopleAndGroupsItem);
                }
            }

            this.ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        /// <summary>
        /// Clears every assignment, whatever is selected, and then rebuilds the now empty list.
        /// </summary>
        private void Remove_All_Click(object sender, RoutedEventArgs e)
        {
            this.EventItem.SharePointPeopleAndGroupsItemCollection.Clear();
            this.ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        /// <summary>
        /// Acts only when Shared.IsListViewItemSelected returns true for the click. It then opens
        /// the selected row through the same path as the Edit button.
        /// </summary>
        public void LvPermissionsListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Shared.IsListViewItemSelected(e))
            {
                if (this.LvPermissionsListing.SelectedItems.Count == 0)
                {
                    base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("errorRequiredPermissionsListing", this.CultureInfo));
                    return;
                }

                // Records the row under the pointer through SelectedIndex before handing over to
                // EditMiniWizard_Click, which itself works from SelectedItems.
                this._peopleAndGroupsRow = (this.LvPermissionsListing.Items[this.LvPermissionsListing.SelectedIndex] as DataRowView).Row;
                this.EditMiniWizard_Click(sender, e);
            }
        }

        /// <summary>
        /// Replaces the cell template of grid column Index with a FieldPartRenderer whose K2Field
        /// is bound to the data column named ColumnID. This lets K2Field values in that column
        /// render as field parts instead of plain text.
        /// </summary>
        private void InitializeLvFactory(ListView Lv, string ColumnID, int Index)
        {
            FrameworkElementFactory CustomElement = new FrameworkElementFactory(typeof(FieldPartRenderer));
            CustomElement.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(ColumnID));

            DataTemplate template = new DataTemplate(typeof(FieldPartRenderer));
            template.VisualTree = CustomElement;
            (Lv.View as GridView).Columns[Index].CellTemplate = template;
        }

        /// <summary>
        /// Sets the help index, fills the list, applies the localized resources to the page and
        /// then sets the column headers.
        /// </summary>
        private void InitializePage()
        {
            this.PageHelpIndex = "21006";

            this.LoadData();
            this.InitializeResources();
            this.LocalizeHeaderCollection();
        }

        /// <summary>
        /// Rebuilds the list from the event item's current collection; called on plugin-context
        /// setup and on every activation.
        /// </summary>
        private void LoadData()
        {
            ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
        }

        private void InitializeResources()
        {
            this.ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Rebuilds the whole list from the given collection. It sets the headers, empties the
        /// existing data set, refills it and rebinds it as the list view's data context.
        /// </summary>
        private void ConfigureItemCollection(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
        {
            LocalizeHeaderCollection();

            // DataSet.Clear removes the rows of every table but keeps the schema.
            // CreatePeopleAndGroupsContext then reuses the data set, so rows are rebuilt instead
            // of being appended to the old ones.
            if (this._peopleAndGroupsContext != null)
            {
                this._peopleAndGroupsContext.Clear();
            }

            // The same DataSet instance comes back, and assigning it as DataContext again
            // refreshes the binding.
            this._peopleAndGroupsContext = CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection);
            LvPermissionsListing.DataContext = _peopleAndGroupsContext;

            // The layout is updated only when there are rows to show.
            if (LvPermissionsListing.Items.Count > 0)
            {
                LvPermissionsListing.UpdateLayout();
            }
        }

        /// <summary>
        /// Sets the eight column headers from resource strings in the current UI culture. Header
        /// text is also what GridViewColumnHeader_Click passes to the sorting helper, so sorting
        /// follows these localized strings.
        /// </summary>
        private void LocalizeHeaderCollection()
        {
            (LvPermissionsListing.View as GridView).Columns[0].Header = this.ResourceManager.GetString("labelColumnSource", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[1].Header = this.ResourceManager.GetString("labelColumnPermissions", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[2].Header = this.ResourceManager.GetString("labelColumnLoginName", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[3].Header = this.ResourceManager.GetString("labelColumnSharePointSite", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[4].Header = this.ResourceManager.GetString("labelColumnSharePointList", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[5].Header = this.ResourceManager.GetString("labelColumnSharePointFolder", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[6].Header = this.ResourceManager.GetString("labelColumnSharePointListItem", this.CultureInfo);
            (LvPermissionsListing.View as GridView).Columns[7].Header = this.ResourceManager.GetString("labelColumnSharePointGroup", this.CultureInfo);
        }

        private void CreateColumnCollection()
        {
            CreateColumn("COLUMNSource");

            CreateColumn("COLUMNPermissions");

            CreateColumn("COLUMNLoginName");

            CreateColumn("COLUMNSharePointSite");

            CreateColumn("COLUMNSharePointList");

            CreateColumn("COLUMNSharePointFolder");

            CreateColumn("COLUMNSharePointListItem");

            CreateColumn("COLUMNSharePointGroup");
        }

        /// <summary>
        /// Builds the table schema on the first call, then adds one row for each assignment in the
        /// collection. Columns 0 and 1 hold strings, columns 2 to 7 hold K2Field values, and column
        /// 8 holds the owning item's InternalID. Rows are added only in NewItem mode; in other
        /// modes the table is left as it was after the Clear in ConfigureItemCollection.
        /// </summary>
        private DataSet CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
        {
            // The schema is created only once, for the lifetime of the data set; later calls find
            // it already built and only add rows.
            if (this._peopleAndGroupsContext == null)
            {
                this._peopleAndGroupsContext = new DataSet();
                this._peopleAndGroupsRow = null;
                this._peopleAndGroupsTable = this._peopleAndGroupsContext.Tables.Add("PeopleAndGroupsTable");

                // Source and permissions are plain string columns.
                DataColumn columnSource;
                columnSource = new DataColumn("COLUMNSource");
                this._peopleAndGroupsTable.Columns.Add(columnSource);

                DataColumn columnPermissions;
                columnPermissions = new DataColumn("COLUMNPermissions");
                this._peopleAndGroupsTable.Columns.Add(columnPermissions);

                // Columns 2 to 7 are typed as K2Field to match the FieldPartRenderer templates set
                // in the constructor.
                DataColumn columnLoginName;
                columnLoginName = new DataColumn("COLUMNLoginName", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnLoginName);

                DataColumn columnSharePointSite;
                columnSharePointSite = new DataColumn("COLUMNSharePointSite", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnSharePointSite);

                DataColumn columnSharePointList;
                columnSharePointList = new DataColumn("COLUMNSharePointList", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnSharePointList);

                DataColumn columnSharePointFolder;
                columnSharePointFolder = new DataColumn("COLUMNSharePointFolder", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnSharePointFolder);

                DataColumn columnSharePointListItem;
                columnSharePointListItem = new DataColumn("COLUMNSharePointListItem", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnSharePointListItem);

                DataColumn columnSharePointGroup;
                columnSharePointGroup = new DataColumn("COLUMNSharePointGroup", typeof(K2Field));
                this._peopleAndGroupsTable.Columns.Add(columnSharePointGroup);

                // InternalID is stored as text in column 8; GetSharePointPeopleAndGroupsItem
                // parses it back into a Guid to find the row's item.
                DataColumn columnInternalId;
                columnInternalId = new DataColumn("InternalID");
                this._peopleAndGroupsTable.Columns.Add(columnInternalId);
            }

            // Rows are filled only when the wizard is creating a new item.
            if (this.Wizard.WizardMode == WizardModes.NewItem)
            {
                foreach (SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem in SharePointPeopleAndGroupsItemCollection)
                {
                    // A group item produces exactly one row, with its site in column 3, the group
                    // name in column 7 and no login name.
                    if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                    {
                        this._peopleAndGroupsRow = this._peopleAndGroupsTable.NewRow();
                        this._peopleAndGroupsRow[0] = sharePointPeopleAndGroupsItem.SharePointItemType.ToString();

                        // Only Grant permissions are listed, joined with " | ". For example, Grant
                        // Read, Deny Design and Grant Contribute give "Read | Contribute". The
                        // empty check works because a new cell holds DBNull, whose text is empty.
                        foreach (SharePointPermission sharePointPermission in sharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                        {
                            if (sharePointPermission.Type == SharePointPermission.ePermissionType.Grant)
                            {
                                if (_peopleAndGroupsRow[1].ToString().Length == 0)
                                {
                                    _peopleAndGroupsRow[1] += sharePointPermission.Name;
                                }
                                else
                                {
                                    _peopleAndGroupsRow[1] += " | " + sharePointPermission.Name;
                                }
                            }
                        }

                        _peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointSite;
                        _peopleAndGroupsRow[7] = sharePointPeopleAndGroupsItem.SharePointGroup.Name;
                        _peopleAndGroupsRow[8] = sharePointPeopleAndGroupsItem.InternalID;

                        _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                    }
                    else if (sharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2Field)
                    {
                        // Site, list, folder and list item assignments produce one row per user or
                        // group and one row per K2 user field. For example, an item with two users
                        // and one K2 field yields three rows with the same target columns.
                        foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
                        {
                            // Rebuilding the list clears the edit locks left on each user by
                            // EditMiniWizard_Click.
                            userOrGroup.IsLockedForEdit = false;

                            this._peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                            this._peopleAndGroupsRow[0] = userOrGroup.Type.ToString();
                            CreateUserOrGroupPermissionCollection(sharePointPeopleAndGroupsItem, userOrGroup, this._peopleAndGroupsRow);
                            this._peopleAndGroupsRow[2] = userOrGroup.LoginName;

                            CreateSharePointItemRow(_peopleAndGroupsRow, sharePointPeopleAndGroupsItem);

                            this._peopleAndGroupsRow[8] = sharePointPeopleAndGroupsItem.InternalID;
                            _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                        }

                        foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                        {
                            k2UserOrGroup.IsLockedForEdit = false;

                            this._peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                            // K2 user fields carry the fixed source text "K2UserOrGroup" instead
                            // of a type name.
                            this._peopleAndGroupsRow[0] = "K2UserOrGroup";
                            CreateK2UserOrGroupPermissionCollection(sharePointPeopleAndGroupsItem, k2UserOrGroup, this._peopleAndGroupsRow);
                            this._peopleAndGroupsRow[2] = k2UserOrGroup.K2Field;

                            CreateSharePointItemRow(_peopleAndGroupsRow, sharePointPeopleAndGroupsItem);

                            this._peopleAndGroupsRow[8] = sharePointPeopleAndGroupsItem.InternalID;
                            _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                        }
                    }
                    else if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2Field)
                    {
                        // K2 field items produce one row for each pair of K2 SharePoint item and
                        // user. For example, two K2 items with three users and one K2 user field
                        // give 2 × (3 + 1) = 8 rows. Column 6 holds the K2 item's field and the
                        // site, list and folder columns stay empty.
                        foreach (K2SharePointItem k2SharePointItem in sharePointPeopleAndGroupsItem.K2SharePointItemCollection)
                        {
                            foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
                            {
                                userOrGroup.IsLockedForEdit = false;

                                this._peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                                this._peopleAndGroupsRow[0] = userOrGroup.Type.ToString();
                                CreateUserOrGroupPermissionCollection(sharePointPeopleAndGroupsItem, userOrGroup, this._peopleAndGroupsRow);
                                this._peopleAndGroupsRow[2] = userOrGroup.LoginName;
                                this._peopleAndGroupsRow[6] = k2SharePointItem.K2Field;

                                this._peopleAndGroupsRow[8] = sharePointPeopleAndGroupsItem.InternalID;
                                _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                            }

                            foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                            {
                                k2UserOrGroup.IsLockedForEdit = false;

                                this._peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
                                this._peopleAndGroupsRow[0] = "K2UserOrGroup";
                                CreateK2UserOrGroupPermissionCollection(sharePointPeopleAndGroupsItem, k2UserOrGroup, this._peopleAndGroupsRow);
                                this._peopleAndGroupsRow[2] = k2UserOrGroup.K2Field;
                                this._peopleAndGroupsRow[6] = k2SharePointItem.K2Field;

                                this._peopleAndGroupsRow[8] = sharePointPeopleAndGroupsItem.InternalID;
                                _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
                            }
                        }
                    }
                }
            }

            return this._peopleAndGroupsContext;
        }

        private void CreateColumn(string ColumnBindingName)
        {
            DataColumn column;
            column = new DataColumn(ColumnBindingName);
            this._peopleAndGroupsTable.Columns.Add(column);
        }

        private void CreateColumnContent(string Column, string Content)
        {
            DataRow row = this._peopleAndGroupsTable.NewRow();
            row[Column] = Content;
            this._peopleAndGroupsTable.Rows.Add(row);
        }

        private void CreateColumnContent(string[] Content)
        {
            DataRow row = this._peopleAndGroupsTable.NewRow();
            for (int i = 0; i < Content.Length; i++)
            {
                row[i] = Content[i];
            }

            this._peopleAndGroupsTable.Rows.Add(row);
        }

        /// <summary>
        /// Fills the target columns of the row held in _peopleAndGroupsRow by item type. The site
        /// always goes in column 3. Lists add column 4, folders add columns 4 and 5, and list items
        /// add columns 4, 5 and 6. Group items add the group name in column 7.
        /// </summary>
        private void CreateSharePointItemRow(DataRow dataRow, SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            _peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointSite;

            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList)
            {
                _peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointList;
            }

            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder)
            {
                _peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointList;
                _peopleAndGroupsRow[5] = sharePointPeopleAndGroupsItem.SharePointFolder;
            }

            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem)
            {
                _peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointList;
                _peopleAndGroupsRow[5] = sharePointPeopleAndGroupsItem.SharePointFolder;
                _peopleAndGroupsRow[6] = sharePointPeopleAndGroupsItem.SharePointListItem;
            }

            if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
            {
                _peopleAndGroupsRow[7] = sharePointPeopleAndGroupsItem.SharePointGroup.Name;
            }
        }

        /// <summary>
        /// Opens the two-page group wizard (group source, then site permissions) on the given item.
        /// When the user presses Finish, the item's locks are released, the item is stored in the
        /// event's collection and the list is rebuilt. Any exception shows the group wizard error
        /// on the list view.
        /// </summary>
        private void RunSharePointGroupMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                SiteGroupSource siteGroupSource = new SiteGroupSource(this.EventItem.Event);
                siteGroupSource.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                siteGroupSource.WizardHost = this.WizardHost;

                SitePermissions sitePermissions = new SitePermissions(this.EventItem.Event);
                sitePermissions.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                sitePermissions.WizardHost = this.WizardHost;

                // The array order is the page order of the modal wizard, and the array is kept so
                // Dispose can dispose these pages.
                this.wizardPageCollection = new IWizardPage[] { siteGroupSource, sitePermissions };

                // The window is created with a 560 × 380 size and false as its last argument; the
                // pages' text boxes get the window as their parent only after it exists.
                this.modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new Size(560, 380), false);

                siteGroupSource.K2TxTSharePointSite.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;
                siteGroupSource.K2TxTSharePointGroup.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;

                this.modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowPermissionsBrowserTitle", CultureInfo));
                // MyOK and MyCancel set _bIModalWindowContinue, which is read below once Show has
                // returned.
                this.modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyOK);
                this.modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyCancel);
                this.modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);

                // Reset before showing, so a window closed without Finish counts as a cancel.
                this._bIModalWindowContinue = false;

                this.modalWindow.EnableStandardWizardBehaviour();
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                // The result flag is checked right after this call, so the code relies on Show
                // returning only after the window has closed.
                this.modalWindow.Show();

                // Locks are released on both paths. Only Finish stores the item and redraws the
                // list.
                if (this._bIModalWindowContinue)
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                    this.UpdateCollection(SharePointPeopleAndGroupsItem);
                    this.ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                // Any failure while building or running the mini wizard is reported on the list
                // view instead of being thrown.
                base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("errorSharePointWizardGroupException", this.CultureInfo));
            }
        }

        /// <summary>
        /// Opens the four-page wizard for site, list, folder and list item targets: permission
        /// source, destination, site permissions and role settings. The outcome is handled the same
        /// way as in RunSharePointGroupMiniWizard.
        /// </summary>
        private void RunMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                SPRoleSettings spRoleSettings = new SPRoleSettings(this.EventItem.Event);
                spRoleSettings.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                spRoleSettings.WizardHost = this.WizardHost;

                // Site items have no role settings step, so that page is disabled and collapsed
                // but stays in the page array.
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite)
                {
                    spRoleSettings.Enabled = false;
                    spRoleSettings.Visibility = System.Windows.Visibility.Collapsed;
                }

                PermissionSource permissionSource = new PermissionSource(this.EventItem.Event);
                permissionSource.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionSource.WizardHost = this.WizardHost;
                // The source page is handed the role settings page so it can work with it
                // directly.
                permissionSource.SPRoleSettings = spRoleSettings;

                PermissionDestination permissionDestination = new PermissionDestination(this.EventItem.Event);
                permissionDestination.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionDestination.WizardHost = this.WizardHost;

                SitePermissions sitePermissions = new SitePermissions(this.EventItem.Event);
                sitePermissions.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                sitePermissions.WizardHost = this.WizardHost;

                // The array order is the page order in the modal wizard.
                this.wizardPageCollection = new IWizardPage[] { permissionSource, permissionDestination, sitePermissions, spRoleSettings };

                this.modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new Size(560, 380), false);

                permissionSource.K2TxTSharePointSite.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionSource.K2TxTSharePointList.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionSource.K2TxTSharePointFolder.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionSource.K2TxTSharePointListItem.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;
                // The destination page gets the window both as its own window and as the parent of
                // its user field text box.
                permissionDestination.AvalonWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionDestination.K2TxTUserField.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;

                this.modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowPermissionsBrowserTitle", CultureInfo));
                this.modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyOK);
                this.modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyCancel);
                this.modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);

                this._bIModalWindowContinue = false;

                this.modalWindow.EnableStandardWizardBehaviour();
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                this.modalWindow.Show();

                if (this._bIModalWindowContinue)
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                    this.UpdateCollection(SharePointPeopleAndGroupsItem);
                    this.ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("errorSharePointWizardItemException", this.CultureInfo));
            }
        }

        /// <summary>
        /// Opens the four-page wizard for K2 field items: process permission source, destination,
        /// site permissions and role settings. Unlike RunMiniWizard, the role settings page is
        /// never hidden. Errors show the process item wizard error.
        /// </summary>
        private void RunK2FieldMiniWizard(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            try
            {
                ProcessPermissionSource processPermissionSource = new ProcessPermissionSource(this.EventItem.Event);
                processPermissionSource.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                processPermissionSource.WizardHost = this.WizardHost;

                PermissionDestination permissionDestination = new PermissionDestination(this.EventItem.Event);
                permissionDestination.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                permissionDestination.WizardHost = this.WizardHost;

                SitePermissions sitePermissions = new SitePermissions(this.EventItem.Event);
                sitePermissions.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                sitePermissions.WizardHost = this.WizardHost;

                SPRoleSettings spRoleSettings = new SPRoleSettings(this.EventItem.Event);
                spRoleSettings.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                spRoleSettings.WizardHost = this.WizardHost;

                // The array order is the page order, with ProcessPermissionSource first in place
                // of PermissionSource.
                this.wizardPageCollection = new IWizardPage[] { processPermissionSource, permissionDestination, sitePermissions, spRoleSettings };

                this.modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new Size(560, 380), false);

                processPermissionSource.AvalonWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionDestination.AvalonWindow = (Window)this.modalWindow.AvalonWindowObject;
                permissionDestination.K2TxTUserField.ParentWindow = (Window)this.modalWindow.AvalonWindowObject;

                this.modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowPermissionsBrowserTitle", CultureInfo));
                this.modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyOK);
                this.modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyCancel);
                this.modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);

                this._bIModalWindowContinue = false;

                this.modalWindow.EnableStandardWizardBehaviour();
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Back);
                this.modalWindow.ShowButton(ModalWindowButtonTypes.Next);
                this.modalWindow.Show();

                if (this._bIModalWindowContinue)
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                    this.UpdateCollection(SharePointPeopleAndGroupsItem);
                    this.ConfigureItemCollection(this.EventItem.SharePointPeopleAndGroupsItemCollection);
                }
                else
                {
                    this.UnLockForEdit(SharePointPeopleAndGroupsItem);
                }
            }
            catch
            {
                base.ShowK2Error(this.LvPermissionsListing, this.ResourceManager.GetString("SharePoint_ProcessItem_Wizard_Error_Message", this.CultureInfo));
            }
        }

        /// <summary>
        /// Handles Finish. For a new assignment it adds the current SharePointPeopleAndGroupsItem,
        /// the same object the Assign handlers passed to the wizard, to the event's collection, and
        /// then marks the run as continued.
        /// </summary>
        public void MyOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (this._bIsNewItem)
            {
                // Edits do not come here, because _bIsNewItem is false; their clone replaces the
                // stored item in UpdateCollection instead.
                this.EventItem.SharePointPeopleAndGroupsItemCollection.Add(this.SharePointPeopleAndGroupsItem);
            }

            this._bIModalWindowContinue = true;
        }

        /// <summary>
        /// Handles Cancel by clearing the continue flag, so the runner only releases the locks.
        /// </summary>
        public void MyCancel(object sender, ModalWindowButtonClickEventArgs e)
        {
            this._bIModalWindowContinue = false;
        }

        /// <summary>
        /// Finds the item whose InternalID equals the Guid parsed from the row's column 8. It
        /// returns the first match, or null if no item matches, including when the collection is
        /// empty.
        /// </summary>
        private SharePointPeopleAndGroupsItem GetSharePointPeopleAndGroupsItem(DataRowView dataRow)
        {
            foreach (SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem in this.EventItem.SharePointPeopleAndGroupsItemCollection)
            {
                if (sharePointPeopleAndGroupsItem.InternalID == new Guid((dataRow[8].ToString())))
                {
                    return sharePointPeopleAndGroupsItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first user or group of the item whose login name matches the K2Field in the
        /// row's column 2, as judged by StandardValidation.IsMatchingK2Fields, or null if none
        /// matches.
        /// </summary>
        private UserOrGroup GetSharePointPeopleAndGroupsItemUserOrGroup(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, DataRowView dataRow)
        {
            foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
            {
                if (StandardValidation.IsMatchingK2Fields(userOrGroup.LoginName, dataRow.Row.ItemArray[2] as K2Field))
                {
                    return userOrGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as for users, comparing each K2 user entry's K2Field with column 2 of the
        /// row.
        /// </summary>
        private K2UserOrGroup GetSharePointPeopleAndGroupsItemK2UserOrGroup(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, DataRowView dataRow)
        {
            foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
            {
                if (StandardValidation.IsMatchingK2Fields(k2UserOrGroup.K2Field, dataRow.Row.ItemArray[2] as K2Field))
                {
                    return k2UserOrGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the granted permission names of a user into column 1 of the row. A user with no
        /// permissions of its own shows the item-level permissions instead. For example, a user
        /// with an empty list on an item granting Read shows "Read", while a user with its own
        /// Grant Full Control shows only "Full Control".
        /// </summary>
        private void CreateUserOrGroupPermissionCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, UserOrGroup userOrGroup, DataRow PeopleAndGroupsRow)
        {
            if (userOrGroup.SharePointPermissionCollection.Count == 0)
            {
                foreach (SharePointPermission sharePointPermission in sharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                {
                    if (sharePointPermission.Type == SharePointPermission.ePermissionType.Grant)
                    {
                        if (PeopleAndGroupsRow[1].ToString().Length == 0)
                        {
                            PeopleAndGroupsRow[1] += sharePointPermission.Name;
                        }
                        else
                        {
                            PeopleAndGroupsRow[1] += " | " + sharePointPermission.Name;
                        }
                    }
                }
            }
            else
            {
                foreach (SharePointPermission sharePointPermission in userOrGroup.SharePointPermissionCollection)
                {
                    if (sharePointPermission.Type == SharePointPermission.ePermissionType.Grant)
                    {
                        if (PeopleAndGroupsRow[1].ToString().Length == 0)
                        {
                            PeopleAndGroupsRow[1] += sharePointPermission.Name;
                        }
                        else
                        {
                            PeopleAndGroupsRow[1] += " | " + sharePointPermission.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as CreateUserOrGroupPermissionCollection, for a K2 user field: its own Grant
        /// permissions if it has any, otherwise the item's.
        /// </summary>
        private void CreateK2UserOrGroupPermissionCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, K2UserOrGroup k2UserOrGroup, DataRow PeopleAndGroupsRow)
        {
            if (k2UserOrGroup.SharePointPermissionCollection.Count == 0)
            {
                foreach (SharePointPermission sharePointPermission in sharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                {
                    if (sharePointPermission.Type == SharePointPermission.ePermissionType.Grant)
                    {
                        if (PeopleAndGroupsRow[1].ToString().Length == 0)
                        {
                            PeopleAndGroupsRow[1] += sharePointPermission.Name;
                        }
                        else
                        {
                            PeopleAndGroupsRow[1] += " | " + sharePointPermission.Name;
                        }
                    }
                }
            }
            else
            {
                foreach (SharePointPermission sharePointPermission in k2UserOrGroup.SharePointPermissionCollection)
                {
                    if (sharePointPermission.Type == SharePointPermission.ePermissionType.Grant)
                    {
                        if (PeopleAndGroupsRow[1].ToString().Length == 0)
                        {
                            PeopleAndGroupsRow[1] += sharePointPermission.Name;
                        }
                        else
                        {
                            PeopleAndGroupsRow[1] += " | " + sharePointPermission.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only acts on an item that is itself locked. It then clears the lock on every user, every
        /// K2 user field and the item.
        /// </summary>
        private void UnLockForEdit(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            if (sharePointPeopleAndGroupsItem.IsLockedForEdit)
            {
                foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
                {
                    if (userOrGroup.IsLockedForEdit)
                    {
                        userOrGroup.IsLockedForEdit = false;
                    }
                }

                foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                {
                    if (k2UserOrGroup.IsLockedForEdit)
                    {
                        k2UserOrGroup.IsLockedForEdit = false;
                    }
                }

                sharePointPeopleAndGroupsItem.IsLockedForEdit = false;
            }
        }

        /// <summary>
        /// Replaces the item that has the same InternalID with the given one. The replacement is
        /// appended, so the item moves to the end of the collection and its rows are listed last
        /// after the rebuild. Only the first match is replaced, and nothing happens if no item
        /// matches.
        /// </summary>
        private void UpdateCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
        {
            for (int i = 0; i < this.EventItem.SharePointPeopleAndGroupsItemCollection.Count; i++)
            {
                SharePointPeopleAndGroupsItem item = this.EventItem.SharePointPeopleAndGroupsItemCollection[i];

                if (item.InternalID == sharePointPeopleAndGroupsItem.InternalID)
                {
                    this.EventItem.SharePointPeopleAndGroupsItemCollection.Remove(item);
                    this.EventItem.SharePointPeopleAndGroupsItemCollection.Add(sharePointPeopleAndGroupsItem);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Sorts the list by the clicked column. Clicks that do not come from a header bound to a
        /// column are ignored.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader) || (e.OriginalSource as GridViewColumnHeader).Column == null)
            {
                return;
            }

            // The header text, which is localized, is used as the sort key.
            string columnName = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();

            // A repeated click on the same header flips the direction; a new header starts
            // ascending. Since the initial name is "name", the first header click sorts ascending
            // and a second click on it sorts descending.
            if (columnName.Equals(_sortColumnName)) 
            {
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else 
            {
                _sortColumnName = columnName;
                _sortDirection = ListSortDirection.Ascending;
            }

            Shared.SetListViewSorting(LvPermissionsListing, _sortColumnName, _sortDirection);
        }

        private bool Save()
        {
            return true;
        }
       
        #endregion Private Methods

        #endregion Computed Methods

        #endregion Methods
    }
}
