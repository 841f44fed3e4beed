/*
 * Shows a wizard page where the user picks one of ten publishing actions for a server event and
 * edits the event's name. OnSetPluginContext calls InitializePage, which builds an action selector
 * with ten items in a fixed order and then calls LoadData to select the item that matches the
 * event item's stored PublishingAction. On validation, Save writes the selected index back as a
 * PublishingAction and raises IsWizardSelectionUpdated on the wizard definition when the action
 * changed. It also checks the name and writes it to the event. On deactivation, a raised flag
 * replaces the event item's page, converter, mapping and reusable-content objects, and ten
 * SharePoint field settings, with fresh ones. The item order in InitializePage, LoadData and Save
 * must stay in step, because all three identify actions only by index 0 to 9.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Events;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using System.Globalization;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Design.Common;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Common.TypeEditors;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
  /// <summary>
  /// A simple typed wizard page, implemented in XAML and C# code..
  /// </summary>
  public partial class CMSServerActions : WizardPage
  {
    #region Member Variables

    /// <summary>
    /// Created on first use by the ResourceManager property and disposed in Dispose; the field is
    /// then nulled whether or not disposing is true.
    /// </summary>
    private ResManager _resourceManager;
    private IWizardHostService _wizardHostService;
    private IModalWindow _modalWindow;
    /// <summary>
    /// Built in InitializePage. Its Items list, indexed 0 to 9, is the only link between the UI and
    /// PublishingAction used by LoadData and Save.
    /// </summary>
    private K2ActionSelector _k2ActionSelector;
    /// <summary>
    /// Created lazily by the SharePointValidation property once a wizard host is available, or
    /// assigned through its setter.
    /// </summary>
    private SharePointValidation _sharePointValidation;
    /// <summary>
    /// Receives the out message from StandardValidation.IsValidK2ObjectName in Save, which then
    /// shows it on the event-name textbox.
    /// </summary>
    string _errorMessage;
    string _exceptionMessage;

    #endregion

    /// <summary>
    /// Reused as a working variable while InitializePage builds the ten items, so afterwards it
    /// refers only to the last item added (the update-reusable-content action).
    /// </summary>
    K2ActionItem MyK2ActionItem = null;

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CMSServerActions"/> class.
    /// </summary>
    /// <param name="dataObj">A reference to the event being used by the event wizard.</param>
    public CMSServerActions(PersistableContainerObject dataObj)
      : base(dataObj)
    {
      InitializeComponent();
      // The handler is removed again in Dispose.
      this.Loaded += new RoutedEventHandler(CMSServerActions_Loaded);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns the publishing event item.
    /// </summary>
    PublishingServerEventItem EventItem
    {
      // A direct cast, so a DataObject that is not a PublishingServerEvent throws
      // InvalidCastException on every access.
      get { return ((PublishingServerEvent)DataObject).EventItem; }
    }

    /// <summary>Exposes the wizard host.</summary>
    public IWizardHostService WizardHost
    {
      get { return _wizardHostService; }
      set { _wizardHostService = value; }
    }

    /// <summary>
    /// Instance of current page's wizard definition
    /// </summary>
    public PublishingServerEventWizardDefinition WizardDefinition
    {
      // Uses "as", so this yields null rather than throwing when the wizard definition is of
      // another type.
      get { return ((PublishingServerEvent)DataObject).WizardDefinition as PublishingServerEventWizardDefinition; }
    }

    /// <summary>
    /// Until WizardHost is set, the getter returns whatever was last assigned, which is null unless
    /// the setter was used.
    /// </summary>
    public SharePointValidation SharePointValidation
    {
      get
      {
        // Created at most once, and only when a host exists and no instance is cached yet.
        if (WizardHost != null && _sharePointValidation == null)
        {
          // The validator is bound to the current event item and its credential cache at creation
          // time, and later changes of host do not rebuild it.
          _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
        }

        return _sharePointValidation;
      }
      set { _sharePointValidation = value; }
    }

    /// <summary>
    /// Represents the collection of current server event wizard resources.
    /// </summary>
    public ResManager ResourceManager
    {
      get
      {
        if (_resourceManager == null)
        {
          // The argument is the base name under which the page's localized strings are looked up.
          _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
        }
        return _resourceManager;
      }
    }

    /// <summary>
    /// Gets the culture info for the current running environment.
    /// </summary>
    /// <value>A <see cref="CultureInfo"/> instance.</value>
    public CultureInfo CultureInfo
    {
      get
      {
        // Read on every call, so each string lookup follows the UI culture current at that moment.
        return CultureInfo.CurrentUICulture;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Called when the page has been initialized.
    /// </summary>
    /// <param name="e">The routed event data.</param>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    /// <summary>
    /// Called when the page is activated.
    /// </summary>
    /// <returns>True if the page can be activated; otherwise returns False.</returns>
    protected override bool OnActivate()
    {
      // LoadData runs on every activation, so coming back to the page reselects the item for the
      // saved action and drops any unsaved choice. It relies on _k2ActionSelector already being
      // built by InitializePage.
      LoadData();
      return base.OnActivate();
    }

    /// <summary>
    /// Called when the page is deactivated.
    /// </summary>
    /// <returns>True if the page can be deactivated; otherwise returns False.</returns>
    protected override bool OnDeactivate()
    {
      // The flag is true only when the latest Save changed the action, because OnValidate clears
      // it before calling Save.
      if ((EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated)
      {
        // Each dependent object is rebuilt around the same event item, so settings configured for
        // the previous action are discarded.
        EventItem.PublishingPage           = new PublishingPage(EventItem);
        EventItem.PublishingPageConverter  = new PublishingPageConverter(EventItem);
        EventItem.PublishingPageMapping    = new PublishingPageBase(EventItem);
        EventItem.SharePointReusableContent = new SharePointReusableContent(EventItem);

        // Each of the ten site, list, folder, content type, page and list item fields, source and
        // destination, gets a new K2Field bound to the wizard definition, so no earlier value
        // carries over to the new action.
        WizardDefinition.SharePointSite                = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.SharePointList                = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.SharePointFolder              = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.SharePointContentType         = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.SharePointPage                = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.SharePointListItem            = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.DestinationSharePointSite     = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.DestinationSharePointList     = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.DestinationSharePointFolder   = new K2Field(EventItem.Event.WizardDefinition);
        WizardDefinition.DestinationSharePointPage     = new K2Field(EventItem.Event.WizardDefinition);
      }
      // The base result decides whether the page may be left; the reset above never blocks
      // deactivation.
      return base.OnDeactivate();
    }

    /// <summary>
    /// Called when the page is being validated.
    /// </summary>
    /// <returns>True if the validation succeeds; otherwise False.</returns>
    protected override bool OnValidate()
    {
      (EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = false;
 
      // Save returns false when no item is selected or the event name fails a check. The page then
      // fails validation without calling the base.
      if (!Save())
      {
        return false;
      }

      // Only reached after the action and name have been written to the event.
      return base.OnValidate();
    }

    /// <summary>
    /// This method is called by base classes to obtain the text that is displayed in the page's info tip.
    /// </summary>
    /// <returns>The info tip text.</returns>
    protected internal virtual string OnGetInfoTipText()
    {
      // The info tip text comes from the resource key shown, in the current UI culture.
      return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
    }

    /// <summary>
    /// Provides an opportunity for the page to access the plugin context field before use.
    /// At the time of execution the page's property for plugin context is set for access.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      // The base runs first so the plugin context is set before InitializePage uses it.
      base.OnSetPluginContext(); //Should be called at the start of Overridden

      // Page setup happens here rather than in the constructor, so the selector and the event-name
      // value exist only once the plugin context has been set.
      InitializePage();
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // Managed objects are released only on an explicit dispose; finalizer-style calls skip this
      // block.
      if (disposing)
      {
        // Dispose of any managed resources.

        if (_resourceManager != null)
        {
          // The resource manager is disposed here, and the field is cleared later in the method.
          _resourceManager.Dispose();
        }

        if (_sharePointValidation != null)
        {
          // Disposes the cached validator, whether it was created lazily or assigned through the
          // setter.
          _sharePointValidation.Dispose();
        }

        if (_k2ActionSelector != null)
        {
          // The handler is detached before disposal so the selector keeps no reference back to
          // this page.
          _k2ActionSelector.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(K2PublishingSelector_SelectedItemChanged);
          _k2ActionSelector.Dispose();
          _k2ActionSelector = null;
        }

        // Set to null after disposal, like the other controls, so a second Dispose call skips it.
        if (_modalWindow != null)
        {
          ((IDisposable)_modalWindow).Dispose();
          _modalWindow = null;
        }

        // The event-name textbox from the XAML is disposed and its field cleared.
        if (K2TxTEventName != null)
        {
          K2TxTEventName.Dispose();
          K2TxTEventName = null;
        }

        // Removing the Loaded handler lets the page be collected without the event source holding
        // it.
        this.Loaded -= new RoutedEventHandler(CMSServerActions_Loaded);

        // MyK2ActionItem refers only to the last item built in InitializePage. Each -= removes at
        // most one matching delegate, and a removal with no match has no effect.
        if (MyK2ActionItem != null)
        {
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          MyK2ActionItem.Selected -= new RoutedEventHandler(MyK2ActionItem_Selected);
          MyK2ActionItem.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
          // The item is disposed after its handlers are detached, and the reference is then
          // cleared.
          MyK2ActionItem.Dispose();
          MyK2ActionItem = null;
        }
      }

      // These references are cleared even when disposing is false.
      _wizardHostService = null;
      _resourceManager = null;
      _sharePointValidation = null;

      // The base is called last, after this page's own objects are released.
      base.Dispose(disposing); // Call this at the end of the implementation.
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Handles the Loaded event of the CMSServerActions control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    void CMSServerActions_Loaded(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Handles the SelectedItemChanged event of the action selector.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    void K2PublishingSelector_SelectedItemChanged(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Handles the Selected event of the MyK2ActionItem control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    void MyK2ActionItem_Selected(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Bound through MouseButtonEventHandler; because MouseButtonEventArgs derives from
    /// RoutedEventArgs, delegate contravariance lets this wider signature attach.
    /// </summary>
    void MyK2ActionItem_DoubleClick(object sender, System.Windows.RoutedEventArgs e)
    {
      // A double-click saves through OnValidate and advances only when validation succeeds.
      if (OnValidate())
      {
        // Reached only when Save succeeded, so the action and name are already stored when the
        // next page opens.
        this.Wizard.Host.ShowNextPage();
      }
    }

    /// <summary>
    /// Initializes wizard resources.
    /// </summary>
    private void InitializeResources()
    {
      // Applies the localized resources to this page's controls; it runs last in InitializePage,
      // after the items and textbox are set up.
      ResourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Called to update the actions of the respective Wizard
    /// </summary>
    public void UpdateWizardActions()
    {
    }

    /// <summary>
    /// Called to initialize the entire page
    /// </summary>
    private void InitializePage()
    {
      // Sets the page's help index.
      this.PageHelpIndex = "20003";
      // A new selector is created on each call; InitializePage is reached through
      // OnSetPluginContext.
      _k2ActionSelector = new K2ActionSelector();
      _k2ActionSelector.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(K2PublishingSelector_SelectedItemChanged);
      // Clearing the field here means any earlier item reference is dropped before the ten items
      // are rebuilt.
      this.MyK2ActionItem = null;
      
      // Index 0, create. The Add order below fixes each action's index: 0 create, 1 copy, 2 move,
      // 3 update, 4 remove, 5 check in, 6 copy content, 7 create page from converter, 8 create
      // reusable content, 9 update reusable content.
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCreate", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      // Each item is added immediately after being built, so its position in Items equals the
      // order of construction.
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCopy", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionMove", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionUpdate", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionRemove", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCheckIn", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCopyContent", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCreatePageFromConverter", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      // Items 7 to 9 set Visibility explicitly to Visible; the first seven keep the control's
      // default.
      MyK2ActionItem.Visibility = Visibility.Visible;
      _k2ActionSelector.Items.Add(MyK2ActionItem);

      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionCreateReusableContent", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      MyK2ActionItem.Visibility = Visibility.Visible;
      _k2ActionSelector.Items.Add(MyK2ActionItem);
      
      MyK2ActionItem = new K2ActionItem();
      MyK2ActionItem.Text = ResourceManager.GetString("actionPublishingServerEventActionUpdateReusableContent", this.CultureInfo);
      MyK2ActionItem.Selected += new RoutedEventHandler(MyK2ActionItem_Selected);
      MyK2ActionItem.DoubleClick += new System.Windows.Input.MouseButtonEventHandler(MyK2ActionItem_DoubleClick);
      MyK2ActionItem.Visibility = Visibility.Visible;
      _k2ActionSelector.Items.Add(MyK2ActionItem);

      // The selector is placed in the grid declared in the XAML, so it is shown only after plugin
      // context setup.
      K2SelectorGrid.Children.Add(_k2ActionSelector);

      // LoadData must follow the item construction, because it selects items by index 0 to 9.
      // InitializeResources comes last.
      LoadData();
      InitializeK2();
      InitializeResources();
    }

    /// <summary>
    /// Loads the event data into the appropriate UI objects on the wizard page.
    /// </summary>
    private void LoadData()
    {
      // The event name is wrapped in a K2Field holding a single ValueTypePart, so the textbox
      // shows it as a plain value.
      K2Field temp = new K2Field();
      temp.Parts.Add(new ValueTypePart(((EventItem)EventItem).Event.Name));
      K2TxTEventName.K2Field = temp;

        // Maps the stored action to an item index. For example, CopyContent selects item 6, and
        // any value not listed falls through to item 0.
        if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateFile)
        {
            (_k2ActionSelector.Items[0] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CopyFile)
        {
            (_k2ActionSelector.Items[1] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.MoveFile)
        {
            (_k2ActionSelector.Items[2] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateFile)
        {
            (_k2ActionSelector.Items[3] as K2ActionItem).IsSelected = true;

        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.DeleteFile)
        {
            (_k2ActionSelector.Items[4] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CheckInFile)
        {
            (_k2ActionSelector.Items[5] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CopyContent)
        {
            (_k2ActionSelector.Items[6] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreatePageFromConvert)
        {
            (_k2ActionSelector.Items[7] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContent)
        {
            (_k2ActionSelector.Items[8] as K2ActionItem).IsSelected = true;
        }
        else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateReusableContent)
        {
            (_k2ActionSelector.Items[9] as K2ActionItem).IsSelected = true;
        }
        else
        {
            (_k2ActionSelector.Items[0] as K2ActionItem).IsSelected = true;
        }
      
    }

    /// <summary>
    /// Initializes the K2 textbox.
    /// </summary>
    private void InitializeK2()
    {
      // ValueTypePart is the only part type passed here, matching the single part LoadData puts
      // into the field.
      Type[] temp = new Type[] { typeof(ValueTypePart) };
      Shared.SetK2TextboxProperties(K2TxTEventName, true, false, true, temp);
    }

    /// <summary>
    /// Saves datafields into event data object.
    /// </summary>
    /// <returns>True if the save was successful; otherwise False.</returns>
    private bool Save()
    {
      // Set only when a selected item has an index from 0 to 9. An index of 10 or above would
      // leave it false and keep the loop running.
      bool valid = false;
      string selectedAction = string.Empty;

      // The loop stops at the first selected item, so if several are selected, the lowest index
      // wins.
      for (int i = 0; i < _k2ActionSelector.Items.Count; i++)
      {
        if ((_k2ActionSelector.Items[i] as K2ActionItem).IsSelected)
        {
          if (i == 0)
          {
            // The flag is raised only when the choice differs from the stored action. For example,
            // stored CopyFile with item 2 selected raises it and stores MoveFile, and OnDeactivate
            // then resets the dependent settings.
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CreateFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CreateFile;
            valid = true;
          }
          else if (i == 1)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CopyFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CopyFile;
            valid = true;
          }
          else if (i == 2)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.MoveFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.MoveFile;
            valid = true;
          }
          else if (i == 3)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.UpdateFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.UpdateFile;
            valid = true;
          }

          else if (i == 4)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.DeleteFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.DeleteFile;
            valid = true;
          }

          else if (i == 5)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CheckInFile)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CheckInFile;
            valid = true;
          }
          else if (i == 6)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CopyContent)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CopyContent;
            valid = true;
          }

          else if (i == 7)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CreatePageFromConvert)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CreatePageFromConvert;
            valid = true;
          }

          else if (i == 8)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.CreateReusableContent)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.CreateReusableContent;
            valid = true;
          }
          else if (i == 9)
          {
            if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.UpdateReusableContent)
            {
              (((EventItem)EventItem).Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated = true;
            }

            EventItem.PublishingAction = PublishingServerEventItem.ePublishingAction.UpdateReusableContent;
            valid = true;
          }

          // Records the display text of the chosen item.
          selectedAction = (_k2ActionSelector.Items[i] as K2ActionItem).Text;

        }

        // Breaks once a mapped item has been stored.
        if (valid)
          break;
      }

      // With no item selected, Save fails without showing any error on the page.
      if (!valid)
      {
        return false;
      }

      // The name checks run in order: empty, then the expression check, then the object-name
      // check. The first failure shows its error and stops.
      if (K2TxTEventName.IsEmpty)
      {
        ShowK2Error(this.K2TxTEventName, SPSharedResources.errorEmptyValue);
        return false;
      }
      else
      if (StandardValidation.EvaluateExpression(K2TxTEventName.DesignTimeValue))
      {
        // A true result from EvaluateExpression on the design-time value counts as a failure here,
        // and the user is asked to supply a value.
        ShowK2Error(this.K2TxTEventName, SPSharedResources.errorSupplyValue);
        return false;
      }
      else
      if (!StandardValidation.IsValidK2ObjectName((EventItem as EventItem).Event, K2TxTEventName.DesignTimeValue, out _errorMessage))
      {
        // The message is the one IsValidK2ObjectName returned through its out parameter for this
        // event.
        ShowK2Error(this.K2TxTEventName, _errorMessage);
        return false;
      }
      else
      {
        (EventItem as EventItem).Event.Name = K2TxTEventName.DesignTimeValue;

        // The name is written to the event only after all checks pass, and any earlier error on
        // the textbox is then hidden.
        HideK2Error(this.K2TxTEventName);
      }
      // By this point both the publishing action and the event name have been written to the
      // event.
      return true;
    }

    #endregion
  }
}
