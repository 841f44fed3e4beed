/*
 * Lets the user build a list of field rows whose values become the item collection of the shared
 * SharePointPeopleAndGroupsItem, with the page's text following the event's action. On each
 * activation, InitializePage sets the help index, localized resources and title texts for that
 * action. LoadData then rebuilds ItemCollectionPanel: when the collection is empty it seeds rows
 * from the process XmlFields, and otherwise it adds one row for each stored K2SharePointItem.
 * Ribbon buttons, built once on Loaded, add rows, remove checked rows or clear everything, and
 * each removal edits both the panel and the collections. Save runs on deactivate and after
 * validation passes, writing each row's field back into the collection and creating a collection
 * entry for each row that has no Tag yet.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Microsoft.Win32;
using System.Xml.Schema;
using System.Xml;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Framework;
using System.Drawing.Imaging;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    /// <summary>
    /// Interaction logic for ProcessPermissionSource.xaml
    /// </summary>
    public partial class ProcessPermissionSource : WizardPage
    {
        #region Fields
        /// <summary>
        /// Used as the parent window of a new row's text box when the page runs without a Wizard;
        /// set by the second constructor or by the AvalonWindow property.
        /// </summary>
        private Window _avalonWindow = null;
        private IWizardHostService _wizardHostService = null;
        /// <summary>
        /// The item this page edits; it must be set before activation, because LoadData, Save and
        /// every ribbon click handler dereference it.
        /// </summary>
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private IModalWindow _modalWindow = null;
        private ResManager _resourceManager = null;
        private PersistableObject _k2Field = null;
        private SharePointValidation _sharePointValidation = null;
        /// <summary>
        /// Holds only the last ribbon button made by CreateRibbonItem; Loaded treats a non-null
        /// value as a sign that the ribbon already exists, and Dispose detaches handlers from it.
        /// </summary>
        private K2RibbonItem k2RibbonItem;
        #endregion

        #region Constructors
        public ProcessPermissionSource(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ProcessPermissionSource_Loaded);
        }

        /// <summary>
        /// Same as the first constructor, but also stores the window that rows use as their parent
        /// when no Wizard is attached.
        /// </summary>
        public ProcessPermissionSource(PersistableContainerObject obj, System.Windows.Window avalonWindow)
            : base(obj)
        {
            InitializeComponent();
            _avalonWindow = avalonWindow;
            this.Loaded += new RoutedEventHandler(ProcessPermissionSource_Loaded);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets event item to which wizard is attached.
        /// </summary>
        /// <value>Event item to which wizard is attached.</value>
        private UserManagementEventItem EventItem
        {
            get
            {
                // The as-cast gives null for any other type, so the page expects DataObject to be
                // a UserManagementEvent.
                UserManagementEvent sharePointPeoplenandGroupsEvent = DataObject as UserManagementEvent;
                return sharePointPeoplenandGroupsEvent.EventItem;
            }
        }

        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                // Returns null when the definition is of another type; callers check for null
                // before assigning it to a row.
                UserManagementEvent sharePointPeoplenandGroupsEvent = DataObject as UserManagementEvent;
                UserManagementWizardDefinition sharePointPeoplenandGroupsEventDefinition = sharePointPeoplenandGroupsEvent.WizardDefinition as UserManagementWizardDefinition;
                return sharePointPeoplenandGroupsEventDefinition;
            }
        }

        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return _sharePointPeopleAndGroupsItem; }
            set { _sharePointPeopleAndGroupsItem = value; }
        }

        public Window AvalonWindow
        {
            get { return _avalonWindow; }
            set { _avalonWindow = value; }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created lazily and only once a host is set, using the event's credential cache;
                // until WizardHost is non-null this returns whatever the setter stored, which is
                // null by default.
                if (WizardHost != null)
                {
                    if (_sharePointValidation == null)
                        _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        public ResManager ResourceManager
        {
            get
            {
                // Created on first use and reused afterwards; Dispose releases it and clears the
                // field.
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                return _resourceManager;
            }
        }

        public CultureInfo CultureInfo
        {
            // Read at every call instead of stored, so resource lookups follow the current UI
            // culture.
            get { return CultureInfo.CurrentUICulture; }
        }
        #endregion

        #region Methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Every activation rebuilds the page: InitializePage sets the help index and texts, then
        /// LoadData rebuilds the panel from the shared item, so rows always reflect the collection.
        /// </summary>
        protected override bool OnActivate()
        {
            if (base.Wizard == null)
            {
                InitializePage();
                LoadData();
            }
            else
            {
                InitializePage();
                LoadData();
            }
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Stores the rows' fields into the collection before the wizard moves on, so edits
            // made on this page persist when another page is shown.
            Save();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // With no rows the page reports an error on the panel and fails validation; for
            // example, after Remove All the user must add a row before moving on. Save only runs
            // after this check passes.
            if (ItemCollectionPanel.Items.Count == 0)
            {
                ShowK2Error(ItemCollectionPanel, ResourceManager.GetString("errorUserOrGroupRequired", CultureInfo));
                return false;
            }
            Save();
            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            // The info tip text is read from resources with the current UI culture.
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        protected override void OnSetPluginContext()
        {
            // Re-applies the help index, resources and titles whenever the plugin context is set,
            // so they match the event's action.
            InitializePage();
            base.OnSetPluginContext();
        }

        /// <summary>
        /// Accepts a field part being added to a text box only if it passes two checks. Any part
        /// that is not an XmlFieldPart is accepted unchanged. An XmlFieldPart must validate against
        /// the embedded schema resource and must be an integration field of one of the listed item
        /// types. A failed check shows an error on the sending text box and returns false.
        /// </summary>
        private Boolean K2TextBox_AddingFieldPart(object sender, K2FieldPart part)
        {
            Boolean Valid = true;

            if (part is XmlFieldPart)
            {
                Valid = StandardValidation.EvaluateXmlFieldPartWithSchema(EventItem.Event.Activity.Process,
                                                part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
                if (!Valid)
                {
                    ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }

                // The accepted types include None, so fields with no specific item type also pass
                // this check.
                Valid = StandardValidation.IsValidSPIntegrationField(EventItem.Event.Activity.Process, part as XmlFieldPart, new ProcessFields.ItemTypes[] { ProcessFields.ItemTypes.Pages, ProcessFields.ItemTypes.Documents, ProcessFields.ItemTypes.ListItems, ProcessFields.ItemTypes.Records, ProcessFields.ItemTypes.None });
                if (!Valid)
                {
                    ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }
                return true;
            }

            return Valid;

        }

        /// <summary>
        /// Owned helpers, every row and the ribbon button are released only when disposing; the
        /// reference fields are cleared in either case before the base call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_k2Field != null)
                    _k2Field.Dispose();

                if (_modalWindow != null)
                {
                    ((IDisposable)_modalWindow).Dispose();
                    _modalWindow = null;
                }

                // Rows are disposed in a forward walk without removing any, and the Clear after
                // the loop empties the panel in one step.
                for (int i = 0; i < this.ItemCollectionPanel.Items.Count; i++)
                {
                    UIElement Item = (UIElement)this.ItemCollectionPanel.Items[i];
                    if (Item is K2Item)
                    {
                        (Item as K2Item).Dispose();
                        Item = null;
                    }
                }

                this.ItemCollectionPanel.Items.Clear();

                //Remove events
                this.Loaded -= new RoutedEventHandler(ProcessPermissionSource_Loaded);
                if (k2RibbonItem != null)
                {
                    // Removing a handler that was never attached leaves the event unchanged, so
                    // all three are detached without knowing which one this button carries.
                    k2RibbonItem.Click -= new RoutedEventHandler(CreateItem_Click);
                    k2RibbonItem.Click -= new RoutedEventHandler(RemoveItem_Click);
                    k2RibbonItem.Click -= new RoutedEventHandler(RemoveCollection_Click);
                    k2RibbonItem.Dispose();
                    k2RibbonItem = null;
                }
            }

            _sharePointPeopleAndGroupsItem = null;
            _wizardHostService = null;
            _resourceManager = null;
            _avalonWindow = null;
            _k2Field = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loaded can fire again when the page re-enters the visual tree; the early return keeps
        /// the ribbon from being built twice. The buttons are added in order: assign, separator,
        /// remove, separator, remove all.
        /// </summary>
        private void ProcessPermissionSource_Loaded(object sender, RoutedEventArgs e)
        {
            //Ribbon already built on an earlier load
            if (k2RibbonItem != null)
                return;

            //Create ribbon
            K2Ribbon MyK2Ribbon = new K2Ribbon();

            //Create Add
            Image Img = new Image();
            Img.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png);
            CreateRibbonItem(MyK2Ribbon, Img, ResourceManager.GetString("labelRibbonAssign", CultureInfo), "ADD");

            //Create seperator
            MyK2Ribbon.Items.Add(new K2RibbonSeperator());

            //Create Remove
            Img = new Image();
            Img.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png);
            CreateRibbonItem(MyK2Ribbon, Img, ResourceManager.GetString("labelRibbonRemove", CultureInfo), "REMOVE");

            //Create seperator
            MyK2Ribbon.Items.Add(new K2RibbonSeperator());

            //Create Remove all
            Img = new Image();
            Img.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png);
            CreateRibbonItem(MyK2Ribbon, Img, ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), "REMOVEALL");

            //Add ribbon to page
            this.MyRibbon.Children.Add(MyK2Ribbon);
        }

        /// <summary>
        /// Makes one button and attaches the click handler that matches ribbonItemType; an
        /// unmatched type gets no handler. Each call overwrites the k2RibbonItem field, so after
        /// the three calls in Loaded it holds the remove-all button.
        /// </summary>
        private void CreateRibbonItem(K2Ribbon k2Ribbon, Image image, String label, String ribbonItemType)
        {
            k2RibbonItem = new K2RibbonItem();
            k2RibbonItem.SetContent(label, image);
            if (ribbonItemType == "ADD")
            {
                k2RibbonItem.Click += new RoutedEventHandler(CreateItem_Click);
            }

            if (ribbonItemType == "REMOVE")
            {
                k2RibbonItem.Click += new RoutedEventHandler(RemoveItem_Click);
            }

            if (ribbonItemType == "REMOVEALL")
            {
                k2RibbonItem.Click += new RoutedEventHandler(RemoveCollection_Click);
            }

            k2Ribbon.Items.Add(k2RibbonItem);
        }

        /// <summary>
        /// Adds an empty row with no Tag; the row enters the collection only when Save later runs.
        /// For other item types nothing is added.
        /// </summary>
        private void CreateItem_Click(object sender, RoutedEventArgs e)
        {
            if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2SharePointItem)
            {
                //K2 only
                K2Item item = new K2Item(K2Item.eItemType.ProcessListItem);
                if (EventItem != null)
                {
                    item.EventItem = EventItem;
                }
                item.WizardHost = WizardHost;

                if (WizardDefinition != null)
                    item.WizardDefinition = WizardDefinition;

                item.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                item.Wizard = Wizard;
                item.InitializeK2();
                // Without a wizard the text box needs the page's own window as its parent; this is
                // null if the first constructor was used and the property was never set.
                if (Wizard == null)
                {
                    item.K2TextBox.ParentWindow = AvalonWindow;
                }
                ItemCollectionPanel.Items.Add(item);
            }
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            K2Item Item = null;
            // Walks backwards so that removing row i doesn't shift rows that are still unvisited.
            // For example, with rows 0, 1 and 2 where 0 and 2 are checked: i=2 is removed, i=1 is
            // kept and i=0 is removed.
            for (int i = this.ItemCollectionPanel.Items.Count - 1; i >= 0; i--)
            {
                //Get ListItem
                Item = this.ItemCollectionPanel.Items[i] as K2Item;
                if (Item.CheckBox.IsChecked.Value)
                {
                    //Remove List Item
                    if (Item.Tag != null)
                    {
                        if (Item.Tag is UserOrGroup)
                        {
                            //Remove Pertainer
                            SharePointPeopleAndGroupsItem.UserOrGroupCollection.Remove(Item.Tag as UserOrGroup);
                        }
                        else if (Item.Tag is K2SharePointItem)
                        {
                            //Remove K2SharePointItem
                            SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Remove(Item.Tag as K2SharePointItem);
                        }
                    }
                    this.ItemCollectionPanel.Items.Remove(Item);
                }
            }
        }

        private void RemoveCollection_Click(object sender, RoutedEventArgs e)
        {
            // Both collections and the panel are cleared together, so Save cannot bring the
            // removed entries back.
            SharePointPeopleAndGroupsItem.UserOrGroupCollection.Clear();
            SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Clear();
            this.ItemCollectionPanel.Items.Clear();
        }


        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Builds one row for each stored item and sets its Tag to that item, so that Save updates
        /// the item instead of adding a duplicate.
        /// </summary>
        private void InitializeItemCollection(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2SharePointItem)
            {
                foreach (K2SharePointItem K2SPItem in SharePointPeopleAndGroupsItem.K2SharePointItemCollection)
                {
                    K2Item item = new K2Item(K2Item.eItemType.ProcessListItem, K2SPItem.K2Field);
                    if (EventItem != null)
                    {
                        item.EventItem = EventItem;
                    }
                    item.WizardHost = WizardHost;

                    if (WizardDefinition != null)
                        item.WizardDefinition = WizardDefinition;

                    item.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                    item.Wizard = Wizard;
                    item.InitializeK2();
                    item.Tag = K2SPItem;
                    ItemCollectionPanel.Items.Add(item);
                }
            }
        }

        private void InitializePage()
        {
            //Fetch help index
            //Add User(s) to SharePoint Group(s)
            //Remove User(s) or Group(s) from SharePoint Group
            //Assign Group on Item
            //Reset Inheritance

            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersGroups)
                PageHelpIndex = "21009";
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteUsersGroups)
                PageHelpIndex = "21010";
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Permissions)
                PageHelpIndex = "21011";
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.BreakAndCopy)
                PageHelpIndex = "21012";

            InitializeResources();
            LoadPageContext();
        }

        private void LoadData()
        {
            // Clearing first keeps repeated activations from stacking duplicate rows.
            ItemCollectionPanel.Items.Clear();

            if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2SharePointItem)
            {
                // Rows are seeded from the process fields only when nothing has been stored yet;
                // once Save has run, stored items are used instead.
                if (SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Count == 0)
                {
                    // One document is reused; LoadXml replaces its content for each field.
                    XmlDocument XMLDoc = new XmlDocument();

                    foreach (XmlField mXmlField in EventItem.Event.Activity.Process.XmlFields)
                    {
                        //Exclude Form
                        if (mXmlField.Name.ToUpper() != "WORKFLOWINTEGRATIONPAGES")
                        {
                            // Fields with no metadata are skipped without being parsed.
                            if (mXmlField.MetaData.Length > 0)
                            {
                                XMLDoc.LoadXml(mXmlField.MetaData);

                                // Looks for a root element named Items; if there is none, or it
                                // has no Type attribute, the field is skipped.
                                XmlNode XmlUnderlyingNodeTypeNode = XMLDoc.SelectSingleNode("Items");
                                if (XmlUnderlyingNodeTypeNode != null)
                                {
                                    XmlAttribute XmlAttribUnderlyingNodeType = XmlUnderlyingNodeTypeNode.Attributes["Type"];
                                    if (XmlAttribUnderlyingNodeType != null)
                                    {
                                        // Type matches case-insensitively, and an empty value is
                                        // accepted; for example, Type="listItems" passes while
                                        // Type="Folders" does not.
                                        if ((XmlAttribUnderlyingNodeType.Value.ToUpper() == "PAGES") ||
                                            (XmlAttribUnderlyingNodeType.Value.ToUpper() == "DOCUMENTS") ||
                                            (XmlAttribUnderlyingNodeType.Value.ToUpper() == "LISTITEMS") ||
                                            (XmlAttribUnderlyingNodeType.Value.ToUpper() == "RECORDS") ||
                                            (XmlAttribUnderlyingNodeType.Value.ToUpper() == ""))
                                        {
                                            // Seeded rows get no Tag, so the next Save creates a
                                            // collection entry for each one, and that is how
                                            // seeded rows become stored.
                                            K2Item item = new K2Item(K2Item.eItemType.ProcessListItem, mXmlField);
                                            if (EventItem != null)
                                            {
                                                item.EventItem = EventItem;
                                            }
                                            item.WizardHost = WizardHost;

                                            if (WizardDefinition != null)
                                                item.WizardDefinition = WizardDefinition;

                                            item.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
                                            item.Wizard = Wizard;
                                            item.InitializeK2();
                                            ItemCollectionPanel.Items.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Right after seeding the collection is still empty, so this call adds no rows;
            // otherwise it supplies every row from the stored items.
            InitializeItemCollection(SharePointPeopleAndGroupsItem);
            // This runs after InitializePage has already set the same texts, so on activation the
            // titles are set twice with identical results.
            LoadPageContext();
        }

        /// <summary>
        /// Title and info-bar texts are chosen from the event's action; any other action leaves the
        /// previous texts in place.
        /// </summary>
        private void LoadPageContext()
        {
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersGroups)
            {
                pageProcessPermissionSource.TitleBarContent = ResourceManager.GetString("labelProcessPermissionSourceAddUsersAndGroupsTitleBarContent", CultureInfo);
                pageProcessPermissionSource.InfoBarContent = ResourceManager.GetString("labelProcessPermissionSourceAddUsersAndGroupsInfoBarContent", CultureInfo);
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteUsersGroups)
            {
                pageProcessPermissionSource.TitleBarContent = ResourceManager.GetString("labelProcessPermissionSourceRemoveUsersAndGroupsTitleBarContent", CultureInfo);
                pageProcessPermissionSource.InfoBarContent = ResourceManager.GetString("labelProcessPermissionSourceRemoveUsersAndGroupsInfoBarContent", CultureInfo);
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Permissions)
            {
                pageProcessPermissionSource.TitleBarContent = ResourceManager.GetString("labelProcessPermissionSourceManagePermissionsTitleBarContent", CultureInfo);
                pageProcessPermissionSource.InfoBarContent = ResourceManager.GetString("labelProcessPermissionSourceManagePermissionsInfoBarContent", CultureInfo);
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.BreakAndCopy)
            {
                pageProcessPermissionSource.TitleBarContent = ResourceManager.GetString("labelProcessPermissionSourceResetInheritanceTitleBarContent", CultureInfo);
                pageProcessPermissionSource.InfoBarContent = ResourceManager.GetString("labelProcessPermissionSourceResetInheritanceInfoBarContent", CultureInfo);

            }
        }

        /// <summary>
        /// The foreach casts every panel entry to K2Item, so the panel is expected to hold only
        /// K2Item rows. Rows without a Tag become new collection entries; tagged rows update the
        /// entry they carry. The method always returns true.
        /// </summary>
        private Boolean Save()
        {
            foreach (K2Item Item in ItemCollectionPanel.Items)
            {
                if (Item.Tag == null)
                {
                    //Save New Item

                    //Create Item
                    K2SharePointItem K2SharePointItem = new K2SharePointItem(SharePointPeopleAndGroupsItem);
                    SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Add(K2SharePointItem);

                    K2SharePointItem.K2Field = Item.K2TextBox.K2Field;

                    // Tagging the row makes later Saves take the update branch, so repeated Saves
                    // do not add the same row twice.
                    Item.Tag = K2SharePointItem as K2SharePointItem;
                }
                else
                {
                    //Update Item

                    K2SharePointItem K2SharePointItem = Item.Tag as K2SharePointItem;

                    // Copies the field currently held by the row's text box into the stored item,
                    // replacing its previous value.
                    K2SharePointItem.K2Field = Item.K2TextBox.K2Field;

                    Item.Tag = K2SharePointItem as K2SharePointItem;
                }
            }

            return true;
        }
        #endregion
    }
}
