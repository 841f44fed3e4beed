/*
 * A wizard page that edits the list of users and groups for one SharePoint people-and-groups item
 * of a user management event. On activation it sets up the user field box and the title texts,
 * then turns the item's UserOrGroup and K2UserOrGroup collections into K2Item rows in
 * ItemCollectionPanel. Each row's Tag points at its model object. Ribbon buttons add, remove or
 * clear rows together with the matching model entries. Save copies row text back through the Tags
 * and runs when the page deactivates or passes validation. OnValidate rejects empty rows,
 * duplicates on the page, duplicates against other items in the event with the same target, and
 * groups placed in a group.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Startup.Common;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;

using SourceCode.Framework;
using System.Windows.Markup;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
  public partial class PermissionDestination : WizardPage
  {
    #region Declarations

    /// <summary>
    /// Window used as the parent of new rows' text boxes when the page runs without a Wizard; it is
    /// set by the second constructor or through the AvalonWindow property.
    /// </summary>
    private Window _avalonWindow;
    private IWizardHostService _wizardHostService;
    /// <summary>
    /// The item being edited. Every row, save and check works on it, and InitializePage reads it
    /// without a null check, so it must be set before the page activates.
    /// </summary>
    private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
    private ResManager _resourceManager;
    SourceCode.SharePoint.WebServices.K2SPWeb _k2SPWeb;

    /// <summary>
    /// Working counter shared by each Evaluate*ItemCollection pair: the outer method resets it for
    /// each row and the inner overload counts every row that matches, the row itself included when
    /// it matches itself.
    /// </summary>
    private int _matchCount = 0;
    /// <summary>
    /// Working counter for the group-in-group check, reset for each row before
    /// EvaluateUserOrGroupItemCollectionForGroup adds to it.
    /// </summary>
    private int _groupMatchCount = 0;

    /// <summary>
    /// Error flag for the current OnValidate run. It is reset at the start and set by the
    /// empty-row, cross-item and duplicate checks, which keep running after one sets it so that
    /// every offending row gets marked.
    /// </summary>
    private bool _bError = false;

    /// <summary>
    /// Dialog state for creating a user field: the modal window, the text box page shown in it and
    /// the field it edits. They are created in CMDUserFieldCreate_Click and released in Dispose.
    /// </summary>
    private IModalWindow _modalWindow;
    private SingleTextBox _k2TextBoxWindow;
    private PersistableObject _k2Field;
    private DialogWindow _sharePointBrowserWindow;
    public K2Field _inputK2Field;

    private SharePointValidation _sharePointValidation;
    /// <summary>
    /// Set by the dialog's Cancel handler so that the close and OK handlers skip field creation;
    /// cleared each time the dialog opens.
    /// </summary>
    private bool _bCreateUserFieldCancelled = false;
    private bool _eventK2TxTUserField = false;

    /// <summary>
    /// Last ribbon item created. CreateRibbonItem overwrites it on each call, and a non-null value
    /// tells the Loaded handler that the ribbon already exists.
    /// </summary>
    SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem k2RibbonItem;

    #endregion

    #region Constructors

    /// <summary>
    /// Hooks Loaded so that the ribbon is built once the page is in the visual tree. AvalonWindow
    /// stays null with this constructor.
    /// </summary>
    public PermissionDestination(PersistableContainerObject obj)
      : base(obj)
    {
      this.InitializeComponent();
      this.Loaded += new System.Windows.RoutedEventHandler(PermissionDestination_Loaded);
    }

    /// <summary>
    /// Also stores the window that rows created without a Wizard give their text boxes as parent
    /// window.
    /// </summary>
    public PermissionDestination(PersistableContainerObject obj, Window avalonWindow)
      : base(obj)
    {
      this.InitializeComponent();
      this.AvalonWindow = avalonWindow;
      this.Loaded += new System.Windows.RoutedEventHandler(PermissionDestination_Loaded);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Event item that owns all SharePoint items of this event. DataObject is cast with as, so if
    /// it is not a UserManagementEvent, reading EventItem on the null result throws
    /// NullReferenceException.
    /// </summary>
    private Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEventItem EventItem
    {
      get
      {
        return (this.DataObject as UserManagementEvent).EventItem;
      }
    }

    public IWizardHostService WizardHost
    {
      get
      {
        return _wizardHostService;
      }
      set
      {
        _wizardHostService = value;
      }
    }

    /// <summary>
    /// Cast with as, so the value is null when the definition is of another type; the row builders
    /// and CreateItem_Click check for that before assigning it.
    /// </summary>
    public UserManagementWizardDefinition WizardDefinition
    {
      get
      {
        return (this.DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition;
      }
    }

    public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
    {
      get
      {
        return _sharePointPeopleAndGroupsItem;
      }
      set
      {
        _sharePointPeopleAndGroupsItem = value;
      }
    }

    public Window AvalonWindow
    {
      get
      {
        return _avalonWindow;
      }
      set
      {
        _avalonWindow = value;
      }
    }

    /// <summary>
    /// Created lazily on first read once WizardHost is set, from the host, the event item and its
    /// credential cache. Read before a host exists, it returns whatever was stored, possibly null.
    /// </summary>
    public SharePointValidation SharePointValidation
    {
      get
      {
        if (this.WizardHost != null)
        {
          if (_sharePointValidation == null)
          {
            _sharePointValidation = new SharePointValidation(this.WizardHost, EventItem, EventItem.CredentialCache);
          }
        }

        return _sharePointValidation;
      }
      set
      {
        _sharePointValidation = value;
      }
    }

    /// <summary>
    /// Loaded lazily from the embedded resource set named below and reused for every string lookup
    /// on the page; Dispose releases it.
    /// </summary>
    public ResManager ResourceManager
    {
      get
      {
        if (_resourceManager == null)
        {
          _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
        }

        return _resourceManager;
      }
    }

    /// <summary>
    /// Read fresh on every call, so string lookups follow the current UI culture of the calling
    /// thread.
    /// </summary>
    public CultureInfo CultureInfo
    {
      get
      {
        return System.Globalization.CultureInfo.CurrentUICulture;
      }
    }

    #endregion

    #region Methods

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    /// <summary>
    /// InitializePage and then LoadData run whether or not a Wizard is attached, so each activation
    /// rebuilds the rows from the model collections.
    /// </summary>
    protected override bool OnActivate()
    {
      if (this.Wizard != null)
      {
        this.InitializePage();
        this.LoadData();
      }
      else
      {
        this.InitializePage();
        this.LoadData();
      }

      return base.OnActivate();
    }

    /// <summary>
    /// Saves before leaving so row edits reach the model even when the user moves away without
    /// passing validation.
    /// </summary>
    protected override bool OnDeactivate()
    {
      this.Save();

      return base.OnDeactivate();
    }

    /// <summary>
    /// Checks run in this order: at least one row; no empty rows, returning at once if any;
    /// untagged rows get model objects; row text is copied to the model; then duplicates against
    /// other items, duplicates on this page and the user field. The page is saved and the base
    /// validation run only when no check set _bError.
    /// </summary>
    protected override bool OnValidate()
    {

      _bError = false;

      // An empty list fails immediately, with the required error shown on the panel itself.
      if (ItemCollectionPanel.Items.Count == 0)
      {
        this.ShowK2Error(ItemCollectionPanel, ResourceManager.GetString("errorUserOrGroupRequired", this.CultureInfo));
        return false;
      }

      // Every empty row is marked red before returning, so the user sees all of them at once and
      // not only the first.
      foreach (K2Item k2ItemValidateEmpty in ItemCollectionPanel.Items)
      {
        if (k2ItemValidateEmpty.K2TextBox.IsEmpty)
        {
          k2ItemValidateEmpty.K2TextBox.Foreground = Brushes.Red;
          this.ShowK2Error(k2ItemValidateEmpty.K2TextBox, ResourceManager.GetString("errorUserOrGroupEmpty"));
          _bError = true;
        }
      }

      if (_bError)
      {
        return false;
      }

      // Rows added with the ribbon have no Tag yet. Each gets a new UserOrGroup of type User,
      // added to the item and inheriting the item's lock, so that the duplicate checks below can
      // see it. These objects stay in the model even if a later check fails.
      foreach (K2Item k2ItemConstructObjectCollection in ItemCollectionPanel.Items)
      {
        if (k2ItemConstructObjectCollection.Tag == null)
        {
          UserOrGroup addedUserOrGroup = new UserOrGroup(this.SharePointPeopleAndGroupsItem);

          if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
          {
            addedUserOrGroup.IsLockedForEdit = true;
            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(addedUserOrGroup);
          }
          else
          {
            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(addedUserOrGroup);
          }

          addedUserOrGroup.Type = UserOrGroup.eUserOrGroupType.User;
          // LoginName takes the row's field as it stands; an empty row cannot reach this point
          // because of the return above.
          addedUserOrGroup.LoginName = k2ItemConstructObjectCollection.K2TextBox.K2Field;

          // Tagging the row links it to the new entry, so Save and RemoveItem_Click later update
          // or remove that same object.
          k2ItemConstructObjectCollection.Tag = addedUserOrGroup;
        }
      }

      // Copies each non-empty row's field into its tagged model object, choosing the target by Tag
      // type: LoginName for a UserOrGroup, K2Field for a K2UserOrGroup.
      foreach (K2Item k2ItemConstructPropertyCollection in ItemCollectionPanel.Items)
      {
        if (!k2ItemConstructPropertyCollection.K2TextBox.IsEmpty)
        {
          if (k2ItemConstructPropertyCollection.Tag is UserOrGroup)
          {
            (k2ItemConstructPropertyCollection.Tag as UserOrGroup).LoginName = k2ItemConstructPropertyCollection.K2TextBox.K2Field;
          }
          else if (k2ItemConstructPropertyCollection.Tag is K2UserOrGroup)
          {
            (k2ItemConstructPropertyCollection.Tag as K2UserOrGroup).K2Field = k2ItemConstructPropertyCollection.K2TextBox.K2Field;
          }
        }
      }

      // Cross-item check. Another item in the same event with the same type but a different
      // InternalID counts as the same target when the type-specific fields below all match. In
      // that case any row on this page that also appears in that item is flagged as a duplicate.
      foreach (SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem in EventItem.SharePointPeopleAndGroupsItemCollection)
      {
        if (sharePointPeopleAndGroupsItem.SharePointItemType == this.SharePointPeopleAndGroupsItem.SharePointItemType && sharePointPeopleAndGroupsItem.InternalID != this.SharePointPeopleAndGroupsItem.InternalID)
        {
          switch (sharePointPeopleAndGroupsItem.SharePointItemType)
          {
            // For workflow items, any pair of K2SharePointItem fields that match between the two
            // items counts as the same target. The raise methods run once per matching pair and
            // flag only the first matching row each time.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.K2Workflow:

              foreach (K2SharePointItem k2SharePointItem in sharePointPeopleAndGroupsItem.K2SharePointItemCollection)
              {
                foreach (K2SharePointItem k2SharePointItemInner in this.SharePointPeopleAndGroupsItem.K2SharePointItemCollection)
                {
                  if (IsContextualFieldMatch(k2SharePointItem.K2Field, k2SharePointItemInner.K2Field))
                  {
                    // The |= operator keeps an error set by an earlier check while recording this
                    // one.
                    _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                    _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                  }
                }
              }

              break;
            // Folder targets match only when the site, the list and the folder all match.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:

              if (IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointSite, this.SharePointPeopleAndGroupsItem.SharePointSite) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointList, this.SharePointPeopleAndGroupsItem.SharePointList) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointFolder, this.SharePointPeopleAndGroupsItem.SharePointFolder))
              {
                _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
              }

              break;
            // Group targets match on the site and the group name.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.Group:

              if (IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointSite, this.SharePointPeopleAndGroupsItem.SharePointSite) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointGroup.Name, this.SharePointPeopleAndGroupsItem.SharePointGroup.Name))
              {
                _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
              }

              break;
            // List targets match on the site and the list.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.List:

              if (IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointSite, this.SharePointPeopleAndGroupsItem.SharePointSite) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointList, this.SharePointPeopleAndGroupsItem.SharePointList))
              {
                _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
              }

              break;
            // List item targets match on the site, the list and the list item.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:

              if (IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointSite, this.SharePointPeopleAndGroupsItem.SharePointSite) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointList, this.SharePointPeopleAndGroupsItem.SharePointList) &&
                  IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointListItem, this.SharePointPeopleAndGroupsItem.SharePointListItem))
              {
                _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
              }

              break;
            // User targets are identified by the site alone, so any two user items on the same
            // site are compared.
            case SharePointPeopleAndGroupsItem.eSharePointItemType.User:

              if (IsContextualFieldMatch(sharePointPeopleAndGroupsItem.SharePointSite, this.SharePointPeopleAndGroupsItem.SharePointSite))
              {
                _bError |= GetContextualK2UserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
                _bError |= GetContextualUserOrGroupItemAndRaiseError(sharePointPeopleAndGroupsItem);
              }

              break;
          }
        }
      }

      // Within-page duplicate checks for both row kinds. They mark rows and set _bError but do not
      // return early.
      EvaluateUserOrGroupItemCollection();
      EvaluateK2UserOrGroupItemCollection();

      // When the user field option is checked, the field must be filled. An empty field returns
      // false at once; otherwise any earlier error on the box is cleared.
      if (CHKCreateUserField.IsChecked.Value)
      {
        if (K2TxTUserField.IsEmpty)
        {
          this.ShowK2Error(K2TxTUserField, ResourceManager.GetString("errorUserOrGroupProcessFieldEmpty", this.CultureInfo));
          return false;
        }

        this.HideK2Error(K2TxTUserField);
      }

      // Only a run with no error saves the page, which also stores the Add checkbox values.
      if (!_bError)
      {
        this.Save();

        return base.OnValidate();
      }

      return false;
    }

    /// <summary>
    /// Initializes the page when the plugin context is set, so that the user field box, the
    /// resources and the title texts are ready before activation.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      this.InitializePage();

      base.OnSetPluginContext();
    }

    /// <summary>
    /// Reads the info tip from the page's resource set in the current UI culture.
    /// </summary>
    protected internal virtual string OnGetInfoTipText()
    {
      return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
    }

    /// <summary>
    /// Releases everything the page created: resource manager, validation helper, dialog objects
    /// with their handlers, every K2Item row and the ribbon item. The fields below the disposing
    /// block are cleared whether or not disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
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

        if (_inputK2Field != null)
        {
          _inputK2Field.Dispose();
          _inputK2Field = null;
        }

        if (_k2Field != null)
        {
          _k2Field.Dispose();
          _k2Field = null;
        }

        if (_k2TextBoxWindow != null)
        {
          _k2TextBoxWindow.Dispose();
          _k2TextBoxWindow = null;
        }

        if (_modalWindow != null)
        {
          // Handlers are detached before disposing so that the dialog no longer holds references
          // back to this page.
          _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(K2InputWindow_Cancel);
          _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_modalWindow_OKClicked);
          _modalWindow.WindowClosed -= new EventHandler(K2InputWindow_OK);
          ((IDisposable)_modalWindow).Dispose();
          _modalWindow = null;
        }

        if (_sharePointBrowserWindow != null)
        {
          _sharePointBrowserWindow.Dispose();
          _sharePointBrowserWindow = null;
        }

        // Rows are disposed first and the panel is cleared afterwards; elements that are not
        // K2Item are only removed by the Clear.
        for (int i = 0; i < this.ItemCollectionPanel.Items.Count; i++)
        {
          UIElement o = (UIElement)ItemCollectionPanel.Items[i];

          if (o is K2Item)
          {
            (o as K2Item).Dispose();
            o = null;
          }
        }

        this.ItemCollectionPanel.Items.Clear();
        this.Loaded -= new System.Windows.RoutedEventHandler(PermissionDestination_Loaded);

        //Event Handler Clean Up
        this.Loaded -= new System.Windows.RoutedEventHandler(PermissionDestination_Loaded);

        // Only the last created ribbon item is held here. Removing all three handlers covers
        // whichever type it is, because removing a delegate that is not attached has no effect in
        // C#.
        if (k2RibbonItem != null)
        {
          k2RibbonItem.Click -= new RoutedEventHandler(CreateItem_Click);
          k2RibbonItem.Click -= new RoutedEventHandler(RemoveItem_Click);
          k2RibbonItem.Click -= new RoutedEventHandler(RemoveCollection_Click);
          k2RibbonItem.Dispose();
          k2RibbonItem = null;
        }
      }

      // These references are dropped even when disposing is false.
      _sharePointPeopleAndGroupsItem = null;
      _wizardHostService = null;
      _resourceManager = null;
      _avalonWindow = null;
      _k2SPWeb = null;

      this.TxTDesignTimeValues = null;
      this._sharePointValidation = null;

      base.Dispose(disposing);
    }
    #endregion

    #region Event Handlers

    void PermissionDestination_Loaded(object sender, RoutedEventArgs e)
    {
      //Ribbon already built on an earlier load
      if (k2RibbonItem != null)
        return;

      // Builds a ribbon with three buttons (add, remove and remove all) and separators between
      // them. Each image is made from a shared PNG resource, and the finished ribbon goes into the
      // MyRibbon panel.
      SourceCode.Workflow.WizardFramework.Controls.K2Ribbon myRibbon = new SourceCode.Workflow.WizardFramework.Controls.K2Ribbon();
      System.Windows.Controls.Image image = new System.Windows.Controls.Image();
      image.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);
      CreateRibbonItem(myRibbon, image, ResourceManager.GetString("labelRibbonAssign", this.CultureInfo), "ADD");

      myRibbon.Items.Add(new K2RibbonSeperator());

      image = new System.Windows.Controls.Image();
      image.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, System.Drawing.Imaging.ImageFormat.Png);
      CreateRibbonItem(myRibbon, image, ResourceManager.GetString("labelRibbonRemove", this.CultureInfo), "REMOVE");

      myRibbon.Items.Add(new K2RibbonSeperator());

      image = new System.Windows.Controls.Image();
      image.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
      CreateRibbonItem(myRibbon, image, ResourceManager.GetString("labelRibbonRemoveAll", this.CultureInfo), "REMOVEALL");

      MyRibbon.Children.Add(myRibbon);
    }

    /// <summary>
    /// ribbonItemType picks the click handler by exact string comparison. Any value other than ADD,
    /// REMOVE or REMOVEALL gives a button with no handler. The new item replaces the one held in
    /// k2RibbonItem.
    /// </summary>
    private void CreateRibbonItem(SourceCode.Workflow.WizardFramework.Controls.K2Ribbon k2Ribbon, Image image, String label, string ribbonItemType)
    {
      k2RibbonItem = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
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
    /// Adds an empty row with no Tag; OnValidate or Save creates its model object later. EventItem
    /// and WizardDefinition are only set when they are non-null.
    /// </summary>
    private void CreateItem_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      K2Item k2ItemSharePointURL = new K2Item(K2Item.eItemType.UserOrGroup);

      if (this.EventItem != null)
      {
        k2ItemSharePointURL.EventItem = this.EventItem;
      }

      k2ItemSharePointURL.WizardHost = this.WizardHost;

      if (this.WizardDefinition != null)
      {
        k2ItemSharePointURL.WizardDefinition = this.WizardDefinition;
      }

      // The row shares the page's item and wizard, so its text box works in the same context as
      // the rows loaded from the model.
      k2ItemSharePointURL.SharePointPeopleAndGroupsItem = this.SharePointPeopleAndGroupsItem;
      k2ItemSharePointURL.Wizard = this.Wizard;
      k2ItemSharePointURL.InitializeK2();

      // Without a Wizard, the row's text box gets AvalonWindow as its parent window.
      if (this.Wizard == null)
      {
        k2ItemSharePointURL.K2TextBox.ParentWindow = this.AvalonWindow;
      }

      this.ItemCollectionPanel.Items.Add(k2ItemSharePointURL);
    }

    /// <summary>
    /// Walks the rows from the end, so removing a row does not shift rows still to be visited. Each
    /// checked row's model object is removed from the collection that matches its Tag type;
    /// untagged rows are only removed from the panel. Every row is expected to be a K2Item.
    /// </summary>
    private void RemoveItem_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      K2Item k2ItemCompiledDocumentorStep = null;

      for (int i = this.ItemCollectionPanel.Items.Count - 1; i >= 0; i--)
      {
        k2ItemCompiledDocumentorStep = this.ItemCollectionPanel.Items[i] as K2Item;

        if (k2ItemCompiledDocumentorStep.CheckBox.IsChecked.Value)
        {
          if (k2ItemCompiledDocumentorStep.Tag != null)
          {
            if (k2ItemCompiledDocumentorStep.Tag is UserOrGroup)
            {
              this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Remove(k2ItemCompiledDocumentorStep.Tag as UserOrGroup);
            }
            else if (k2ItemCompiledDocumentorStep.Tag is K2UserOrGroup)
            {
              this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Remove(k2ItemCompiledDocumentorStep.Tag as K2UserOrGroup);
            }
          }

          // The row leaves the panel whether or not it had a model object.
          this.ItemCollectionPanel.Items.Remove(k2ItemCompiledDocumentorStep);
        }
      }
    }

    /// <summary>
    /// Clears both model collections completely, including entries without rows because the item is
    /// locked for edit, and then removes every row.
    /// </summary>
    private void RemoveCollection_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Clear();
      this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Clear();

      this.ItemCollectionPanel.Items.Clear();
    }

    /// <summary>
    /// Runs when the dialog's window closes. Unless Cancel set the flag, it turns the entered value
    /// into the user field.
    /// </summary>
    private void K2InputWindow_OK(object sender, EventArgs e)
    {
      if (!_bCreateUserFieldCancelled)
      {
        CreateXMLField(_k2TextBoxWindow.ReturnValue);
      }
    }

    /// <summary>
    /// Sets the flag before closing, so that the close handler skips field creation if it runs.
    /// </summary>
    private void K2InputWindow_Cancel(object sender, ModalWindowButtonClickEventArgs e)
    {
      _bCreateUserFieldCancelled = true;
      _modalWindow.Close();
    }

    private void K2TxTUserField_Drop(object sender, DragEventArgs e)
    {
      _eventK2TxTUserField = true;
    }

    /// <summary>
    /// Opens a modal dialog with a single text box for naming a process field. OK and window close
    /// both lead to CreateXMLField unless Cancel was pressed. If both fire, the Contains check
    /// there keeps the process field from being created twice.
    /// </summary>
    private void CMDUserFieldCreate_Click(object sender, RoutedEventArgs e)
    {
      _inputK2Field = new K2Field(this.EventItem);
      Type[] discardTypes = new Type[] { };
      _k2TextBoxWindow = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.SingleTextBox(this.WizardHost, _inputK2Field, ResourceManager.GetString("labelUserProcessField", this.CultureInfo), true, true, false, discardTypes, "");

      // The modal dialog hosts the text box page at a fixed size of 350 by 70.
      _modalWindow = this.WizardHost.ShowModalWindow(new IWizardPage[] { _k2TextBoxWindow }, new System.Drawing.Size(350, 70), false);

      // The text box page uses the modal's own window as its parent; AvalonWindowObject must be a
      // WPF Window for this cast to succeed.
      _k2TextBoxWindow.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;
      _modalWindow.SetTitle(ResourceManager.GetString("labelUserFieldWindowHeading"));

      _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(K2InputWindow_Cancel);
      _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_modalWindow_OKClicked);
      _modalWindow.WindowClosed += new EventHandler(K2InputWindow_OK);

      // Reset after the handlers are hooked and before Show, because the flag keeps its value from
      // an earlier cancelled dialog.
      _bCreateUserFieldCancelled = false;

      _k2TextBoxWindow.CurrentProcessForProcessFieldNameValidation = this.EventItem.Event.Activity.Process;
      _k2TextBoxWindow.ShowContextButton = true;

      _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
      _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
      _modalWindow.Show();
    }

    /// <summary>
    /// OK path: same effect as the close handler, creating the field unless the dialog was
    /// cancelled.
    /// </summary>
    private void _modalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
      if (!_bCreateUserFieldCancelled)
      {
        CreateXMLField(_k2TextBoxWindow.ReturnValue);
      }
    }

    /// <summary>
    /// The checkbox state drives whether the user field controls are enabled and whether the box is
    /// required.
    /// </summary>
    private void CHKCreateUserField_Unchecked(object sender, RoutedEventArgs e)
    {
      EnableUserField(false);
    }

    private void CHKCreateUserField_Checked(object sender, RoutedEventArgs e)
    {
      EnableUserField(true);
    }

    /// <summary>
    /// Edits a clone of the definition's design-time site and writes a clone back only when the
    /// editor returns OK, so Cancel leaves the definition untouched.
    /// </summary>
    private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
    {
      K2Field sharePointSiteDesignTimeValue = WizardDefinition.SharePointSite.Clone<K2Field>();

      if (SharePointValidation.EditSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, ref sharePointSiteDesignTimeValue) == ModalWindowButtonTypes.OK)
      {
        WizardDefinition.SharePointSite = sharePointSiteDesignTimeValue.Clone<K2Field>();
      }
    }

    /// <summary>
    /// Same clone-and-write-back pattern. It returns true only when the evaluation returns OK,
    /// after storing the possibly changed site.
    /// </summary>
    private bool IsValidSharePointSite(bool required)
    {
      K2Field sharePointSiteDesignTimeValue = WizardDefinition.SharePointSite.Clone<K2Field>();
      bool retBool = false;

      if (SharePointValidation.EvaluateDesignTimeSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, ref sharePointSiteDesignTimeValue, required) == ModalWindowButtonTypes.OK)
      {
        WizardDefinition.SharePointSite = sharePointSiteDesignTimeValue.Clone<K2Field>();
        retBool = true;
      }

      return retBool;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Applies localized strings from the page's resource set to this page.
    /// </summary>
    private void InitializeResources()
    {
      this.ResourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Rebuilds the panel from the model, with UserOrGroup rows first and then K2UserOrGroup rows.
    /// When the item is locked for edit, only entries that are themselves locked get rows;
    /// otherwise every entry does. Example: a locked item with entry A locked and entry B unlocked
    /// shows only A.
    /// </summary>
    private void InitializeItemCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      this.ItemCollectionPanel.Items.Clear();

      foreach (Design.SharePoint.PeopleAndGroups.UserOrGroup userOrGroup in this.SharePointPeopleAndGroupsItem.UserOrGroupCollection)
      {

        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
        {
          if (userOrGroup.IsLockedForEdit)
          {
            K2Item k2Item = CreateUserOrGroupItem(sharePointPeopleAndGroupsItem, userOrGroup);
            this.ItemCollectionPanel.Items.Add(k2Item);
          }
        }
        else
        {
          K2Item k2Item = CreateUserOrGroupItem(sharePointPeopleAndGroupsItem, userOrGroup);
          this.ItemCollectionPanel.Items.Add(k2Item);
        }
      }

      foreach (K2UserOrGroup k2UserOrGroup in this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
      {

        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
        {
          if (k2UserOrGroup.IsLockedForEdit)
          {
            K2Item k2Item = CreateK2UserOrGroupItem(sharePointPeopleAndGroupsItem, k2UserOrGroup);
            this.ItemCollectionPanel.Items.Add(k2Item);
          }
        }
        else
        {
          K2Item k2Item = CreateK2UserOrGroupItem(sharePointPeopleAndGroupsItem, k2UserOrGroup);
          this.ItemCollectionPanel.Items.Add(k2Item);
        }
      }
    }

    /// <summary>
    /// Builds a row that shows the entry's K2Field and tags it with the entry, so Save,
    /// RemoveItem_Click and the checks can reach the model object from the row.
    /// </summary>
    private K2Item CreateK2UserOrGroupItem(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, K2UserOrGroup k2UserOrGroup)
    {
      K2Item k2Item = new K2Item(K2Item.eItemType.UserOrGroup, k2UserOrGroup.K2Field);

      if (this.EventItem != null)
      {
        k2Item.EventItem = this.EventItem;
      }

      k2Item.WizardHost = this.WizardHost;

      if (this.WizardDefinition != null)
      {
        k2Item.WizardDefinition = this.WizardDefinition;
      }

      k2Item.SharePointPeopleAndGroupsItem = this.SharePointPeopleAndGroupsItem;
      k2Item.Wizard = this.Wizard;
      k2Item.InitializeK2();
      // The Tag type is what Save, OnValidate and RemoveItem_Click use to tell which collection
      // the row belongs to.
      k2Item.Tag = k2UserOrGroup;

      return k2Item;
    }

    /// <summary>
    /// Builds a row that shows a UserOrGroup's LoginName and tags it with that entry, mirroring
    /// CreateK2UserOrGroupItem.
    /// </summary>
    private K2Item CreateUserOrGroupItem(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem, UserOrGroup userOrGroup)
    {
      K2Item k2Item = new K2Item(K2Item.eItemType.UserOrGroup, userOrGroup.LoginName);

      if (this.EventItem != null)
      {
        k2Item.EventItem = this.EventItem;
      }

      k2Item.WizardHost = this.WizardHost;

      if (this.WizardDefinition != null)
      {
        k2Item.WizardDefinition = this.WizardDefinition;
      }

      k2Item.SharePointPeopleAndGroupsItem = this.SharePointPeopleAndGroupsItem;
      k2Item.Wizard = this.Wizard;
      k2Item.InitializeK2();
      k2Item.Tag = userOrGroup;

      return k2Item;
    }

    /// <summary>
    /// Creates the process XML field named by the entered design-time value when the process has
    /// none of that name. It then sets the integration's name to that value, and puts a new K2Field
    /// holding one XmlFieldPart for that field on both the text box and the integration.
    /// </summary>
    private void CreateXMLField(K2Field k2Field)
    {
      if (!EventItem.Event.Activity.Process.XmlFields.Contains(k2Field.DesignTimeValue))
      {
        SourceCode.Workflow.Design.SharePoint.ProcessFields.UsersGroups.CreateXMLField(EventItem.Event.Activity.Process, k2Field.DesignTimeValue);
      }

      SharePointPeopleAndGroupsItem.K2FieldIntegration.Name = k2Field.DesignTimeValue;
      K2Field newK2Field = new K2Field(this.EventItem);
      newK2Field.Parts.Add(new XmlFieldPart(EventItem.Event.Activity.Process.XmlFields[k2Field.DesignTimeValue], ""));

      K2TxTUserField.K2Field = newK2Field;

      SharePointPeopleAndGroupsItem.K2FieldIntegration.K2Field = K2TxTUserField.K2Field;
    }

    /// <summary>
    /// Enables the create button, the context button and the field box together, and makes the box
    /// required only while it is enabled.
    /// </summary>
    private void EnableUserField(bool State)
    {
      CMDUserFieldCreate.IsEnabled = State;
      CMDK2CTXUserField.IsEnabled = State;
      K2TxTUserField.IsEnabled = State;
      K2TxTUserField.IsRequired = State;
    }

    /// <summary>
    /// Two ways to match, both ignoring case. First, when neither field has a SmartObject or user
    /// field part and both design-time values are non-empty and equal after ToUpper, the fields
    /// match. Otherwise they match only with the same part count and, at each index, the same part
    /// type and the same text after ToUpper. Example: parts [A, b] and [a, B] of matching types
    /// match; [A] and [A, B] do not.
    /// </summary>
    private bool IsContextualFieldMatch(K2Field currentField, K2Field compareField)
    {
      if (!IsSmartObjectField(currentField) &&
          !IsSmartObjectField(compareField) &&
          currentField.DesignTimeValue.ToUpper() == compareField.DesignTimeValue.ToUpper() &&
          currentField.DesignTimeValue.Length != 0 &&
          compareField.DesignTimeValue.Length != 0)
      {
        return true;
      }

      if (currentField.Parts.Count == compareField.Parts.Count)
      {
        // b stays false when both fields have no parts, so two fields without parts never match.
        bool b = false;

        for (int i = 0; i < currentField.Parts.Count; i++)
        {
          // The first pair that differs in type or text ends the loop with false.
          if (currentField.Parts[i].GetType() == compareField.Parts[i].GetType())
          {
            if (currentField.Parts[i].Text.ToUpper() == compareField.Parts[i].Text.ToUpper())
            {
              b = true;
            }
            else
            {
              b = false;
              break;
            }
          }
          else
          {
            b = false;
            break;
          }
        }

        return b;
      }

      return false;
    }

    /// <summary>
    /// True as soon as any part is a SmartObjectFieldPart or a UserFieldPart. Such fields skip the
    /// design-time text comparison and can only match part by part.
    /// </summary>
    private bool IsSmartObjectField(K2Field k2Field)
    {
      foreach (K2FieldPart k2FieldPart in k2Field.Parts)
      {
        if (k2FieldPart is SmartObjectFieldPart)
        {
          return true;
        }

        if (k2FieldPart is SourceCode.Workflow.Design.UserFieldPart)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns the first non-empty K2UserOrGroup row whose tagged object is contained in the other
    /// item's K2UserOrGroupCollection, or null when there is none.
    /// </summary>
    private K2Item GetContextualK2UserOrGroupItem(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is K2UserOrGroup)
        {
          if (sharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Contains(k2Item.Tag as K2UserOrGroup))
          {
            return k2Item;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the first non-empty UserOrGroup row whose LoginName matches any LoginName in the
    /// other item under IsContextualFieldMatch, or null when there is none.
    /// </summary>
    private K2Item GetContextualUserOrGroupItem(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is UserOrGroup)
        {
          foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
          {
            if (IsContextualFieldMatch(userOrGroup.LoginName, (k2Item.Tag as UserOrGroup).LoginName))
            {
              return k2Item;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Marks the found row red with the duplication error and returns true, or returns false when
    /// no row matches. At most one row is flagged per call.
    /// </summary>
    private bool GetContextualUserOrGroupItemAndRaiseError(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      K2Item k2Item = GetContextualUserOrGroupItem(sharePointPeopleAndGroupsItem);

      if (k2Item != null)
      {
        k2Item.K2TextBox.Foreground = Brushes.Red;
        this.ShowK2Error(k2Item.K2TextBox, ResourceManager.GetString("errorUserOrGroupDuplication"));

        return true;
      }

      return false;
    }

    /// <summary>
    /// Same as GetContextualUserOrGroupItemAndRaiseError but for K2UserOrGroup rows, found through
    /// the other item's collection.
    /// </summary>
    private bool GetContextualK2UserOrGroupItemAndRaiseError(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
    {
      K2Item k2Item = GetContextualK2UserOrGroupItem(sharePointPeopleAndGroupsItem);

      if (k2Item != null)
      {
        k2Item.K2TextBox.Foreground = Brushes.Red;
        this.ShowK2Error(k2Item.K2TextBox, ResourceManager.GetString("errorUserOrGroupDuplication"));

        return true;
      }

      return false;
    }

    /// <summary>
    /// For each non-empty UserOrGroup row, counts the matching rows, itself included when it
    /// matches itself, so a count above one means another row matches. Example: two rows with
    /// design-time values X and x each count 2, and both are flagged.
    /// </summary>
    private void EvaluateUserOrGroupItemCollection()
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is UserOrGroup)
        {
          _matchCount = 0;
          EvaluateUserOrGroupItemCollection(k2Item.Tag as UserOrGroup);
          if (_matchCount > 1)
          {
            k2Item.K2TextBox.Foreground = Brushes.Red;
            this.ShowK2Error(k2Item.K2TextBox, ResourceManager.GetString("errorUserOrGroupDuplication"));
            _bError = true;
          }

          // Reset for every row, but counted only when the item being edited is a Group.
          _groupMatchCount = 0;
          if (this.SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
          {
            EvaluateUserOrGroupItemCollectionForGroup(k2Item.Tag as UserOrGroup);
            // Example: with three non-empty UserOrGroup rows, a row whose entry has type Group
            // gets a count of 3, so it is flagged; rows of type User stay at 0.
            if (_groupMatchCount > 0)
            {
              k2Item.K2TextBox.Foreground = Brushes.Red;
              this.ShowK2Error(k2Item.K2TextBox, ResourceManager.GetString("errorGroupInGroupNotAllowed"));
              _bError = true;
            }
          }
        }
      }
    }

    private void EvaluateUserOrGroupItemCollection(UserOrGroup userOrGroup)
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is UserOrGroup)
        {
          if (IsContextualFieldMatch(userOrGroup.LoginName, (k2Item.Tag as UserOrGroup).LoginName))
          {
            // Compares LoginName values with the same case-insensitive rule used for the
            // cross-item check.
            _matchCount++;
          }
        }
      }
    }

    /// <summary>
    /// For each non-empty user or group row, this adds one when the entry passed in has type Group,
    /// and adds nothing when it does not. The count is therefore either zero or the number of such
    /// rows. With a Group entry, the caller raises the group-in-group error.
    /// </summary>
    private void EvaluateUserOrGroupItemCollectionForGroup(UserOrGroup userOrGroup)
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is UserOrGroup)
        {
          if (userOrGroup.Type == Workflow.Design.SharePoint.PeopleAndGroups.UserOrGroup.eUserOrGroupType.Group)
          {
            _groupMatchCount++;
          }
        }
      }
    }

    /// <summary>
    /// Same duplicate rule for K2UserOrGroup rows, comparing their K2Field values; no
    /// group-in-group check applies to these rows.
    /// </summary>
    private void EvaluateK2UserOrGroupItemCollection()
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is K2UserOrGroup)
        {
          _matchCount = 0;
          EvaluateK2UserOrGroupItemCollection(k2Item.Tag as K2UserOrGroup);
          if (_matchCount > 1)
          {
            k2Item.K2TextBox.Foreground = Brushes.Red;
            this.ShowK2Error(k2Item.K2TextBox, ResourceManager.GetString("errorUserOrGroupDuplication"));
            _bError = true;
          }
        }
      }
    }

    private void EvaluateK2UserOrGroupItemCollection(K2UserOrGroup k2UserOrGroup)
    {
      foreach (K2Item k2Item in ItemCollectionPanel.Items)
      {
        if (!k2Item.K2TextBox.IsEmpty && k2Item.Tag is K2UserOrGroup)
        {
          if (IsContextualFieldMatch(k2UserOrGroup.K2Field, (k2Item.Tag as K2UserOrGroup).K2Field))
          {
            _matchCount++;
          }
        }
      }
    }

    /// <summary>
    /// Picks the page help index from the action and the item type. It starts with an index for the
    /// action alone, which a recognized item type then replaces. It then sets up the user field
    /// box, the resources, the design-time link and the title texts.
    /// </summary>
    private void InitializePage()
    {
      if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
      {
        this.PageHelpIndex = "21003";
        if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
        {
          this.PageHelpIndex = "21035";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.User)
        {
          this.PageHelpIndex = "21036";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.List)
        {
          this.PageHelpIndex = "21037";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
        {
          this.PageHelpIndex = "21038";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
        {
          this.PageHelpIndex = "21039";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.K2Workflow)
        {
          this.PageHelpIndex = "21040";
        }
      }
      else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
      {
        // Remove uses its own base index and per-type indexes, chosen by the same type tests as
        // Add.
        this.PageHelpIndex = "21004";

        if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
        {
          this.PageHelpIndex = "21041";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.User)
        {
          this.PageHelpIndex = "21042";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.List)
        {
          this.PageHelpIndex = "21043";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
        {
          this.PageHelpIndex = "21044";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
        {
          this.PageHelpIndex = "21045";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.K2Workflow)
        {
          this.PageHelpIndex = "21046";
        }
      }
      else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
      {
        // Update follows the same pattern; an action other than these three leaves the help index
        // unchanged.
        this.PageHelpIndex = "21005";

        if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
        {
          this.PageHelpIndex = "21047";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.User)
        {
          this.PageHelpIndex = "21048";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.List)
        {
          this.PageHelpIndex = "21049";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
        {
          this.PageHelpIndex = "21050";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
        {
          this.PageHelpIndex = "21051";
        }
        else if (SharePointPeopleAndGroupsItem.SharePointItemType == Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.K2Workflow)
        {
          this.PageHelpIndex = "21052";
        }
      }

      this.InitializeK2();
      this.InitializeResources();
      this.EvaluateDesignTimeLink();
      this.LoadPageContext();
    }

    /// <summary>
    /// Fills the page from the model: rows first, then the Add-only options. The user field
    /// controls start disabled and are enabled for Add only when the integration is turned on.
    /// </summary>
    private void LoadData()
    {
      InitializeItemCollection(this.SharePointPeopleAndGroupsItem);

      this.EnableUserField(false);

      if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
      {
        CHKCreateInMemberGroup.Visibility = System.Windows.Visibility.Visible;
        CHKCreateUserField.Visibility = System.Windows.Visibility.Visible;
        K2TxTUserField.Visibility = System.Windows.Visibility.Visible;
        CMDUserFieldCreate.Visibility = System.Windows.Visibility.Visible;

        // The checkboxes reflect the stored flags, and Save writes them back for the Add action
        // only.
        CHKCreateInMemberGroup.IsChecked = this.SharePointPeopleAndGroupsItem.AssignSiteMemberPermission;
        CHKCreateUserField.IsChecked = this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate;
        EnableUserField(this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate);
        K2TxTUserField.K2Field = this.SharePointPeopleAndGroupsItem.K2FieldIntegration.K2Field;
      }
      else
      {
        // For Remove and Update, the Add-only controls are not made visible; grid rows 3 to 6 are
        // collapsed to zero height instead.
        ItemCollection.RowDefinitions[3].Height = new GridLength(0);
        ItemCollection.RowDefinitions[4].Height = new GridLength(0);
        ItemCollection.RowDefinitions[5].Height = new GridLength(0);
        ItemCollection.RowDefinitions[6].Height = new GridLength(0);
      }

      // The design-time link and the title texts are refreshed again after the rows are loaded.
      this.EvaluateDesignTimeLink();
      this.LoadPageContext();
    }

    /// <summary>
    /// Sets the title bar and info bar text from resources by item type and action. A null item, or
    /// an action other than Add, Remove and Update, leaves the current text.
    /// </summary>
    private void LoadPageContext()
    {
      if (this.SharePointPeopleAndGroupsItem != null)
      {
        switch (this.SharePointPeopleAndGroupsItem.SharePointItemType)
        {
          case SharePointPeopleAndGroupsItem.eSharePointItemType.User:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointSiteAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointSiteAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointSiteRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointSiteRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointSiteManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointSiteManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
          case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
          case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointFolderAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointFolderAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointFolderRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointFolderRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointFolderManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointFolderManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
          case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListItemAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListItemAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListItemRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListItemRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListItemManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListItemManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
          case SharePointPeopleAndGroupsItem.eSharePointItemType.Group:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointGroupAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointGroupAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointGroupRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointGroupRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelSharePointGroupManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelSharePointGroupManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
          case SharePointPeopleAndGroupsItem.eSharePointItemType.K2Workflow:
            {
              if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelK2ProcessListItemAddUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelK2ProcessListItemAddUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Remove)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelK2ProcessListItemRemoveUsersAndGroupsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelK2ProcessListItemRemoveUsersAndGroupsInfoBarContent", this.CultureInfo);
              }
              else if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Update)
              {
                this.pagePermissionDestination.TitleBarContent = ResourceManager.GetString("labelK2ProcessListItemManagePermissionsTitleBarContent", this.CultureInfo);
                this.pagePermissionDestination.InfoBarContent = ResourceManager.GetString("labelK2ProcessListItemManagePermissionsInfoBarContent", this.CultureInfo);
              }

              break;
            }
        }
      }
    }

    /// <summary>
    /// Registers the context service on the user field box against the page's Wizard, or against
    /// the host's current wizard when the page has none. The as-cast yields null when that wizard
    /// is not a PropertyWizard.
    /// </summary>
    private void InitializeK2()
    {
      if (this.Wizard != null)
      {
        SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTUserField, this.Wizard);
      }
      else
      {
        SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTUserField, this.WizardHost.CurrentWizard as SourceCode.Workflow.WizardFramework.PropertyWizard);
      }

      // Limits the box to XML field parts and ties it to the context browse button, matching the
      // single XmlFieldPart that CreateXMLField builds.
      SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTUserField, false, true, false, true, SourceCode.Workflow.Wizards.SharePoint.Common.FieldFilters.XmlFieldParts);
      K2TxTUserField.ContextBrowserButton = this.CMDK2CTXUserField;
    }

    /// <summary>
    /// Shows the design-time site link only when the definition's site field has parts; rows 7 and
    /// 8 then size to their content. Otherwise the rows collapse to zero height and the link is
    /// hidden and disabled.
    /// </summary>
    private void EvaluateDesignTimeLink()
    {
      if (WizardDefinition.SharePointSite.Parts.Count != 0)
      {
        TxTDesignTimeValues.IsEnabled = true;
        TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;

        ItemCollection.RowDefinitions[7].Height = new GridLength(0, GridUnitType.Auto);
        ItemCollection.RowDefinitions[8].Height = new GridLength(0, GridUnitType.Auto);
      }
      else
      {
        TxTDesignTimeValues.IsEnabled = false;
        TxTDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;

        ItemCollection.RowDefinitions[7].Height = new GridLength(0);
        ItemCollection.RowDefinitions[8].Height = new GridLength(0);
      }
    }

    /// <summary>
    /// Copies each row into the model by Tag type. An untagged row gets a new UserOrGroup of type
    /// User added to the item; a tagged row has its LoginName or K2Field overwritten. A lock on the
    /// item is pushed to every saved entry, and the method always returns true.
    /// </summary>
    private bool Save()
    {
      foreach (K2Item k2ItemSave in ItemCollectionPanel.Items)
      {
        // Empty untagged rows also get entries here, because Save does not check IsEmpty the way
        // OnValidate does.
        if (k2ItemSave.Tag == null)
        {
          UserOrGroup addedUserOrGroup = new UserOrGroup(this.SharePointPeopleAndGroupsItem);

          if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
          {
            addedUserOrGroup.IsLockedForEdit = true;
            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(addedUserOrGroup);
          }
          else
          {
            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(addedUserOrGroup);
          }

          addedUserOrGroup.Type = UserOrGroup.eUserOrGroupType.User;
          addedUserOrGroup.LoginName = k2ItemSave.K2TextBox.K2Field;

          k2ItemSave.Tag = addedUserOrGroup;
        }
        else if (k2ItemSave.Tag is UserOrGroup)
        {
          UserOrGroup userOrGroup = k2ItemSave.Tag as UserOrGroup;

          // Locking only turns on here; an unlocked item leaves an entry's own lock as it is.
          if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
          {
            userOrGroup.IsLockedForEdit = true;
          }

          userOrGroup.LoginName = k2ItemSave.K2TextBox.K2Field;
          k2ItemSave.Tag = userOrGroup;
        }
        else if (k2ItemSave.Tag is K2UserOrGroup)
        {
          K2UserOrGroup k2UserOrGroup = k2ItemSave.Tag as K2UserOrGroup;

          if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
          {
            k2UserOrGroup.IsLockedForEdit = true;
          }

          k2UserOrGroup.K2Field = k2ItemSave.K2TextBox.K2Field;

          k2ItemSave.Tag = k2UserOrGroup;
        }
      }

      // Only the Add action shows these checkboxes, so their values are stored only for Add.
      if (EventItem.Action == Design.SharePoint.PeopleAndGroups.UserManagementEventItem.ePeopleAndGroupsAction.Add)
      {
        this.SharePointPeopleAndGroupsItem.AssignSiteMemberPermission = CHKCreateInMemberGroup.IsChecked.Value;
        this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate = CHKCreateUserField.IsChecked.Value;
      }

      return true;
    }
    #endregion
  }
}
