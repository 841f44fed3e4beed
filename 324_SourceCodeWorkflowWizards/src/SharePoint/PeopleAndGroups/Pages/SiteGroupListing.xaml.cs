/*
 * Hosts a wizard page that lists the group items of the current user-management event in a
 * two-column ListView and lets the user add, edit and remove them from a ribbon. The event's
 * SharePointPeopleAndGroupsItemCollection is the single source of data. ConfigureItemCollection
 * turns it into a DataSet whose rows carry each item's InternalID, and every change (mini-wizard
 * OK, remove, remove all) edits the collection first and then rebuilds the view from it. Adding
 * and editing open a modal mini-wizard whose pages depend on the event action; its OK, Finish and
 * Cancel handlers report back through a flag that is read after the window is shown. Activation
 * reloads the data, and validation requires at least one row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using K2Field                              = SourceCode.Workflow.Authoring.K2Field;
using Shared                               = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;
using UserManagementEvent                  = SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent;
using SharePointPeopleAndGroupsItem        = SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem;
using SharePointPeopleAndGroupsItemWithK2  = SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItemWithK2;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
  public partial class SiteGroupListing : WizardFramework.WizardPage
  {
    /// <summary>
    /// Backing field for WizardHost; the mini-wizard pages and SharePointValidation get the host
    /// through that property.
    /// </summary>
    public Framework.IWizardHostService               _IWizardHostService;
    /// <summary>
    /// Backing field for SharePointPeopleAndGroupsItem, the item the add or edit flow is working on
    /// and the one MyOK appends when _bIsNewItem is set.
    /// </summary>
    public Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem  _SharePointPeopleAndGroupsItem;
    #region Private Members
    private WizardFramework.Localization.ResManager             _resourceManager;
    private Framework.IWizardHostService              _wizardHostService;
    private Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
    /// <summary>
    /// True during the assign flow and false during editing; MyOK appends the current item to the
    /// collection only when it is true.
    /// </summary>
    private bool                              _bIsNewItem;
    /// <summary>
    /// Key of the column sorted last; GridViewColumnHeader_Click compares the clicked header text
    /// with it to decide between toggling the direction and restarting in ascending order.
    /// </summary>
    private string                            _sortColumnName                  = "name";
    /// <summary>
    /// DataSet bound as the ListView's DataContext; CreatePeopleAndGroupsContext builds it once,
    /// and later rebuilds clear and refill it.
    /// </summary>
    private DataSet                           _peopleAndGroupsContext;
    private DataTable                         _peopleAndGroupsTable;
    /// <summary>
    /// Row most recently created while filling the table, or the row last double-clicked.
    /// </summary>
    private DataRow                           _peopleAndGroupsRow;
    /// <summary>
    /// Ribbon built on the first load; a non-null value tells SiteGroupListing_Loaded that the
    /// buttons already exist.
    /// </summary>
    private WizardFramework.Controls.K2Ribbon _k2Ribbon;
    /// <summary>
    /// Holds each ribbon button while the ribbon is built, so after loading it refers to the last
    /// one, Remove All.
    /// </summary>
    private WizardFramework.Controls.K2RibbonItem _k2RibbonItem;
    private Wizards.SharePoint.Common.SharePointValidation _sharePointValidation;
    /// <summary>
    /// Direction applied together with _sortColumnName; it starts as Ascending, the default value
    /// of ListSortDirection.
    /// </summary>
    private ListSortDirection                 _sortDirection;
    /// <summary>
    /// Pages of the mini-wizard shown last; Dispose disposes them with this page.
    /// </summary>
    private Framework.IWizardPage[]           wizardPageCollection;
    /// <summary>
    /// Modal window of the last mini-wizard; its OK and Finish buttons are wired to MyOK and its
    /// Cancel button to MyCancel.
    /// </summary>
    private Framework.IModalWindow            modalWindow;
    /// <summary>
    /// Set by MyOK, and cleared by MyCancel and before each Show; RunMiniWizard reads it after Show
    /// to decide whether to commit the edit.
    /// </summary>
    private bool                              MyIModalWindowContinue;
    #endregion

    /// <summary>
    /// Wires the Loaded handler that builds the ribbon, and gives grid columns 0 and 1 cell
    /// templates bound to COLUMNName and COLUMNSharePointSite, the names of the first two DataTable
    /// columns that CreatePeopleAndGroupsContext creates.
    /// </summary>
    public SiteGroupListing(Framework.PersistableContainerObject obj)
      : base(obj)
    {
      InitializeComponent();
      this.Loaded += new RoutedEventHandler(SiteGroupListing_Loaded);


      // Enable drouping
      LvSiteGroupListing.Focusable  = true;
      LvSiteGroupListing.AllowDrop  = true;

      // Initialize Factory (Setup Columns to use fieldpart renderer)
      InitializeLvFactory(LvSiteGroupListing, "COLUMNName", 0);
      InitializeLvFactory(LvSiteGroupListing, "COLUMNSharePointSite", 1);
    }

    #region Public Properties

    /// <summary>
    /// Uses an as-cast, so if DataObject is not a UserManagementEvent the member access throws
    /// NullReferenceException. The value is read on each access and never cached.
    /// </summary>
    private Design.SharePoint.PeopleAndGroups.UserManagementEventItem EventItem
    {
      get { return (base.DataObject as UserManagementEvent).EventItem; }
    }

    public Framework.IWizardHostService WizardHost
    {
      get { return _IWizardHostService; }
      set { _IWizardHostService = value; }
    }

    public Design.SharePoint.PeopleAndGroups.UserManagementWizardDefinition WizardDefinition
    {
      // A hard cast on DataObject followed by an as-cast on WizardDefinition: a wrong data object
      // throws, while a definition of another type yields null.
      get { return (((UserManagementEvent)base.DataObject).WizardDefinition) as Design.SharePoint.PeopleAndGroups.UserManagementWizardDefinition; }
    }

    public Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
    {
      get { return _SharePointPeopleAndGroupsItem; }
      set { _SharePointPeopleAndGroupsItem = value; }
    }

    public Wizards.SharePoint.Common.SharePointValidation SharePointValidation
    {
      get
      {
        // Created lazily on first read, and only once a WizardHost is set; before that the getter
        // returns null unless a value was assigned through the setter. EventItem's CredentialCache
        // is captured at creation time.
        if (WizardHost != null && _sharePointValidation == null)
          _sharePointValidation = new SharePoint.Common.SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
        return _sharePointValidation;
      }
      set { _sharePointValidation = value; }
    }

    public WizardFramework.Localization.ResManager ResourceManager
    {
      get
      {
        // Created on first use from the named resource base and then reused; Dispose releases it
        // and clears the field, so a later read would build a new one.
        if (_resourceManager == null)
          _resourceManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
        return _resourceManager;
      }
    }

    public CultureInfo CultureInfo
    {
      // Read on each access, so resource lookups follow any change to the current UI culture.
      get { return CultureInfo.CurrentUICulture; }
    }
    #endregion

    #region Protected & Internal Methods
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    /// <summary>
    /// Each activation rebuilds the list from the event's collection and resets the title texts
    /// before base activation runs.
    /// </summary>
    protected override bool OnActivate()
    {
      LoadData();
      return base.OnActivate();
    }

    protected override bool OnDeactivate()
    {
      Save();
      return base.OnDeactivate();
    }

    /// <summary>
    /// Validation needs at least one row. For example, an empty collection shows
    /// errorSiteGroupListingRequired on the list and returns false without calling Save or
    /// base.OnValidate; with rows, any earlier error is hidden and base validation decides.
    /// </summary>
    protected override bool OnValidate()
    {
      bool isValid = true;

      if (LvSiteGroupListing.Items.Count == 0)
      {
        ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorSiteGroupListingRequired", CultureInfo));
        isValid = false;
      }
      else
        HideK2Error(LvSiteGroupListing);

      if (isValid)
      {
        Save();
        return base.OnValidate();
      }
      else
        return false;
    }

    /// <summary>
    /// The info tip is the resource string with this key in the current UI culture.
    /// </summary>
    protected internal virtual string OnGetInfoTipText()
    {
      return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
    }

    /// <summary>
    /// InitializePage runs only after the base has applied the plugin context; it loads data, then
    /// applies resources and column headers.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      base.OnSetPluginContext();
      InitializePage();
    }

    /// <summary>
    /// Releases the resources, detaches the ribbon and modal window handlers, disposes the
    /// mini-wizard pages and detaches Loaded. The fields are nulled whether or not disposing is
    /// true, before base.Dispose runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_resourceManager != null)
          _resourceManager.Dispose();
        if (_sharePointValidation != null) 
          _sharePointValidation.Dispose();
        if (_k2Ribbon != null)            
          _k2Ribbon = null;
        if (_k2RibbonItem != null)
        {
          // Removing a delegate with -= matches by target and method, and removing one that was
          // never attached has no effect, so all four removals can run against a single item.
          _k2RibbonItem.Click   -= new RoutedEventHandler(RunMiniWizard_Click);
          _k2RibbonItem.Click   -= new RoutedEventHandler(EditMiniWizard_Click);
          _k2RibbonItem.Click   -= new RoutedEventHandler(Remove_Click);
          _k2RibbonItem.Click   -= new RoutedEventHandler(Remove_All_Click);
          _k2RibbonItem.Dispose(); 
          _k2RibbonItem = null; 
        }

        if (modalWindow != null)
        {
          modalWindow.OKClicked        -= new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyOK);
          modalWindow.FinishClicked    -= new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyOK);
          modalWindow.CancelClicked    -= new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyCancel);
          ((IDisposable)modalWindow).Dispose();
          modalWindow = null;
          
        }

        if (_peopleAndGroupsContext != null) _peopleAndGroupsContext.Dispose();
        if (_peopleAndGroupsTable != null) _peopleAndGroupsTable.Dispose();

        if (wizardPageCollection != null)
        {
          foreach (Framework.IWizardPage wp in wizardPageCollection)
            wp.Dispose();
        }

        

        // Base Events
        this.Loaded -= new RoutedEventHandler(SiteGroupListing_Loaded);
      }
      _sharePointPeopleAndGroupsItem = null;
      _IWizardHostService = null;

      _resourceManager = null;
      _peopleAndGroupsContext = null;
      _peopleAndGroupsRow = null;
      _peopleAndGroupsTable = null;
      _sharePointValidation = null;
      wizardPageCollection = null;

      base.Dispose(disposing);
    }

    #endregion

    #region Events
    private void SiteGroupListing_Loaded(object sender, RoutedEventArgs e)
    {
      //Ribbon already built on an earlier load
      if (_k2Ribbon != null)
        return;

      #region Toolbar Initialization

      // Items are added in this order: 0 Assign, 1 separator, 2 Edit, 3 separator, 4 Remove, 5
      // separator, 6 Remove All. The indexes 2, 4 and 6 used below and in
      // LvSiteGroupListing_SelectionChanged depend on this order, and inserting an item shifts
      // them. Edit, Remove and Remove All start disabled, while Assign stays enabled.
      _k2Ribbon = new WizardFramework.Controls.K2Ribbon();

      Image img = null;
      img = new Image();
      // Each button icon is a PNG bitmap built from an SPSharedResources entry.
      img.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
        SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);
      _k2RibbonItem = new WizardFramework.Controls.K2RibbonItem();
      _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonAssign", CultureInfo), img);
      _k2RibbonItem.Click += new RoutedEventHandler(RunMiniWizard_Click);
      _k2Ribbon.Items.Add(_k2RibbonItem);
      _k2Ribbon.Items.Add(new WizardFramework.Controls.K2RibbonSeperator());

      img = new Image();
      img.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
        SPSharedResources.Edit, System.Drawing.Imaging.ImageFormat.Png);
      _k2RibbonItem = new WizardFramework.Controls.K2RibbonItem();
      _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonEdit", CultureInfo), img);
      _k2RibbonItem.Click += new RoutedEventHandler(EditMiniWizard_Click);
      _k2Ribbon.Items.Add(_k2RibbonItem);
      _k2Ribbon.Items.Add(new WizardFramework.Controls.K2RibbonSeperator());

      img = new Image();
      img.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
        SPSharedResources.Delete, System.Drawing.Imaging.ImageFormat.Png);
      _k2RibbonItem = new WizardFramework.Controls.K2RibbonItem();
      _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemove", CultureInfo), img);
      _k2RibbonItem.Click += new RoutedEventHandler(Remove_Click);
      _k2Ribbon.Items.Add(_k2RibbonItem);
      _k2Ribbon.Items.Add(new WizardFramework.Controls.K2RibbonSeperator());

      img = new Image();
      img.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
        SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
      _k2RibbonItem = new WizardFramework.Controls.K2RibbonItem();
      _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), img);
      _k2RibbonItem.Click += new RoutedEventHandler(Remove_All_Click);
      _k2Ribbon.Items.Add(_k2RibbonItem);

      (_k2Ribbon.Items[2] as WizardFramework.Controls.K2RibbonItem).IsEnabled = false;
      (_k2Ribbon.Items[4] as WizardFramework.Controls.K2RibbonItem).IsEnabled = false;
      (_k2Ribbon.Items[6] as WizardFramework.Controls.K2RibbonItem).IsEnabled = false;
      
      // The ribbon is placed in the SiteGroupListingRibbon panel only on the first load.
      SiteGroupListingRibbon.Children.Add(_k2Ribbon);

      #endregion
    }

    /// <summary>
    /// Any selection change enables Edit, Remove and Remove All (items 2, 4 and 6), even one that
    /// empties the selection, so the click handlers check the selection count themselves.
    /// </summary>
    private void LvSiteGroupListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      (_k2Ribbon.Items[2] as WizardFramework.Controls.K2RibbonItem).IsEnabled = true;
      (_k2Ribbon.Items[4] as WizardFramework.Controls.K2RibbonItem).IsEnabled = true;
      (_k2Ribbon.Items[6] as WizardFramework.Controls.K2RibbonItem).IsEnabled = true;
    }

    /// <summary>
    /// Marks the flow as new so that MyOK appends the item. In AddNew mode a fresh item typed as
    /// SharePointGroup is created; in other modes the item currently held in
    /// SharePointPeopleAndGroupsItem goes to the mini-wizard as it is.
    /// </summary>
    private void RunMiniWizard_Click(object sender, RoutedEventArgs e)
    {
      _bIsNewItem = true;

      if (this.Wizard.WizardMode.Equals(Framework.WizardModes.AddNew))
      {
        SharePointPeopleAndGroupsItem = new Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem();
        SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup;
      }

      RunMiniWizard(SharePointPeopleAndGroupsItem);
    }

    private void EditMiniWizard_Click(object sender, RoutedEventArgs e)
    {
      // Editing works on a clone, so Cancel leaves the item in the collection untouched.
      _bIsNewItem = false;
      if (LvSiteGroupListing.SelectedItems.Count == 0)
      {
        ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorSiteGroupListingRequired", CultureInfo));
        return;
      }

      DataRowView dataRowView = LvSiteGroupListing.SelectedItem as DataRowView;
      IList items = LvSiteGroupListing.SelectedItems;
      Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItemTemp = null;

      // all selected rows must refer to the same item
      foreach (Object ro in items)
      {
        // Column 2 holds the InternalID as text; new Guid parses it back and throws
        // FormatException if it is not a Guid string.
        dataRowView = ro as DataRowView;

        // For each row, the matching collection item becomes SharePointPeopleAndGroupsItem, and
        // the first match of the whole loop is kept in the temp variable.
        foreach (Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem m in EventItem.SharePointPeopleAndGroupsItemCollection)
        {
          if (m.InternalID == new Guid(dataRowView[2].ToString()))
          {
            if (SharePointPeopleAndGroupsItemTemp == null)
              SharePointPeopleAndGroupsItemTemp = m;

            SharePointPeopleAndGroupsItem = m;
          }
        }

        // For example, with rows for items A and B selected, the first row sets both values to A.
        // The second row sets the property to B, which differs from A, so the mismatch error is
        // shown and nothing opens. Several rows of the same item pass.
        if (!SharePointPeopleAndGroupsItem.Equals(SharePointPeopleAndGroupsItemTemp))
        {
          ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorUserOrGroupListingItemMismatch", CultureInfo));
          return;
        }
      }
  
      if (SharePointPeopleAndGroupsItem != null)
      {
      
        // The clone keeps the original InternalID so that UpdateCollection can find and replace
        // the original once the mini-wizard commits; on cancel the original stays in the
        // collection unchanged.
        Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem clone = SharePointPeopleAndGroupsItem.Clone<Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem>();
        clone.InternalID = SharePointPeopleAndGroupsItem.InternalID;
        RunMiniWizard(clone);

       
        // Afterwards the property holds a fresh copy of the edited clone with the same InternalID,
        // not the instance that UpdateCollection placed in the collection.
        SharePointPeopleAndGroupsItem = clone.Clone<Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem>();
        SharePointPeopleAndGroupsItem.InternalID = clone.InternalID;
        
      }
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
      SharePointPeopleAndGroupsItem = null;
      if (LvSiteGroupListing.SelectedItems.Count == 0)
      {
        ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorSiteGroupListingRequired", CultureInfo));
        return;
      }

      DataRowView dataRowView = LvSiteGroupListing.SelectedItem as DataRowView;
      IList items = LvSiteGroupListing.SelectedItems;

      // Each selected row removes the first collection item with that row's InternalID; break ends
      // the inner enumeration right after Remove, so the changed collection is not enumerated
      // further. The table is rebuilt once, after all removals.
      foreach (Object ro in items)
      {
        dataRowView = ro as DataRowView;

        foreach (Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem itemObject in EventItem.SharePointPeopleAndGroupsItemCollection)
        {
          if (itemObject.InternalID == new Guid(dataRowView[2].ToString()))
          {
            EventItem.SharePointPeopleAndGroupsItemCollection.Remove(itemObject);
            break;
          }
        }
      }

      ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
    }

    private void Remove_All_Click(object sender, RoutedEventArgs e)
    {
      // Empties the event's collection; the rebuild then leaves an empty list, so OnValidate fails
      // until an item is added.
      EventItem.SharePointPeopleAndGroupsItemCollection.Clear();
      ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
    }

    /// <summary>
    /// Opens the edit flow only when Shared.IsListViewItemSelected accepts the event and a row is
    /// selected; it records the row at SelectedIndex before delegating to EditMiniWizard_Click.
    /// </summary>
    public void LvSiteGroupListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (Shared.IsListViewItemSelected(e))
      {

        if (LvSiteGroupListing.SelectedItems.Count == 0)
        {
          ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorSiteGroupListingRequired", CultureInfo));
          return;
        }

        _peopleAndGroupsRow = (this.LvSiteGroupListing.Items[this.LvSiteGroupListing.SelectedIndex] as DataRowView).Row;
        EditMiniWizard_Click(sender, e);
      }
    }

    /// <summary>
    /// Builds a cell template whose visual tree is a FieldPartRenderer with K2FieldProperty bound
    /// to ColumnID on the row, and sets it on grid column Index, which must already exist in the
    /// view.
    /// </summary>
    private void InitializeLvFactory(ListView Lv, String ColumnID, int Index)
    {
      FrameworkElementFactory baseElementFactory = new FrameworkElementFactory(typeof(WizardFramework.Controls.FieldPartRenderer));
      baseElementFactory.SetValue(WizardFramework.Controls.FieldPartRenderer.K2FieldProperty, new Binding(ColumnID));
      DataTemplate template = new DataTemplate(typeof(WizardFramework.Controls.FieldPartRenderer));
      template.VisualTree = baseElementFactory;
      (Lv.View as GridView).Columns[Index].CellTemplate = template;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Called from OnSetPluginContext; PageHelpIndex is the help topic key. Data is loaded first,
    /// then resources are applied to the page and the column headers are localized again.
    /// </summary>
    private void InitializePage()
    {
      this.PageHelpIndex = "21017";
      LoadData();
      InitializeResources();
      LocalizeHeaderCollection();
    }

    private void LoadData()
    {
      ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
      // Only Create and Delete set the title and info texts; other actions keep whatever the page
      // already shows.
      if (EventItem.Action.Equals(Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Create))
      {
        this.TitleBarContent = ResourceManager.GetString("labelSiteGroupListing_TitleBarContent_CreateSharePointGroup", CultureInfo);
        this.InfoBarContent = ResourceManager.GetString("labelSiteGroupListing_InfoBarContent_CreateSharePointGroup", CultureInfo);
      }
      else if (EventItem.Action.Equals(Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Delete))
      {
        this.TitleBarContent = ResourceManager.GetString("labelSiteGroupListing_TitleBarContent_DeleteSharePointGroup", CultureInfo);
        this.InfoBarContent = ResourceManager.GetString("labelSiteGroupListing_InfoBarContent_DeleteSharePointGroup", CultureInfo);
      }
      
    }

    private void InitializeResources()
    {
      ResourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Rebuilds the view from the collection. Clear on the existing DataSet removes its rows but
    /// keeps the table schema, so CreatePeopleAndGroupsContext only appends rows; without the Clear
    /// every rebuild would duplicate the rows.
    /// </summary>
    private void ConfigureItemCollection(Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
    {
      // Initialize User and Groups header collection
      LocalizeHeaderCollection();

      // User and Group event item content

      // Create CALRELIO field data from user and group collection
      if (_peopleAndGroupsContext != null) _peopleAndGroupsContext.Clear();
      _peopleAndGroupsContext = CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection);
      LvSiteGroupListing.DataContext = _peopleAndGroupsContext;
      // UpdateLayout runs only when there are rows to lay out.
      if (LvSiteGroupListing.Items.Count > 0)
        LvSiteGroupListing.UpdateLayout();
    }

    /// <summary>
    /// The header text also serves as the sort key in GridViewColumnHeader_Click.
    /// </summary>
    private void LocalizeHeaderCollection()
    {
      (LvSiteGroupListing.View as GridView).Columns[0].Header = ResourceManager.GetString("labelColumnName", CultureInfo);
      (LvSiteGroupListing.View as GridView).Columns[1].Header = ResourceManager.GetString("labelColumnSharePointSite", CultureInfo);
    }


    /// <summary>
    /// These helpers write to _peopleAndGroupsTable, so CreatePeopleAndGroupsContext must have
    /// created it; otherwise they throw NullReferenceException.
    /// </summary>
    private void CreateColumnCollection()
    {
      CreateColumn("COLUMNName");
      CreateColumn("COLUMNSharePointSite");
    }

    /// <summary>
    /// Adds a column typed K2Field, like the two display columns.
    /// </summary>
    private void CreateK2FieldColumn(String ColumnBindingName)
    {
      DataColumn column = new DataColumn(ColumnBindingName, typeof(K2Field));
      _peopleAndGroupsTable.Columns.Add(column);
    }

    /// <summary>
    /// Rows.Add throws ArgumentException if the row belongs to another table or is already in this
    /// one.
    /// </summary>
    private void CreateColumnCollectionContent(DataRow Content)
    {
     _peopleAndGroupsTable.Rows.Add(Content);
    }


    /// <summary>
    /// The schema is built once: COLUMNName and COLUMNSharePointSite typed K2Field with localized
    /// captions, then InternalID with no type, which DataColumn stores as string. The edit and
    /// remove handlers read positions 0, 1 and 2 back, for example dataRowView[2].
    /// </summary>
    private DataSet CreatePeopleAndGroupsContext(Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
    {
      // Create context
      if (_peopleAndGroupsContext == null)
      {
        _peopleAndGroupsContext = new DataSet();
        _peopleAndGroupsRow = null;

        // Create Table
        _peopleAndGroupsTable = _peopleAndGroupsContext.Tables.Add("PeopleAndGroupsTable");

        // Create columns
        DataColumn column = new DataColumn("COLUMNName", typeof(K2Field));
        column.Caption = ResourceManager.GetString("labelColumnName", CultureInfo);
        _peopleAndGroupsTable.Columns.Add(column);

        column = new DataColumn("COLUMNSharePointSite", typeof(K2Field));
        column.Caption = ResourceManager.GetString("labelColumnSharePointSite", CultureInfo);
        _peopleAndGroupsTable.Columns.Add(column);

        column = new DataColumn("InternalID");
        _peopleAndGroupsTable.Columns.Add(column);
      }
      
     
      // Rows are filled only in AddNew mode; in any other mode the table stays empty after the
      // caller's Clear.
      if (this.Wizard.WizardMode.Equals(Framework.WizardModes.AddNew))
      {

        foreach (SharePointPeopleAndGroupsItem item in SharePointPeopleAndGroupsItemCollection)
        {
          _peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();
          // Each item yields one row (group name, site, InternalID), in collection order.
          _peopleAndGroupsRow[0] = item.SharePointGroup.Name;
          _peopleAndGroupsRow[1] = item.SharePointSite;  
          _peopleAndGroupsRow[2] = item.InternalID;
          _peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
        }
      }

      return _peopleAndGroupsContext;
    }


    /// <summary>
    /// Adds a column of the default type, string.
    /// </summary>
    private void CreateColumn(String ColumnBindingName)
    {
      DataColumn column = new DataColumn(ColumnBindingName);
      _peopleAndGroupsTable.Columns.Add(column);
    }

    /// <summary>
    /// Creates a row with only the named column set, leaving the others null; an unknown column
    /// name throws ArgumentException.
    /// </summary>
    private void CreateColumnContent(String Column, String Content)
    {
      DataRow row = _peopleAndGroupsTable.NewRow();
      row[Column] = Content;
      _peopleAndGroupsTable.Rows.Add(row);
    }

    /// <summary>
    /// Fills columns by position. For example, a two-element array fills columns 0 and 1 and leaves
    /// InternalID null; more entries than columns throws IndexOutOfRangeException.
    /// </summary>
    private void CreateColumnContent(String[] Content)
    {
      DataRow row = _peopleAndGroupsTable.NewRow();
      for (int x = 0; x < Content.Length; x++)
        row[x] = Content[x];
      _peopleAndGroupsTable.Rows.Add(row);
    }


    /// <summary>
    /// The parameter hides the property of the same name. The pages get the argument, which is the
    /// clone during editing, while MyOK appends the property. The Create action shows four pages
    /// and Delete shows only SiteGroupSource, all sharing the same item and host.
    /// </summary>
    private void RunMiniWizard(Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
    {
      try
      {
        // Site Group Source
        SiteGroupSource SiteGroupSource = new SiteGroupSource(EventItem.Event);
        SiteGroupSource.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
        SiteGroupSource.WizardHost = WizardHost;

        // Create SharePoint new Site Group page
        SiteGroupProperties SiteGroupProperties = null;
        SiteGroupSettings SiteGroupSettings = null;
        SiteGroupMembershipSettings SiteGroupMembershipSettings = null;

        if (this.EventItem.Action.Equals(Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Create))
        {
          // Create SharePoint new Site Group page
          SiteGroupProperties = new SiteGroupProperties(EventItem.Event);
          SiteGroupProperties.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
          SiteGroupProperties.WizardHost = WizardHost;

          // Create SharePoint new Site Group page
          SiteGroupSettings = new SiteGroupSettings(EventItem.Event);
          SiteGroupSettings.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
          SiteGroupSettings.WizardHost = WizardHost;

          // Create SharePoint new Site Group page
          SiteGroupMembershipSettings = new SiteGroupMembershipSettings(EventItem.Event);
          SiteGroupMembershipSettings.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
          SiteGroupMembershipSettings.WizardHost = WizardHost;


          wizardPageCollection = new Framework.IWizardPage[] { SiteGroupSource, SiteGroupProperties, SiteGroupSettings, SiteGroupMembershipSettings };
        }
        else if (this.EventItem.Action.Equals(Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Delete))
          wizardPageCollection = new Framework.IWizardPage[] { SiteGroupSource};

        
        // The window is 560 by 380, and the pages appear in array order.
        modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);

        if (this.EventItem.Action.Equals(Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Create))
        {
          // ParentWindow is set only after ShowModalWindow returns the window object; these pages
          // exist only for Create, so the same action check guards them.
          SiteGroupProperties.K2TXTSharePointGroup.ParentWindow = (Window)modalWindow.AvalonWindowObject;
          SiteGroupProperties.K2TXTSharePointGroupComment.ParentWindow = (Window)modalWindow.AvalonWindowObject;
          SiteGroupProperties.K2TXTSharePointGroupOwner.ParentWindow = (Window)modalWindow.AvalonWindowObject;
          SiteGroupMembershipSettings.K2TXTMembershipRequestEmail.ParentWindow = (Window)modalWindow.AvalonWindowObject;
        }

        SiteGroupSource.K2TxTSharePointGroup.ParentWindow = (Window)modalWindow.AvalonWindowObject;
        SiteGroupSource.K2TxTSharePointSite.ParentWindow = (Window)modalWindow.AvalonWindowObject;
      modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowSiteGroupBrowserTitle", CultureInfo));
        modalWindow.OKClicked      += new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyOK);
        modalWindow.FinishClicked  += new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyOK);
        modalWindow.CancelClicked  += new EventHandler<Framework.ModalWindowButtonClickEventArgs>(MyCancel);
        // An undo transaction is enabled on the event's process before the window is shown.
        modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);
        // Resetting the flag right before Show keeps an OK from an earlier run from committing
        // this one.
        MyIModalWindowContinue = false;
        modalWindow.EnableStandardWizardBehaviour();
        modalWindow.ShowButton(Framework.ModalWindowButtonTypes.Finish);
        modalWindow.ShowButton(Framework.ModalWindowButtonTypes.Ok);
        modalWindow.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
        modalWindow.ShowButton(Framework.ModalWindowButtonTypes.Help);
        modalWindow.Show();
     
        // On OK or Finish the item is unlocked, replaces its collection entry by InternalID, and
        // the list is rebuilt; on Cancel it is only unlocked.
        if (MyIModalWindowContinue)
        {
          UnLockForEdit(SharePointPeopleAndGroupsItem);
          UpdateCollection(SharePointPeopleAndGroupsItem);
          ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
        }
        else
          UnLockForEdit(SharePointPeopleAndGroupsItem);
      }
      catch
      {
        // Any exception from building, showing or committing ends in a single generic error on the
        // list, and nothing is rethrown.
        ShowK2Error(LvSiteGroupListing, ResourceManager.GetString("errorSharePointWizardGroupException", CultureInfo));
      }
    }

    /// <summary>
    /// Handles both OK and Finish. For a new item it appends the property's item;
    /// RunMiniWizard_Click passed that same instance, so UpdateCollection later finds it by
    /// InternalID.
    /// </summary>
    public void MyOK(object sender, Framework.ModalWindowButtonClickEventArgs e)
    {

      if( this._bIsNewItem)
        EventItem.SharePointPeopleAndGroupsItemCollection.Add(SharePointPeopleAndGroupsItem);

      MyIModalWindowContinue = true;
    }

    public void MyCancel(object sender, Framework.ModalWindowButtonClickEventArgs e)
    {
      MyIModalWindowContinue = false;
    }

    /// <summary>
    /// Lock flags are cleared only when the item itself is locked. Each locked entry in
    /// UserOrGroupCollection and K2UserOrGroupCollection is then unlocked, and the item last.
    /// </summary>
    private void UnLockForEdit(Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      if (sharePointPeopleAndGroupsItem.IsLockedForEdit)
      {
        foreach (Design.SharePoint.PeopleAndGroups.UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
        {
          if (userOrGroup.IsLockedForEdit)
            userOrGroup.IsLockedForEdit = false;
        }

        foreach (Design.SharePoint.PeopleAndGroups.K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
        {
          if (k2UserOrGroup.IsLockedForEdit)
            k2UserOrGroup.IsLockedForEdit = false;
        }

        sharePointPeopleAndGroupsItem.IsLockedForEdit = false;
      }
    }

    /// <summary>
    /// Replaces the first entry whose InternalID matches by removing it and adding the given
    /// instance, which moves it to the end: editing B in [A, B, C] gives [A, C, B']. With no match
    /// nothing changes, and break stops the loop once the collection has changed.
    /// </summary>
    private void UpdateCollection(Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      for (int x = 0; x < EventItem.SharePointPeopleAndGroupsItemCollection.Count; x++)
      {
        Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem item = EventItem.SharePointPeopleAndGroupsItemCollection[x];
        if (item.InternalID == sharePointPeopleAndGroupsItem.InternalID)
        {
          EventItem.SharePointPeopleAndGroupsItemCollection.Remove(item);
          EventItem.SharePointPeopleAndGroupsItemCollection.Add(sharePointPeopleAndGroupsItem);
          break;
        }
      }
    }

    private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
    {
      // Ignores clicks that do not come from a header with a column, such as the grid view's
      // padding header, whose Column is null.
      if (e.OriginalSource == null ||
        !(e.OriginalSource is GridViewColumnHeader) || (e.OriginalSource as GridViewColumnHeader).Column == null)
        return;

      // The sort key is the localized header text passed to Shared.SetListViewSorting. For
      // example, clicking Name once sorts it ascending, clicking it again sorts descending, and
      // clicking Site then restarts at ascending.
      string sortColumnName = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();
      if (sortColumnName.Equals(_sortColumnName))
      {
        // toggle sorting order for same column
        if (this._sortDirection == ListSortDirection.Descending)
          _sortDirection = ListSortDirection.Ascending;
        else
          _sortDirection = ListSortDirection.Descending;
      }
      else
      {
        // new column to sort
        _sortColumnName = sortColumnName;
        _sortDirection = ListSortDirection.Ascending;
      }

      Shared.SetListViewSorting(LvSiteGroupListing, _sortColumnName, _sortDirection);
    }

    /// <summary>
    /// Reports success without changing anything; OnValidate and OnDeactivate still call it.
    /// </summary>
    private bool Save()
    {
      return true;
      
    }
    #endregion
  }
}
