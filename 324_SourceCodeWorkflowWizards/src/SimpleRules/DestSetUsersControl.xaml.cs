namespace SourceCode.Workflow.Wizards.SimpleRules
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using SourceCode.Workflow.Design.SimpleRules;
  using SourceCode.Workflow.WizardFramework;
  using ComponentModel = System.ComponentModel;

  /// <summary>
  /// The DestSet Users control container. Allows the user to manage a destination set.
  /// </summary>
  public partial class DestSetUsersControl
  {
    private DestinationSet _destSet;
    private Authoring.Activity _activity;
    private bool _destinationsRequired;
    private List<Design.UserFieldPart.UserPartTypes> _disallowedTypes;
    private FrameworkElementFactory _frameworkElemFact;
    private IntPtr _windowHandle;
    private DestinationItems _destItems = new DestinationItems();

    /// <summary>
    /// Initializes a new instance of the <see cref="DestSetUsersControl"/> class.
    /// </summary>
    /// <param name="activity">The containing activity.</param>
    /// <param name="destSet">The DestinationSet for which to create the control.</param>
    public DestSetUsersControl(Authoring.Activity activity, DestinationSet destSet)
      : this(activity, destSet, null as List<Design.UserFieldPart.UserPartTypes>)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DestSetUsersControl"/> class.
    /// </summary>
    /// <param name="activity">The containing activity.</param>
    /// <param name="destSet">The DestinationSet for which to create the control.</param>
    /// <param name="disallowedTypes">Disallowed types</param>
    public DestSetUsersControl(Authoring.Activity activity, DestinationSet destSet, List<Design.UserFieldPart.UserPartTypes> disallowedTypes)
    {
      _disallowedTypes = disallowedTypes;
      _destSet = destSet;
      _activity = activity;
      InitializeComponent();
      InitializeResources();
      InitializeK2Ribbon();
      InitializeDestinations();
      // The handler is attached only after UpdateUI runs. Loading the existing destinations
      // therefore raises no ribbon updates, so ToggleRibbonButtons is called explicitly.
      _destItems.CollectionChanged += this._destItems_CollectionChanged;

      UpdateUI();
      ToggleRibbonButtons();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DestSetUsersControl"/> class.
    /// </summary>
    /// <param name="activity">The containing activity.</param>
    /// <param name="destSet">The DestinationSet for which to create the control.</param>
    /// <param name="destinationsRequired">Denotes if destinations are required.</param>
    public DestSetUsersControl(Authoring.Activity activity, DestinationSet destSet, bool destinationsRequired)
      : this(activity, destSet)
    {
      // This runs after the chained constructor, so UpdateUI and the first ribbon refresh have
      // already run with destinations not required. The flag only matters when Validate runs.
      _destinationsRequired = destinationsRequired;
    }

    private void InitializeResources()
    {
      this.nameColumn.Header = Wizards.SimpleRules.DestinationRule.Resources.grdcolDestName;
      this.typeColumn.Header = Wizards.SimpleRules.DestinationRule.Resources.grdcolDestType;
    }

    private void InitializeK2Ribbon()
    {
      // Without a destination set there is nothing to edit or save, so the whole ribbon is
      // disabled. Its buttons are also left without content.
      if (_destSet == null)
      {
        this.actionRibbon.IsEnabled = false;
        return;
      }

      this.addAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionAdd, GetImage(SimpleRules.Resources.AddImage));
      this.removeAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemove, GetImage(SimpleRules.Resources.RemoveImage));
      this.removeAllAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemoveAll, GetImage(SimpleRules.Resources.RemoveAllImage));
      this.moveUpAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionMoveUp, GetImage(SimpleRules.Resources.UpArrow));
      this.moveDownAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionMoveDown, GetImage(SimpleRules.Resources.DownArrow));
    }

    private void InitializeDestinations()
    {
      this.lvUsers.ItemsSource = _destItems;
      var gridView = (GridView)this.lvUsers.View;
      // The name column's template factory is kept here so that the WindowHandle setter can change
      // it before it is sealed.
      _frameworkElemFact = gridView.Columns[1].CellTemplate.VisualTree;
      var template = gridView.Columns[1].CellTemplate;
    }

    /// <summary>
    /// Validates this page.
    /// </summary>
    /// <returns>Boolean value indicating if validation succeeded.</returns>
    public bool Validate()
    {
      return this.Validate(null as WizardPage);
    }

    /// <summary>
    /// Validates this page.
    /// </summary>
    /// <param name="wizardPage">The wizard page.</param>
    /// <returns>
    /// Boolean value indicating if validation succeeded.
    /// </returns>
    public bool Validate(WizardPage wizardPage)
    {
      // Both checks run, so an empty required list and an empty row can both be reported. Any row
      // whose field is empty fails validation whether or not destinations are required.
      var validationError = false;
      if (_destinationsRequired && _destItems.Count == 0)
      {
        validationError = true;
        ShowK2Error(wizardPage, this.lvUsers, SimpleRules.Resources.Error_DestinationSetAreEmpty);
      }

      foreach (var destItem in _destItems)
      {
        if (Authoring.K2Field.IsNullOrEmpty(destItem.K2TextBoxWrapper.K2Field))
        {
          validationError = true;
            ShowK2Error(wizardPage, this.lvUsers, SimpleRules.Resources.Error_DestinationsAreEmpty);
          // A single message covers all empty rows, so the search stops at the first one found.
          break;
        }
      }

      return !validationError;
    }

    /// <summary>
    /// Update the model
    /// </summary>
    public void UpdateModel()
    {
      if (_destSet == null)
      {
        return;
      }

      // The model is rebuilt from the list on every call, so rows removed on the page disappear
      // from the rule. The saved order follows the list order.
      _destSet.Destinations.Clear();
      foreach (DestinationItem destItem in _destItems)
      {
        // The field is cloned so that later edits in the list do not change the saved destination,
        // and the reverse.
        var dest = new Design.SimpleRules.Destination
                     {
                       Value = destItem.K2TextBoxWrapper.K2Field.Clone<Authoring.K2Field>()
                     };
        // The type string comes from the row's combo box. It is compared in lower case, so "Role",
        // "ROLE" and "role" all map to a standard role.
        switch (destItem.Type.ToLowerInvariant())
        {
          case "role":
            dest.Type = Authoring.DestinationTypes.Role;
            break;
          case "user":
            dest.Type = Authoring.DestinationTypes.User;
            break;
          case "group":
            dest.Type = Authoring.DestinationTypes.Group;
            break;
          // Any type string other than role, user or group, including one differing only in case,
          // is saved as a user destination.
          default:
            dest.Type = Authoring.DestinationTypes.User;
            break;
        }

        // Only a single-part field is adjusted. With two or more parts, the parts and the field's
        // own list flag are saved exactly as cloned.
        if (dest.Value.Parts.Count == 1)
        {
          if (dest.Value.Parts[0] is Design.UserFieldPart)
          {
            var p = dest.Value.Parts[0] as Design.UserFieldPart;
            // Initiator, Manager and Originator parts always resolve to one value, so their list
            // flag is cleared before it is copied to the field. Any other user part keeps its own
            // flag.
            switch (p.UserPartType)
            {
              case Design.UserFieldPart.UserPartTypes.Initiator:
                p.IsList = false;
                break;
              case Design.UserFieldPart.UserPartTypes.Manager:
              case Design.UserFieldPart.UserPartTypes.Originator:
                p.IsValueType = true;
                p.IsList = false;
                break;
            }
          }

          // The field becomes a list only when its single part is one. The field's flag is set to
          // true here but never cleared.
          if (dest.Value.Parts[0].IsList)
          {
            dest.Value.IsList = true;
          }
        }

        _destSet.Destinations.Add(dest);
      }
    }

    private void UpdateUI()
    {
      if (_destSet == null)
      {
        return;
      }

      foreach (SourceCode.Workflow.Design.SimpleRules.Destination dest in _destSet.Destinations)
      {
        // Any destination type other than group or role is shown as "User".
        var destType = "User";

        switch (dest.Type)
        {
          case Authoring.DestinationTypes.Group:
            destType = "Group";
            break;
          case Authoring.DestinationTypes.Role:
            destType = "Role";
            break;
          case Authoring.DestinationTypes.User:
            destType = "User";
            break;
        }

        // A new field is made for each row, with the stored parts copied into it. The parts are
        // the same objects, not clones, so editing a row's parts before saving also edits them in
        // the model.
        var f = new Authoring.K2Field(_activity);
        f.Parts.AddRange(dest.Value.Parts.ToArray());
        _destItems.Add(new DestinationItem(f, destType, this.DisallowedTypes));
      }
    }

    internal void UpdateWindowHandles()
    {
      foreach (var item in _destItems)
      {
        item.WindowHandle = this.WindowHandle;
      }
    }

    /// <summary>
    /// Gets or sets the window handle for use with displaying modal dialogs like the browsers
    /// </summary>
    /// <value>The window handle.</value>
    public IntPtr WindowHandle
    {
      get 
      {
        return this._windowHandle;
      }

      set
      {
        this._windowHandle = value;
        // The window handle is pushed into the cell template's factory so that text boxes created
        // later receive it. A sealed factory rejects SetValue, so it is skipped once the template
        // has been used. Rows that already exist are updated through UpdateWindowHandles.
        if (value != IntPtr.Zero && _frameworkElemFact != null && !_frameworkElemFact.IsSealed)
        {
          var prop = K2TextBoxWrapperControl.WindowHandleProperty;
          _frameworkElemFact.SetValue(prop, value);
        }
      }
    }

    /// <summary>
    /// Gets or sets a set of disallowed types
    /// </summary>
    public List<Design.UserFieldPart.UserPartTypes> DisallowedTypes
    {
      get
      {
        if (_disallowedTypes == null)
        {
          _disallowedTypes = new List<Design.UserFieldPart.UserPartTypes>();
        }

        return _disallowedTypes;
      }

      set
      {
        _disallowedTypes = value;
      }
    }

    private void RemoveAllAction_Click(object sender, RoutedEventArgs e)
    {
      // An empty list returns before the confirmation dialog appears.
      if (_destItems.Count == 0)
      {
        return;
      }

      var result = VisualDesigners.WizardHost.ModalWindow.ShowMessage(
          SourceCode.Framework.ModalWindowIconTypes.Question,
          Wizards.Resources.MessageBoxTitle_General,
          Wizards.SimpleRules.DestinationRule.Resources.confirmRemoveAllUsers,
          new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.Yes, SourceCode.Framework.ModalWindowButtonTypes.No });
      if (result == SourceCode.Framework.ModalWindowButtonTypes.Yes)
      {
        _destItems.Clear();
      }
    }

    private void RemoveAction_Click(object sender, RoutedEventArgs e)
    {
      // The selection is copied into an array first, because removing an item changes
      // SelectedItems while it is being enumerated.
      var selectedItems = new DestinationItem[this.lvUsers.SelectedItems.Count];

      this.lvUsers.SelectedItems.CopyTo(selectedItems, 0);

      foreach (var destinationItem in selectedItems)
      {
        _destItems.Remove(destinationItem);
      }
    }

    private void AddAction_Click(object sender, RoutedEventArgs e)
    {
      var k2Field = new Authoring.K2Field(_activity);
      var destItem = new DestinationItem(k2Field, "User", this.DisallowedTypes);
      destItem.WindowHandle = this.WindowHandle;
      _destItems.Add(destItem);
    }

    private void MoveUpAction_Click(object sender, RoutedEventArgs e)
    {
      if (this.lvUsers.SelectedItems.Count == 0)
      {
        return;
      }

      // Items are moved in display order, not in the order they were selected. This keeps their
      // relative order when a block of rows moves.
      var items = GetOrderedSelectedItems();
      CollectionMethods.MoveItems<DestinationItem>(_destItems, items, CollectionMethods.MoveDirection.Up);
      // Moving the items clears their selection in the list view, so it is restored afterwards.
      // Rows that were already selected are added again.
      foreach (var item in items)
      {
        this.lvUsers.SelectedItems.Add(item);
      }
    }

    private void MoveDownAction_Click(object sender, RoutedEventArgs e)
    {
      if (this.lvUsers.SelectedItems.Count == 0)
      {
        return;
      }

      var items = GetOrderedSelectedItems();
      CollectionMethods.MoveItems<DestinationItem>(_destItems, items, CollectionMethods.MoveDirection.Down);
      foreach (var item in items)
      {
        this.lvUsers.SelectedItems.Add(item);
      }
    }

    /// <summary>
    /// Get the selected items as they are displayed in the list view. This is useful when trying to move (or do something else to the items), 
    /// because using the ListViews .SelectedItems property causes them to be returned in the order they were initially Selected, and we need
    /// to know the order they were displayed.
    /// </summary>
    /// <returns>A reference to the _visible_ selected items, in the order that they are displayed.</returns>
    private ArrayList GetOrderedSelectedItems()
    {
      var orderedItems = new ArrayList();
      // This is a nested scan costing rows × selected items. The break stops a row from being
      // added twice.
      for (int outIndex = 0; outIndex < this.lvUsers.Items.Count; outIndex++)
      {
        for (int inIndex = 0; inIndex < this.lvUsers.SelectedItems.Count; inIndex++)
        {
          if (this.lvUsers.Items[outIndex] == this.lvUsers.SelectedItems[inIndex])
          {
            orderedItems.Add(this.lvUsers.Items[outIndex]);
            break;
          }
        }
      }

      return orderedItems;
    }

    private void lvUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.ToggleRibbonButtons();
    }

    private void _destItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.ToggleRibbonButtons();
    }

    private void ShowK2Error(WizardPage wizardPage, object control, string message)
    {
      // When no page is given, as in the parameterless Validate, the result is still returned but
      // no message is shown.
      if (wizardPage == null)
      {
        return;
      }

      wizardPage.ShowK2Error(control, message);
    }

    private Image GetImage(System.Drawing.Bitmap image)
    {
      var i = new Image();
      i.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
      return i;
    }

    private void ToggleRibbonButtons()
    {
      // Only the remove buttons depend on the selection and on the list contents. Add and the move
      // buttons stay enabled.
      this.removeAction.IsEnabled = Common.GetRemoveEnabledState(this.lvUsers.SelectedItems);
      this.removeAllAction.IsEnabled = Common.GetRemoveAllEnabledState(this.lvUsers.Items);
    }

    internal void Initialize(IntPtr windowHandle)
    {
      this.WindowHandle = windowHandle;
    }

    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
      // The user browser is opened in the object browser only when this page is actually visible
      // and its activity has a process to provide the browser service.
      if (this.IsVisible)
      {
        if(_activity != null && _activity.Process != null)
          ActivatePlugin(_activity.Process, typeof(Plugins.UserBrowser.UserBrowserPlugin));
      }
    }

    private bool ActivatePlugin(IServiceProvider serviceProvider, Type pluginType)
    {
      Plugins.IObjectBrowserService objectBrowserService = serviceProvider.GetService(typeof(Plugins.IObjectBrowserService)) as Plugins.IObjectBrowserService;
      if (objectBrowserService != null)
      {
        foreach (Plugins.ObjectBrowser.IObjectBrowserPlugin plugin in objectBrowserService.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
        {
          if (plugin.GetType() == pluginType)
          {
            // The browser's current path is replaced with a single entry for the plugin, rather
            // than having the entry appended to it.
            objectBrowserService.SelectedPath.Clear();
            objectBrowserService.SelectedPath.Add(new TreeItemState(plugin.GetType().FullName, true, true));
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Holder class for a destination item
    /// </summary>
    public class DestinationItem : IDisposable, INotifyPropertyChanged
    {
      private K2TextBoxWrapper _k2TextBoxWrapper;
      private string _type;
      private List<Design.UserFieldPart.UserPartTypes> _disallowedTypes;
      private IntPtr _windowHandle;
      private ObservableCollection<string> _types = null;

      private bool _isDisposed = false;

      /// <summary>
      /// Standard PropertyChanged event
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Initializes a new instance of the <see cref="DestinationItem"/> class.
      /// </summary>
      public DestinationItem()
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="DestinationItem"/> class.
      /// </summary>
      /// <param name="k2field">Associated CALRELIO field</param>
      /// <param name="type">Destination type</param>
      public DestinationItem(Authoring.K2Field k2field, string type)
        : this(new K2TextBoxWrapper(k2field), type)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="DestinationItem"/> class.
      /// </summary>
      /// <param name="k2field">Associated CALRELIO field</param>
      /// <param name="type">Destination type</param>
      /// <param name="disallowedTypes">Disallowed types</param>
      public DestinationItem(Authoring.K2Field k2field, string type, List<Design.UserFieldPart.UserPartTypes> disallowedTypes)
        : this(new K2TextBoxWrapper(k2field), type)
      {
        this.DisallowedTypes = disallowedTypes;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="DestinationItem"/> class.
      /// </summary>
      /// <param name="k2TextBoxWrapper">Associated CALRELIO TextBox Wrapper</param>
      /// <param name="type">Destination type</param>
      public DestinationItem(K2TextBoxWrapper k2TextBoxWrapper, string type)
      {
        _k2TextBoxWrapper = k2TextBoxWrapper;
        _type = type;
        _k2TextBoxWrapper.K2TextBoxReferenceUpdated += this.K2TextBoxReferenceUpdated;
      }

      /// <summary>
      /// Gets or sets the disallowed types
      /// </summary>
      public List<Design.UserFieldPart.UserPartTypes> DisallowedTypes
      {
        get
        {
          if (_disallowedTypes == null)
          {
            _disallowedTypes = new List<Design.UserFieldPart.UserPartTypes>();
          }

          return _disallowedTypes;
        }

        set
        {
          _disallowedTypes = value;
        }
      }

      /// <summary>
      /// Gets or sets the associated CALRELIO TextBox wrapper
      /// </summary>
      public K2TextBoxWrapper K2TextBoxWrapper
      {
        get 
        { 
          return _k2TextBoxWrapper; 
        }

        set 
        { 
          _k2TextBoxWrapper = value;
          this.OnPropertyChanged("K2TextBoxWrapper");
        }
      }

      /// <summary>
      /// Gets or sets the window handle for use with displaying modal dialogs like the browsers
      /// </summary>
      public IntPtr WindowHandle
      {
        get 
        {
          return _windowHandle;
        }

        set
        {
          _windowHandle = value;
          // The text box exists only once its cell has been realised. Until then the handle is
          // held here and applied in K2TextBoxReferenceUpdated.
          if (_k2TextBoxWrapper != null && _k2TextBoxWrapper.K2TextBox != null)
          {
            _k2TextBoxWrapper.K2TextBox.ParentWindowHandle = value;
          }
        }
      }

      /// <summary>
      /// Gets or sets the destination type
      /// </summary>
      public string Type
      {
        get 
        { 
          return _type; 
        }

        set
        {
          // Null or empty values are ignored so the current type is kept.
          if (string.IsNullOrEmpty(value))
          {
            return;   // The ListView does multiple setting and getting, which can trigger an empty setting here. So we'll ignore that.
          }

          _type = value;
          this.OnPropertyChanged("Type");
        }
      }

      /// <summary>
      /// Gets ths possibility destination types
      /// </summary>
      public ObservableCollection<string> Types
      {
        get
        {
          if (_types == null)
          {
              _types = new ObservableCollection<string>();
            RefreshTypes();
          }

          return _types;
        }
      }

      /// <summary>
      /// Types lists only the Initiator, Originator and Manager part types that are not disallowed.
      /// It is built once on first access, so later changes to DisallowedTypes are not reflected.
      /// </summary>
      private void RefreshTypes()
      {
        // Accessing Types here is safe: _types has already been assigned, so the getter does not
        // call this method again.
        Types.Clear();
        foreach (var disallowedType in new Design.UserFieldPart.UserPartTypes[] 
                                        { 
                                          Design.UserFieldPart.UserPartTypes.Initiator,
                                          Design.UserFieldPart.UserPartTypes.Originator,
                                          Design.UserFieldPart.UserPartTypes.Manager 
                                        })
        {
          if (!this.DisallowedTypes.Contains(disallowedType))
          {
            this.Types.Add(disallowedType.ToString());
          }
        }
      }

      /// <summary>
      /// This methods fully qualifies the OnPropertyChanged event by ensuring that the sender is correct.
      /// </summary>
      /// <param name="propertyName">The name of the property.</param>
      protected internal void OnPropertyChanged(string propertyName)
      {
        if (this.PropertyChanged != null)
        {
          this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }

      /// <summary>
      /// Finalizes an instance of the <see cref="DestinationItem"/> class.
      /// Releases unmanaged resources and performs other cleanup operations before the
      /// <see cref="DestinationItem"/> is reclaimed by garbage collection.
      /// </summary>
      ~DestinationItem()
      {
        this.Dispose(false);
        // The flag is set after cleanup, so a later Dispose call returns early.
        _isDisposed = true;
      }

      public void Dispose()
      {
        if (_isDisposed)
        {
          return;
        }

        this.Dispose(true);

        GC.SuppressFinalize(this);
        _isDisposed = true;
      }

      /// <summary>
      /// Detaches the text box event handlers and releases the held references.
      /// </summary>
      /// <param name="disposing">If disposing equals <c>true</c>, the managed resources should be disposed otherwise only unmanaged resources dispose.</param>
      protected virtual void Dispose(bool disposing)
      {
        if (disposing)
        {
          // Dispose all managed objects.
          if (_k2TextBoxWrapper != null)
          {
            _k2TextBoxWrapper.K2TextBoxReferenceUpdated -= this.K2TextBoxReferenceUpdated;
            if (_k2TextBoxWrapper.K2TextBox != null)
            {
              _k2TextBoxWrapper.K2TextBox.AddingFieldPart -= this.K2TextBox_AddingFieldPart;
              _k2TextBoxWrapper.K2TextBox.PreviewKeyDown -= this.K2TextBox_PreviewKeyDown;
            }
          }

          if (_types != null)
          {
            _types.Clear();
          }
        }

        // These references are released even on the finalizer path. The event handlers are
        // detached only when disposing.
        _k2TextBoxWrapper = null;
        _type = null;
        _types = null;
      }

      /// <summary>
      /// Gets a value indicating whether this instance is disposed.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
      /// </value>
      public bool IsDisposed
      {
        get { return _isDisposed; }
      }

      private void K2TextBoxReferenceUpdated(object sender, EventArgs e)
      {
        // The handlers are attached each time the reference is updated. If the same text box is
        // reported again, its handlers run more than once.
        if (_k2TextBoxWrapper.K2TextBox != null)
        {
          _k2TextBoxWrapper.K2TextBox.ParentWindowHandle = WindowHandle;
          _k2TextBoxWrapper.K2TextBox.AddingFieldPart += this.K2TextBox_AddingFieldPart;
          _k2TextBoxWrapper.K2TextBox.PreviewKeyDown += this.K2TextBox_PreviewKeyDown;
        }

        ToggleTextBoxMode();
      }

      private void ToggleTextBoxMode()
      {
        if (_k2TextBoxWrapper == null || _k2TextBoxWrapper.K2TextBox == null)
        {
          return;
        }

        // A field made of exactly one user part is locked as a single, non-editable value. Any
        // other content can be typed in freely.
        if (_k2TextBoxWrapper.K2TextBox.K2Field.Parts.Count == 1)
        {
          if (_k2TextBoxWrapper.K2TextBox.K2Field.Parts[0] is Design.UserFieldPart)
          {
            _k2TextBoxWrapper.K2TextBox.SingleField = true;
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = false;
          }
          else
          {
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = true;
            _k2TextBoxWrapper.K2TextBox.SingleField = false;
          }
        }
        else
        {
          _k2TextBoxWrapper.K2TextBox.AllowUserInput = true;
          _k2TextBoxWrapper.K2TextBox.SingleField = false;
        }
      }

      private void K2TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
        // Pressing Delete or Backspace on a locked user part unlocks the text box so that the part
        // can be removed and replaced.
        if ((e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Back) && _k2TextBoxWrapper.K2TextBox.SingleField && !_k2TextBoxWrapper.K2TextBox.AllowUserInput)
        {
          _k2TextBoxWrapper.K2TextBox.AllowUserInput = true;
          _k2TextBoxWrapper.K2TextBox.SingleField = false;
        }
      }

      /// <summary>
      /// Returning false rejects the part. Returning true lets the text box add it.
      /// </summary>
      private bool K2TextBox_AddingFieldPart(object sender, Authoring.K2FieldPart part)
      {
        if (part == null)
        {
          return false;
        }

        // Item references are always accepted and leave the text box mode unchanged.
        if (part is Design.ItemReferenceFieldPart)
        {
          return true;
        }

        if (part is Design.SmartObjectFieldPart)
        {
          // A SmartObject part is rejected when it is only the object itself or has no selected
          // return property.
          if ((part as Design.SmartObjectFieldPart).IsSmartObjectOnly)
          {
            return false;
          }

          if ((part as Design.SmartObjectFieldPart).GetSelectedReturn.Count == 0)
          {
            return false;
          }
        }

        // With no parts or one part, a user part replaces whatever is there. A part of any other
        // type removes an existing user part, because a user part cannot be combined with other
        // parts.
        if (_k2TextBoxWrapper.K2TextBox.K2Field.Parts.Count == 0 || _k2TextBoxWrapper.K2TextBox.K2Field.Parts.Count == 1)
        {
          if (part is Design.UserFieldPart)
          {
            if (this.DisallowedTypes.Contains((part as Design.UserFieldPart).UserPartType))
            {
              return false;
            }

            if (_k2TextBoxWrapper.K2TextBox.K2Field.Parts.Count > 0)
            {
              _k2TextBoxWrapper.K2TextBox.Clear();
            }

            _k2TextBoxWrapper.K2TextBox.SingleField = true;
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = false;

            // Picking a user part also sets the row's type: Initiator gives User, Manager gives
            // Role and Originator gives Group. Any other user part gives User.
            switch ((part as Design.UserFieldPart).UserPartType)
            {
              case Design.UserFieldPart.UserPartTypes.Initiator:
                this.Type = "User";
                break;
              case Design.UserFieldPart.UserPartTypes.Manager:
                this.Type = "Role";
                break;
              case Design.UserFieldPart.UserPartTypes.Originator:
                this.Type = "Group";
                break;
              default:
                this.Type = "User";
                break;
            }
          }
          else
          {
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = true;
            _k2TextBoxWrapper.K2TextBox.SingleField = false;
            foreach (var p in _k2TextBoxWrapper.K2TextBox.K2Field.Parts)
            {
              if (p is Design.UserFieldPart)
              {
                _k2TextBoxWrapper.K2TextBox.Clear();
                break;
              }
            }
          }
        }
        else
        {
          // Once the field has two or more parts, a user part still clears everything first.
          // Unlike the branch above, it skips the disallowed-type check and leaves the row's type
          // unchanged.
          if (part is Design.UserFieldPart)
          {
            _k2TextBoxWrapper.K2TextBox.Clear();
            _k2TextBoxWrapper.K2TextBox.SingleField = true;
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = false;
          }
          else
          {
            _k2TextBoxWrapper.K2TextBox.AllowUserInput = true;
            _k2TextBoxWrapper.K2TextBox.SingleField = false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// This is a named subclass so that the list's item type is fixed for the ListView binding.
    /// </summary>
    private class DestinationItems : ObservableCollection<DestinationItem>
    {
    }

  }
}
