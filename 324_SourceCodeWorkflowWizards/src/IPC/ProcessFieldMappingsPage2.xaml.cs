/*
 * Lets the user map fields of the hosting process (Event.Activity.Process) and its activity onto
 * fields of a separately loaded process (WizardDefinition.Process), storing each choice as an Out
 * field mapping on the IPC event item. RefreshDataGrid builds one grid row per visible data or XML
 * field, first loading the process on a thread-pool thread when none is loaded. UpdateK2Grid later
 * turns the grid's contents back into mappings, replacing every Out and InOut mapping. Two flags
 * gate that rebuild: _mustUpdateGrid means rows exist, and _hasUpdatedGrid means nothing has
 * changed since the last rebuild; edits, field additions or removals, activation and failed
 * validation all clear the latter. Process, activity and field events are subscribed on each
 * refresh and detached on deactivation, cleanup and disposal, and _isDisposed turns late events
 * into no-ops.
 */
namespace SourceCode.Workflow.Wizards.IPC
{
    using Common = SourceCode.Workflow.Common;
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
    using IPCFieldMapping = SourceCode.Workflow.Design.IPC.IPCFieldMapping;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Drawing.Imaging;
  using System.Globalization;
  using System.IO;
  using System.Resources;
  using System.Windows;
  using System.Windows.Controls;
  using SourceCode.Framework;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.IPC;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Controls;
  using SourceCode.Workflow.WizardFramework.Localization;
  using IPCExternalProcessRegister = SourceCode.Workflow.Design.IPC.IPCInternal;
  using Resource = SourceCode.Workflow.Wizards.IPC.Resources.Resource;

  public partial class ProcessFieldMappingsPage2:
    WizardPage, IIPCPage
  {
    /// <summary>
    /// Row model bound to the grid columns by property path. ProcessField is the field's name,
    /// TypeDescription labels its kind, Value holds a K2Field with at most the mapping's
    /// destination part, and Tag keeps the DataField or XmlField the row stands for. Only
    /// ProcessField raises PropertyChanged, so a rename pushed in by CheckNameChanges refreshes
    /// that cell without rebuilding the rows. The other properties are set once, when
    /// RefreshDataGrid creates the item.
    /// </summary>
    class K2GridItem : INotifyPropertyChanged
    {
      string _processField = string.Empty;
      public string ProcessField
      {
        get { return _processField; }
        set
        {
          // Assigning an equal value raises no event, so re-applying an unchanged name does not
          // refresh the grid.
          if (value != _processField)
          {
            _processField = value;
            if (PropertyChanged != null)
              PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ProcessField"));
          }
        }
      }
      public object Value { get; set; }
      public string TypeDescription { get; set; }
      public bool Required { get; set; }
      public object Tag { get; set; }
      /// <summary>
      /// The existing mapping's source part, or null when the field is unmapped. CreateMapping
      /// clones it when present and otherwise builds a new part from Tag.
      /// </summary>
      public K2FieldPart SourceFieldName { get; set; }
      public IPCFieldMapping Mapping { get; set; }
      public event PropertyChangedEventHandler PropertyChanged;
    }

    // used by the 'validate' method to aggregate the errors on the page
    public enum ValidationErrors
    {
      AllOK = 0,
      DestinationDoesntExist = 1,
      InvalidFieldType = 2,
      InvalidDataType = 3,
      EmptyDestination = -4

    }


    #region Class Level Variables

    // tells us if the grid of items mapping fields needs to be updated
    bool _mustUpdateGrid;
    bool _isInitialized;

    ResManager _resourceManager;

    K2RibbonItem ClearAllItem;
    K2RibbonItem AutoMapItem;
    /// <summary>
    /// True once UpdateK2Grid has rebuilt the mappings from the grid. Anything that could make
    /// those mappings stale sets it back to false, so the next flush rebuilds them.
    /// </summary>
    bool _hasUpdatedGrid;
    /// <summary>
    /// Set first thing in Dispose. The event handlers and RefreshDataGrid check it, so host events
    /// raised during or after teardown do nothing.
    /// </summary>
    bool _isDisposed;

    /// <summary>
    /// Names the work to resume after the process has been loaded on a worker thread. It is passed
    /// as the thread-pool state and read back in EndLongRunningProcess; the shown code passes only
    /// RefreshDataGrid and AutoMap.
    /// </summary>
    enum ItemAction
    {
      New,
      Edit,
      Remove,
      RemoveAll,
      AutoMap,
      None,
      RefreshDataGrid
    }


    #endregion

    #region public constructor

    public ProcessFieldMappingsPage2(IPCExternalProcessRegister dataObject)
      : base(dataObject)
    {
      InitializeComponent();
      // This line must follow InitializeComponent. _resourceManager is only assigned in
      // InitializeResources, which is called from OnInitialized, so the line relies on that having
      // run during component initialization.
      NoChildFieldsWarning.Text = _resourceManager.GetString("warningNoParentFields", CultureInfo.CurrentCulture);

      // Attach to events
      K2Grid.K2TextboxAddingFieldPart += K2Grid_K2TextboxAddingFieldPart;
      // Both grid handlers are detached again in Dispose.
      K2Grid.K2TextboxChanged += K2GridTextBoxChange;
      PageHelpIndex = "11011";
    }

    /// <summary>
    /// Every edit in a Value textbox hides any shown errors and marks the mappings stale. A cell
    /// may hold only a single field reference. If its first part is a ValueTypePart (typed text),
    /// or it has more than one part, the whole box is cleared. For example, dropping a second field
    /// beside an existing one gives two parts and empties the cell.
    /// </summary>
    void K2GridTextBoxChange(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      HideK2Errors();
      _hasUpdatedGrid = false;
      if (((K2TextBox)sender).K2Field.Parts.Count > 0 && (((K2TextBox)sender).K2Field.Parts[0] is ValueTypePart || ((K2TextBox)sender).K2Field.Parts.Count > 1))
        ((K2TextBox)sender).Clear();
    }

    /// <summary>
    /// Returns the result of CheckDragDrop to the grid's adding-part event for the part being
    /// dropped into a textbox.
    /// </summary>
    bool K2Grid_K2TextboxAddingFieldPart(object sender, K2GridDragDropEventArgs e)
    {
      return CheckDragDrop(e);
    }

    /// <summary>
    /// Decides whether a dropped field part may go into a Value cell, and shows an error on the
    /// target textbox when it may not. Workflow-context parts are always refused, and parts that
    /// are neither data nor XML field parts are accepted as they are. Data and XML parts are
    /// refused when the wizard definition, loaded process, event, activity or hosting process is
    /// missing. They are accepted outright when the loaded process is the hosting process, and
    /// otherwise go through the checks below.
    /// </summary>
    bool CheckDragDrop(K2GridDragDropEventArgs e)
    {
      bool valid = true;
      var fieldPart = e.FieldPart;
      if (fieldPart is WorkflowContextFieldPart)
      {
        valid = false;
      }
      else if (fieldPart is XmlFieldPart || fieldPart is DataFieldPart)
      {
        if ((WizardDefinition != null) && (WizardDefinition.Process != null) && (Event != null) && (Event.Activity != null) && (Event.Activity.Process != null))
        {
          // only validate fields that are from different processes than the one we are working in.
          if (WizardDefinition.Process.Guid.ToString("B") != Event.Activity.Process.Guid.ToString("B"))
          {
            if (valid)
            {
              string process = string.Empty;
              string activity = string.Empty;
              // A data field is looked up in the loaded process, at activity level when the part
              // carries an activity GUID, and is refused if its scope is Shared. A field that is
              // not found passes this step.
              if (fieldPart is DataFieldPart)
              {
                process = (fieldPart as DataFieldPart).ProcessGuid;
                activity = (fieldPart as DataFieldPart).ActivityGuid;
                string fieldName = (fieldPart as DataFieldPart).DataFieldName;
                DataField dataField = null;
                if (!string.IsNullOrEmpty(activity))
                {
                  var act = WizardDefinition.Process.FindChild(new Guid(activity), true) as Activity;
                  dataField = act != null ? act.DataFields[fieldName] : null;

                }
                else
                {
                  dataField = WizardDefinition.Process.DataFields[fieldName];
                }

                if (dataField != null)
                {
                  if (dataField.Scope == FieldScope.Shared)
                  {
                    ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidaActivityMapping_SharedField"));
                    valid = false;
                  }
                }
              }
              else if (fieldPart is XmlFieldPart)
              {
                process = (fieldPart as XmlFieldPart).ProcessGuid;
                activity = (fieldPart as XmlFieldPart).ActivityGuid;
              }
              if (valid)
              {
                // Activity-level parts are refused here. An accepted part is therefore a
                // process-level field that does not come from the hosting process.
                if (!string.IsNullOrEmpty(activity))
                {
                  ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidaActivityMapping"));
                  valid = false;
                }
                else if (process == null && activity == null)
                {
                  ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidaActivityMapping_NotUnderstood"));
                  valid = false;
                }
                else if (process == Event.Activity.Process.Guid.ToString("B") || activity == Event.Activity.Guid.ToString("B"))
                {
                  ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidFieldPartDropped"));
                  valid = false;
                }
                else
                {
                  foreach (Activity activity1 in Event.Activity.Process.Activities)
                  {
                    if (activity == activity1.Guid.ToString("B"))
                    {
                      ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidFieldPartDropped"));
                      valid = false;
                    }
                  }
                }
              }
            }
            if (valid)
            {
              // An XML part whose XPath contains more than one slash is refused. For "/a", IndexOf
              // and LastIndexOf both return 0, so it passes; for "/a/b" they return 0 and 2, so it
              // is refused. A path with no slash gives -1 for both and passes.
              if (fieldPart is XmlFieldPart)
              {
                if ((fieldPart as XmlFieldPart).XPath.LastIndexOf("/") > (fieldPart as XmlFieldPart).XPath.IndexOf("/"))
                {
                  ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidXmlFieldPartDropped"));
                  valid = false;
                }
              }
            }
          }
          else
          {
            valid = true;
          }
        }
        else
        {
          valid = false;
        }
      }
      return valid;
    }

    /// <summary>
    /// Returns the first Out or InOut mapping whose source is a data field part with this name
    /// (compared case-insensitively), or null; In mappings are ignored. The match is by name only,
    /// so a process field and an activity field with the same name resolve to the same mapping.
    /// </summary>
    IPCFieldMapping FindMappedDataField(string fieldName)
    {
      IPCFieldMapping mapping = null;
      foreach (IPCFieldMapping m in EventItem.FieldMappings)
      {
        if (m.DataDirection == Common.IPC.DataDirections.InOut ||
          m.DataDirection == Common.IPC.DataDirections.Out)
        {
          if (m.SourceFieldName is DataFieldPart && ((DataFieldPart)m.SourceFieldName).DataFieldName.Equals(fieldName, System.StringComparison.InvariantCultureIgnoreCase))
          {
            mapping = m;
            break;
          }
        }
      }
      return mapping;
    }

    /// <summary>
    /// Same search as FindMappedDataField, but for XML field parts, matched by XmlFieldName.
    /// </summary>
    IPCFieldMapping FindMappedXmlField(string fieldName)
    {
      IPCFieldMapping mapping = null;
      foreach (IPCFieldMapping m in EventItem.FieldMappings)
      {
        if (m.DataDirection == Common.IPC.DataDirections.InOut ||
          m.DataDirection == Common.IPC.DataDirections.Out)
        {
          if (m.SourceFieldName is XmlFieldPart && ((XmlFieldPart)m.SourceFieldName).XmlFieldName.Equals(fieldName, System.StringComparison.InvariantCultureIgnoreCase))
          {
            mapping = m;
            break;
          }
        }
      }
      return mapping;
    }

    /// <summary>
    /// Rebuilds the grid rows from the current fields and mappings. refreshContextBrowser is true
    /// on activation and after a load, and false when rows are rebuilt after field changes or
    /// auto-mapping.
    /// </summary>
    void RefreshDataGrid(bool refreshContextBrowser)
    {
      if (_isDisposed)
        return;

      // With no process loaded, the load runs on a worker thread. EndLongRunningProcess calls back
      // here with true once the load succeeds; a failed load ends there with no further refresh.
      if (WizardDefinition.Process == null)
      {
        LoadProcessAndExecute(ItemAction.RefreshDataGrid);
      }
      else
      {
        if (Event != null && Event.Activity != null && Event.Activity.Process != null)
        {
          // we must make sure the context of the object browser doesnt get updated if the
          // process is the same as a process hosting an activity.  It would provide a false promise
          // that it is possible to map outgoing parameters as xml or data fields to process level fields.
          if (refreshContextBrowser)
          {
            string loadedProcessGuid = WizardDefinition.Process.Guid.ToString("B");
            string activityProcessGuid = Event.Activity.Process.Guid.ToString("B");
            if (loadedProcessGuid != activityProcessGuid)
            {
              base.Wizard.Host.UpdateObjectBrowserContext(new object[] { Event.Activity.Process, WizardDefinition.Process });
            }
          }

          // From this point UpdateK2Grid may rebuild the mappings from the rows. Before any rows
          // exist, it leaves the mappings untouched.
          _mustUpdateGrid = true;
          Process process = Event.Activity.Process;
          // Detaching before attaching keeps repeated refreshes from stacking duplicate handlers
          // on the process, the activity and their fields. The per-field handlers are re-added in
          // the loops below.
          UnsubscribeDataFieldEvents(Event.Activity.Process);
          process.ItemAdded += DataXmlField_ItemAdded;
          process.ItemRemoved += DataXmlField_ItemRemoved;
          Event.Activity.ItemAdded += DataXmlField_ItemAdded;
          Event.Activity.ItemRemoved += DataXmlField_ItemRemoved;

          // The columns are recreated on every refresh. Their Path values bind to K2GridItem
          // properties, and the Value column's RequiredPath binds to Required, which every row
          // sets to false.
          K2Grid.ColumnDefinitions.Clear();
          K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
          {
            ColumnType = K2GridColumnType.TextColumn,
            Heading = _resourceManager.GetString("gridColumnFieldName", CultureInfo.CurrentCulture),
            Path = "ProcessField",
            Width = new GridLength(140, GridUnitType.Pixel)
          });
          K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
          {
            ColumnType = K2GridColumnType.TextColumn,
            Heading = _resourceManager.GetString("gridColumnDescription", CultureInfo.CurrentCulture),
            Path = "TypeDescription",
            Width = new GridLength(120, GridUnitType.Pixel),
            IsMapping = true
          });
          K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
          {
            ColumnType = K2GridColumnType.ContextColumn,
            Heading = _resourceManager.GetString("gridColumnValue", CultureInfo.CurrentCulture),
            Path = "Value",
            Width = new GridLength(200, GridUnitType.Pixel),
            IsMapping = true,
            RequiredPath = "Required",
            Context = ((IPCInternal)DataObject).Event,
            ParentWindowHandle = Wizard.Host.WindowHandle
          });

          // Rows are added in a fixed order: process data fields, process XML fields, activity
          // data fields, then activity XML fields, each filtered by ShowField. A field with a
          // matching mapping shows that mapping's destination part; otherwise its Value is an
          // empty K2Field. Each shown field also gets a PropertyChanged handler so that renames
          // reach its row.
          List<K2GridItem> items = new List<K2GridItem>();
          foreach (DataField df in process.DataFields)
          {
            if (ShowField(df))
            {
              df.PropertyChanged += dataField_PropertyChanged;
              IPCFieldMapping mapping = FindMappedDataField(df.Name);
              items.Add(new K2GridItem()
              {
                ProcessField = df.Name,
                Required = false,
                TypeDescription = _resourceManager.GetString("lblFieldType_ProcessDataField", CultureInfo.CurrentCulture),
                Value = mapping != null ? new K2Field(new K2FieldPart[] { mapping.DestinationFieldName }) : new K2Field(),
                Tag = df,
                SourceFieldName = mapping != null ? mapping.SourceFieldName : null,
                Mapping = mapping
              });
            }
          }
          foreach (XmlField xf in process.XmlFields)
          {
            if (ShowField(xf))
            {
              xf.PropertyChanged += xmlField_PropertyChanged;
              IPCFieldMapping mapping = FindMappedXmlField(xf.Name);
              items.Add(new K2GridItem()
              {
                ProcessField = xf.Name,
                Required = false,
                TypeDescription = _resourceManager.GetString("lblFieldType_XMLDatField", CultureInfo.CurrentCulture),
                Value = mapping != null ? new K2Field(new K2FieldPart[] { mapping.DestinationFieldName }) : new K2Field(),
                Tag = xf,
                SourceFieldName = mapping != null ? mapping.SourceFieldName : null,
                Mapping = mapping
              });
            }
          }

          foreach (DataField df in Event.Activity.DataFields)
          {
            if (ShowField(df))
            {
              df.PropertyChanged += dataField_PropertyChanged;
              IPCFieldMapping mapping = FindMappedDataField(df.Name);
              items.Add(new K2GridItem()
              {
                ProcessField = df.Name,
                Required = false,
                TypeDescription = _resourceManager.GetString("lblFieldType_ActivityDataField", CultureInfo.CurrentCulture),
                Value = mapping != null ? new K2Field(new K2FieldPart[] { mapping.DestinationFieldName }) : new K2Field(),
                Tag = df,
                SourceFieldName = mapping != null ? mapping.SourceFieldName : null,
                Mapping = mapping
              });
            }
          }
          foreach (XmlField xf in Event.Activity.XmlFields)
          {
            if (ShowField(xf))
            {
              xf.PropertyChanged += xmlField_PropertyChanged;
              IPCFieldMapping mapping = FindMappedXmlField(xf.Name);
              items.Add(new K2GridItem()
              {
                ProcessField = xf.Name,
                Required = false,
                TypeDescription = _resourceManager.GetString("lblFieldType_ActivityXMLDatField", CultureInfo.CurrentCulture),
                Value = mapping != null ? new K2Field(new K2FieldPart[] { mapping.DestinationFieldName }) : new K2Field(),
                Tag = xf,
                SourceFieldName = mapping != null ? mapping.SourceFieldName : null,
                Mapping = mapping
              });
            }
          }
          K2Grid.ItemsSource = items;
          // The warning takes the place of an empty grid. This happens, for example, when every
          // field is Shared, belongs to the "Configuration" category or carries the reserved name
          // prefix.
          if (items.Count == 0)
          {
            NoChildFieldsWarning.Visibility = Visibility.Visible;
          }
          else
          {
            NoChildFieldsWarning.Visibility = Visibility.Collapsed;
          }

        }
      }
    }

    /// <summary>
    /// Hides XML fields whose lower-cased name starts with "ipcsourcefieldmappingname", fields
    /// whose category is exactly "Configuration" (a case-sensitive match), and Shared-scope fields.
    /// Every other XML field gets a row.
    /// </summary>
    private bool ShowField(XmlField xmlField)
    {
      if (xmlField.Name.ToLower().StartsWith("ipcsourcefieldmappingname"))
      {
        return false;
      }

      if (xmlField.Category == "Configuration")
        return false;

      if (xmlField.Scope == FieldScope.Shared)
        return false;
      
      return true;
    }

    /// <summary>
    /// Same filter as the XML overload, applied to data fields.
    /// </summary>
    private bool ShowField(DataField dataField)
    {
      if (dataField.Name.ToLower().StartsWith("ipcsourcefieldmappingname"))
      {
        return false;
      }

      if (dataField.Category == "Configuration")
        return false;

      if (dataField.Scope == FieldScope.Shared)
        return false;

      return true;
    }

    /// <summary>
    /// Reverses the subscriptions RefreshDataGrid makes: the collection events on the given process
    /// and on the event's activity, and PropertyChanged on each field of both. A null process skips
    /// everything, including the activity. When the process is not null, Event.Activity must not be
    /// null either.
    /// </summary>
    void UnsubscribeDataFieldEvents(Process process)
    {
      if (process != null)
      {
        process.ItemAdded -= DataXmlField_ItemAdded;
        process.ItemRemoved -= DataXmlField_ItemRemoved;
        Event.Activity.ItemAdded -= DataXmlField_ItemAdded;
        Event.Activity.ItemRemoved -= DataXmlField_ItemRemoved;

        foreach (DataField df in process.DataFields)
        {
          UnsubscribeDataField(df);
        }
        foreach (XmlField xf in process.XmlFields)
        {
          UnsubscribeXmlField(xf);
        }
        foreach (DataField df in Event.Activity.DataFields)
        {
          UnsubscribeDataField(df);
        }
        foreach (XmlField xf in Event.Activity.XmlFields)
        {
          UnsubscribeXmlField(xf);
        }
      }
    }

    void UnsubscribeXmlField(XmlField xmlField)
    {
      xmlField.PropertyChanged -= xmlField_PropertyChanged;
    }

    void UnsubscribeDataField(DataField dataField)
    {
      dataField.PropertyChanged -= dataField_PropertyChanged;
    }

    /// <summary>
    /// Applies a rename to each row whose Tag has the renamed item's GUID. Setting ProcessField
    /// raises PropertyChanged, so only that cell updates. XML rows continue early because a Tag is
    /// never both an XmlField and a DataField.
    /// </summary>
    void CheckNameChanges(SourceCode.Framework.PropertyChangedEventArgs e)
    {
      foreach (K2GridItem item in K2Grid.ItemsSource)
      {
        if (item.Tag is XmlField)
        {
          if ((item.Tag as XmlField).Guid.ToString("B") == e.Item.Guid.ToString("B"))
          {
            item.ProcessField = (string)e.NewValue;
          }

          continue;
        }

        if (item.Tag is DataField)
        {
          if ((item.Tag as DataField).Guid.ToString("B") == e.Item.Guid.ToString("B"))
          {
            item.ProcessField = (string)e.NewValue;
          }
        }
      }
    }

    /// <summary>
    /// Only Name changes affect a row. Other property changes are ignored.
    /// </summary>
    void xmlField_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      if (!_isDisposed)
      {
        if (e.PropertyName == "Name")
        {
          CheckNameChanges(e);
        }
      }
    }

    void dataField_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      if (!_isDisposed)
      {
        if (e.PropertyName == "Name")
        {
          CheckNameChanges(e);
        }
      }
    }

    /// <summary>
    /// The removed field's handler is detached first. UpdateK2Grid then saves the current cell
    /// values into mappings before RefreshDataGrid rebuilds the rows from those mappings, so
    /// unsaved edits survive the rebuild. Clearing _hasUpdatedGrid afterwards lets the next flush
    /// read the new rows.
    /// </summary>
    void DataXmlField_ItemRemoved(object sender, ItemChangeEventArgs e)
    {
      if (!_isDisposed)
      {
        if (e.Item is DataField)
          UnsubscribeDataField(e.Item as DataField);
        if (e.Item is XmlField)
          UnsubscribeXmlField(e.Item as XmlField);
        UpdateK2Grid();
        RefreshDataGrid(false);
        _hasUpdatedGrid = false;
      }
    }

    /// <summary>
    /// Runs the same flush-and-rebuild when a field is added, so the new field gets its own row.
    /// </summary>
    void DataXmlField_ItemAdded(object sender, ItemChangeEventArgs e)
    {
      if (!_isDisposed)
      {
        UpdateK2Grid();
        RefreshDataGrid(false);
        _hasUpdatedGrid = false;
      }
    }

    IPCEvent Event
    {
      get
      {
        // Read from DataObject on every access; nothing is cached, so the page always sees the
        // current event.
        return ((IPCExternalProcessRegister)DataObject).Event;
      }
    }

    IPCEventItem EventItem
    {
      get
      {
        return ((IPCExternalProcessRegister)DataObject).EventItem;
      }
    }

    IPCWizardDefinition WizardDefinition
    {
      get
      {
        // The wizard definition cast to IPCWizardDefinition, which is null for any other
        // definition type.
        return Event.WizardDefinition as IPCWizardDefinition;
      }
    }

    /// <summary>
    /// Change the setting of actually being able to run the loader ot load items when the page loads.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      Enabled = true;

      _isInitialized = true;

      // Resources come first because the constructor and later steps read _resourceManager. The
      // ribbon is built before data is loaded.
      InitializeResources();
      InitializeRibbon();
      SetListViewSorting();
      LoadData();
      ToggleControls();
    }



    protected override bool OnActivate()
    {
      // The object browser first points at the hosting process. RefreshDataGrid(true) then widens
      // it to include the loaded process when the two differ.
      base.Wizard.Host.UpdateObjectBrowserContext(Event.Activity.Process);
      RefreshDataGrid(true);
      base.Wizard.Host.ShowObjectBrowser();
      // Cleared so that the next flush rebuilds the mappings from the freshly built rows.
      _hasUpdatedGrid = false;
      return true;
    }

    protected override bool OnDeactivate()
    {
      base.Wizard.Host.UpdateObjectBrowserContext(Event.Activity.Process);
      UnsubscribeDataFieldEvents(WizardDefinition.Process);
      // Leaving the page flushes the grid into mappings, then drops mappings whose fields were
      // deleted, and shows a warning when any were removed.
      UpdateK2Grid();
      var removedMappings = EventItem.RemoveDeletedDataFieldMappings(Event.Activity.Process,
                                                                     WizardDefinition.Process, EventItem);

      if (removedMappings)
      {
        Workflow.Wizards.InfoPath.Common.ShowMessage(
          Wizard.Host.WindowHandle,
          ModalWindowIconTypes.Warning,
          _resourceManager.GetString("warningMappingsWereDeleted"));
      }
      return true;
    }

    protected override bool OnValidate()
    {
      // Data is saved only when validation passes; the result goes back to the wizard unchanged.
      var result = ValidatePage();
      if (result)
      {
        SaveData();
      }
      return result;
    }

    protected override void Dispose(bool disposing)
    {
      // Set before any teardown so that handlers fired during disposal return early.
      _isDisposed = true;
      if (disposing)
      {
        // processField is disposed only when this page created it in LoadProcessAndExecute. When
        // it is the event item's ProcessRunTime object, the event item still holds it.
        if (processField != null && !object.ReferenceEquals(processField, EventItem.ProcessRunTime))
        {
          processField.Dispose();
        }
        if (_resourceManager != null)
        {
          _resourceManager.Dispose();
        }
        if (_k2TextBoxAssociations != null)
        {
          _k2TextBoxAssociations.Clear();
        }
        K2Grid.K2TextboxAddingFieldPart -= K2Grid_K2TextboxAddingFieldPart;
        K2Grid.K2TextboxChanged -= K2GridTextBoxChange;
        UnsubscribeDataFieldEvents(Event.Activity.Process);
      }
      // These references are cleared even when disposing is false.
      _resourceManager = null;
      _k2TextBoxAssociations = null;
      processField = null;
      base.Dispose(disposing);
    }
    #endregion

    #region private helpers

    bool IsProcessUnloaded()
    {
      // Counts a disposed process as unloaded as well as a missing one. autoMapItem_Click uses
      // this to decide whether to ask before loading.
      return (WizardDefinition.Process == null || WizardDefinition.Process.IsDisposed);
    }

    /// <summary>
    /// Initializes the resources that the page uses.
    /// </summary>
    void InitializeResources()
    {
      _resourceManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
      _resourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Initializes the ribbon for the top of the screen.
    /// </summary>
    private void InitializeRibbon()
    {
      //Create the ribbon control
      K2Ribbon k2Ribbon = new K2Ribbon();
      // The ribbon sits in row 0, column 0 of grdMain. It holds auto-map, a separator, then
      // clear-all, with tab indexes 0 and 1.
      Grid.SetRow(k2Ribbon, 0);
      Grid.SetColumn(k2Ribbon, 0);
      grdMain.Children.Add(k2Ribbon);

      //Add in buttons

      AutoMapItem = new K2RibbonItem();
      AutoMapItem.SetContent(Resource.btnAutoMap, CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.AutoMapImage, ImageFormat.Png));
      AutoMapItem.Click += new RoutedEventHandler(autoMapItem_Click);
      AutoMapItem.TabIndex = 0;
      k2Ribbon.Items.Add(AutoMapItem);

      k2Ribbon.Items.Add(new K2RibbonSeperator());

      ClearAllItem = new K2RibbonItem();
      ClearAllItem.SetContent(Resource.btnClearAllMappings, CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SharePoint.SPSharedResources.DeleteAll, ImageFormat.Png));
      ClearAllItem.Click += new RoutedEventHandler(clearAllItem_Click);
      ClearAllItem.TabIndex = 1;
      k2Ribbon.Items.Add(ClearAllItem);

      k2Ribbon.UpdateLayout();
    }

    void SetListViewSorting()
    {
    }

    void HideK2Errors()
    {
      // Errors from HideK2Error are swallowed, so clearing errors never interrupts text-change
      // handling or validation.
      try
      {
        HideK2Error(K2Grid);
      }
      catch { }
    }

    /// <summary>
    /// Builds a DataSet with one table, "items", holding one row per field mapping of the event
    /// item: its GUID, a source label, a direction label and the destination field name. In
    /// mappings show the composite-value label as source, Out and InOut mappings show the source
    /// field's name, and any other direction shows the no-value label. Each row is added to the
    /// table before its columns are filled.
    /// </summary>
    DataSet GetDataContext()
    {
      DataSet source = new DataSet();
      source.Tables.Add("items");
      source.Tables["items"].Columns.Add(new DataColumn("guid"));
      source.Tables["items"].Columns.Add(new DataColumn("sourceField"));
      source.Tables["items"].Columns.Add(new DataColumn("dataDirection"));
      source.Tables["items"].Columns.Add(new DataColumn("destinationField"));

      DataRow row = null;
      foreach (IPCFieldMapping mapping in EventItem.FieldMappings)
      {
        row = source.Tables["items"].NewRow();
        source.Tables["items"].Rows.Add(row);

        // unsupported fields will still need a valid guid
        row[0] = mapping.Guid.ToString();
        switch (mapping.DataDirection)
        {
          case Common.IPC.DataDirections.In:
            {
              row[1] = global::SourceCode.Workflow.Wizards.IPC.Resources.Resource.labelCompositeValue;
              break;
            }
          case Common.IPC.DataDirections.Out:
          case Common.IPC.DataDirections.InOut:
            {
              row[1] = IPCFieldMapping.GetFieldName(mapping.SourceFieldName);
              break;
            }
          default:
            {
              row[1] = global::SourceCode.Workflow.Wizards.IPC.Resources.Resource.labelNoValue;
              break;
            }
        }
        row[2] = GetEnumAsString(mapping.DataDirection);
        row[3] = IPCFieldMapping.GetFieldName(mapping.DestinationFieldName);
      }
      return source;
    }

    /// <summary>
    /// Returns the short resource label for a direction. Unknown values give an empty string.
    /// </summary>
    string GetEnumAsString(Common.IPC.DataDirections value)
    {
      string output = string.Empty;
      switch (value)
      {
        case SourceCode.Workflow.Common.IPC.DataDirections.In:
          {
            output = Resource.enumInShortDescription;
            break;
          }
        case SourceCode.Workflow.Common.IPC.DataDirections.Out:
          {
            output = Resource.enumOutShortDescription;
            break;
          }
        case SourceCode.Workflow.Common.IPC.DataDirections.InOut:
          {
            output = Resource.enumInOutShortDescription;
            break;
          }
        default:
          {
            break;
          }
      }
      return output;
    }

    void LoadData()
    {
    }

    void SaveData()
    {
    }

    bool ValidatePage()
    {      
      // If this page is not visible, then there is nothing for us to validate.
      if (!base.Visible)
      {
        return true;
      }

      HideK2Errors();
      bool validPage = true;

      // Runs the same flush and prune as OnDeactivate, here before any check, so validation sees
      // the mappings the grid currently holds.
      UpdateK2Grid();
      var removedMappings = EventItem.RemoveDeletedDataFieldMappings(Event.Activity.Process,
                                                                     WizardDefinition.Process,
                                                                     EventItem);
      if (removedMappings)
      {
        Workflow.Wizards.InfoPath.Common.ShowMessage(
          Wizard.Host.WindowHandle,
          ModalWindowIconTypes.Warning,
          _resourceManager.GetString("warningMappingsWereDeleted"));
      }

      // Maps each failing mapping to a reason key, "NotInChild" or "InvalidDataTypes"; these keys
      // are read only within this method.
      var invalidMappings = new Dictionary<IPCFieldMapping, string>();

      // now validate that there are mappings that are valid to map to
      // AFTER the associations are updated in the grid.
      if (WizardDefinition.Process != null)
      {
        foreach (IPCFieldMapping mapping in EventItem.FieldMappings)
        {
          // make sure there are valid destinations... the mapping connects to a valid
          // field in the process that was loaded
          bool destinationFound = false;
          // Only Out mappings whose destination is a data or XML field part are checked for a
          // same-named field in the loaded process (compared case-insensitively). Other
          // destinations, such as the empty ValueTypePart that CreateMapping uses for a blank
          // cell, skip this check.
          if (mapping.DataDirection == Common.IPC.DataDirections.Out)
          {
            if (mapping.DestinationFieldName is DataFieldPart)
            {
              foreach (DataField df in WizardDefinition.Process.DataFields)
              {
                if (df.Name.Equals(((DataFieldPart)mapping.DestinationFieldName).DataFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                  destinationFound = true;
                  break;
                }
              }
              if (!destinationFound)
              {
                invalidMappings.Add(mapping, "NotInChild");
              }
            }
            else if (mapping.DestinationFieldName is XmlFieldPart)
            {
              bool found = false;
              foreach (XmlField xf in WizardDefinition.Process.XmlFields)
              {
                if (xf.Name.Equals(((XmlFieldPart)mapping.DestinationFieldName).XmlFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                  found = true;
                  break;
                }
              }
              if (!found)
              {
                invalidMappings.Add(mapping, "NotInChild");
              }
            }
          }
          ValidationErrors error = ValidationErrors.AllOK;
          // IsValid runs for every Out mapping. A mapping already marked NotInChild keeps that
          // reason, so a missing destination is reported once, with the more specific message.
          if (mapping.DataDirection == Common.IPC.DataDirections.Out && (error = IsValid(mapping)) != ValidationErrors.AllOK)
          {
            if (!invalidMappings.ContainsKey(mapping))
              invalidMappings.Add(mapping, "InvalidDataTypes");
          }
        }
      }

      // A page-level error goes on the grid. Per-cell errors go only to mappings that UpdateK2Grid
      // linked to a textbox; any other failing mapping shows only the grid message. Clearing
      // _hasUpdatedGrid makes the next flush rebuild the mappings and their links.
      if (invalidMappings.Count > 0)
      {
        ShowK2Error(K2Grid, Resource.errorInvalidFieldMappings);
        if (_k2TextBoxAssociations != null)
        {
          foreach (KeyValuePair<IPCFieldMapping, string> error in invalidMappings)
          {
            K2TextBox errorTextBox;
            if (_k2TextBoxAssociations.TryGetValue(error.Key, out errorTextBox))
              ShowK2Error(errorTextBox, (error.Value == "NotInChild") ? Resource.errorInvalidFieldMappingNotInChild : Resource.errorInvalidFieldMappingSpecific);
          }
        }
        _hasUpdatedGrid = false;
        validPage = false;
      }
      return validPage;
    }

    /// <summary>
    /// Links each mapping created by UpdateK2Grid to the first textbox of its row, so that
    /// ValidatePage can mark that cell. It is replaced on every rebuild and cleared in Dispose.
    /// </summary>
    Dictionary<IPCFieldMapping, K2TextBox> _k2TextBoxAssociations;

    /// <summary>
    /// Writes the grid back into the event item. This runs only when rows exist and nothing has
    /// been flushed since the last change. Every Out and InOut mapping is removed, with the
    /// mappings collected into a list first so the collection is not changed while it is being
    /// enumerated. Then one new Out mapping is created for each item from GetSelectedItems, after
    /// UpdateBindings has pushed the textbox contents into the items. InOut mappings therefore come
    /// back as Out, and In mappings are left alone.
    /// </summary>
    void UpdateK2Grid()
    {
      if (!_hasUpdatedGrid)
      {
        if (_mustUpdateGrid)
        {
          _hasUpdatedGrid = true;
          _k2TextBoxAssociations = new Dictionary<IPCFieldMapping, K2TextBox>();

          List<IPCFieldMapping> incomingItems = new List<IPCFieldMapping>();
          foreach (IPCFieldMapping mapping in EventItem.FieldMappings)
          {
            if (mapping.DataDirection == Common.IPC.DataDirections.Out || mapping.DataDirection == Common.IPC.DataDirections.InOut)
            {
              incomingItems.Add(mapping);
            }
          }
          foreach (IPCFieldMapping removableMapping in incomingItems)
          {
            EventItem.FieldMappings.Remove(removableMapping);
          }

          K2Grid.UpdateBindings();
          foreach (K2GridItem item in K2Grid.GetSelectedItems())
          {
            IPCFieldMapping mapping = CreateMapping(item.Tag as K2Object, item.Value as K2Field, item.SourceFieldName);
            EventItem.FieldMappings.Add(mapping);
            var textbox = K2Grid.GetItemK2TextBoxes(item);
            if (textbox != null && textbox.Count > 0)
            {
              _k2TextBoxAssociations.Add(mapping, textbox[0]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds an Out mapping. The destination is the first part of value, or a new ValueTypePart
    /// when the cell is empty. The source is a clone of sourceFieldName when given; otherwise it is
    /// a new DataFieldPart for a DataField, or an XmlFieldPart for anything else. SourceFieldType
    /// is derived from the final source part, so it is set only after the initializer has run.
    /// </summary>
    IPCFieldMapping CreateMapping(K2Object field, K2Field value, K2FieldPart sourceFieldName)
    {
      IPCFieldMapping mapping;
      mapping = new IPCFieldMapping(EventItem)
      {
        DataDirection = Common.IPC.DataDirections.Out,
        DestinationFieldName = value.Parts.Count > 0 ? value.Parts[0] : new ValueTypePart(), /* can be composite data for xmlfields */
        DestinationFieldValue = null,
        SourceFieldName = sourceFieldName != null ? sourceFieldName.Clone() : (field is DataField) ? new DataFieldPart(field as DataField) : (K2FieldPart)new XmlFieldPart(field as XmlField) /* can be xml or data fields */
      };
      mapping.SourceFieldType = IPCFieldMapping.GetBindFieldType(mapping.SourceFieldName);
      return mapping;
    }

    /// <summary>
    /// Runs three checks in order and returns the first failure. It checks that the destination
    /// exists in the loaded process (skipped when none is loaded), then the field type, then the
    /// data type. ValidatePage only compares the result with AllOK.
    /// </summary>
    internal ValidationErrors IsValid(IPCFieldMapping mapping)
    {
      //check to see if they are actually using a destination in the process there are only destinations in the process itself if the source field is empty
      if ((WizardDefinition.Process != null) && (!WizardDefinition.DestinationFieldExists(WizardDefinition.Process, mapping)))
      {
        return ValidationErrors.DestinationDoesntExist;
      }
      if (!mapping.IsValidFieldType())
      {
        return ValidationErrors.InvalidFieldType;
      }
      if (!mapping.IsValidDataType())
      {
        return ValidationErrors.InvalidDataType;
      }
      return ValidationErrors.AllOK;
    }

    void ToggleControls()
    {
    }

    void ToggleRemoveAll()
    {
    }
    #endregion

    WizardHelper wizardHelper;
    /// <summary>
    /// Names the process to load. It is either the event item's ProcessRunTime or a K2Field created
    /// in LoadProcessAndExecute; only the latter is disposed by Dispose.
    /// </summary>
    private K2Field processField;
    void LoadProcessAndExecute(ItemAction action)
    {
      wizardHelper = new WizardHelper();
      // The run-time value is used only when it is non-empty and ProcessExists finds it. Otherwise
      // a new field wraps EventItem.ProcessDesignTime in a ValueTypePart.
      if (!String.IsNullOrEmpty(EventItem.ProcessRunTime.DesignTimeValue) && WizardDefinition.ProcessExists(Event, EventItem.ProcessRunTime.DesignTimeValue))
      {
        processField = EventItem.ProcessRunTime;
      }
      else
      {
        processField = new K2Field(EventItem);
        processField.Parts.Add(new ValueTypePart(EventItem.ProcessDesignTime));
      }
      // The load runs on the thread pool with action as its state. The busy indicator is then
      // shown with the loading message, and the process field's design-time value on a new line;
      // the worker closes it when done.
      System.Threading.ThreadPool.QueueUserWorkItem(RunLongRunningProcess, action);

      string message = _resourceManager.GetString("messageProcessLoading", CultureInfo.CurrentCulture) + System.Environment.NewLine + processField.DesignTimeValue;
      if (Wizard != null)
        wizardHelper.ShowWizardIsBusy(Wizard, message);
    }

    /// <summary>
    /// Runs on the worker thread. UI work is marshalled through Dispatcher.Invoke, which blocks the
    /// worker until the UI thread has run it. The object browser is updated only after a successful
    /// load. The follow-up runs after a one-second pause, and the busy indicator is closed from the
    /// worker once the follow-up has finished.
    /// </summary>
    void RunLongRunningProcess(object e)
    {
      try
      {
        WizardDefinition.Process = WizardDefinition.LoadProcess(Event, processField.DesignTimeValue);
      }
      catch (Exception)
      {
        // A failed load leaves the process unloaded, as when it is not found.
      }
      if (WizardDefinition.Process != null)
      {
        this.Dispatcher.Invoke(new Action(UpdateContextBrowserAfterProcessLoad));
      }
      System.Threading.Thread.Sleep(1000);
      this.Dispatcher.Invoke(new Action<object>(EndLongRunningProcess), e);
      wizardHelper.CloseWizardIsBusy();
    }

    void UpdateContextBrowserAfterProcessLoad()
    {
      base.Wizard.Host.UpdateObjectBrowserContext(WizardDefinition.Process);
    }

    void EndLongRunningProcess(object e)
    {
      // An AutoMap request therefore only loads the process. The mapping itself runs on a later
      // click, when IsProcessUnloaded is false.
      ItemAction action = (ItemAction)e;
      // Only RefreshDataGrid has a follow-up here, and only once a process is loaded.
      if (action == ItemAction.RefreshDataGrid && WizardDefinition.Process != null)
      {
        RefreshDataGrid(true);
      }
    }

    /// <summary>
    /// Removes any evented bindings for wizard pages that the wizard factory added at clean up time.
    /// </summary>
    public void CleanupPage()
    {
      // Detaches the same hosting-process subscriptions that Dispose detaches, without disposing
      // the page.
      UnsubscribeDataFieldEvents(Event.Activity.Process);
    }

    public void clearAllItem_Click(object sender, RoutedEventArgs e)
    {
      // Bindings are pushed and every Value cell is emptied. Then every Out and InOut mapping is
      // removed, collected into a list first so the collection is not changed mid-enumeration; In
      // mappings stay.
      K2Grid.UpdateBindings();
      K2Grid.ClearAllTextBoxValues();

      List<IPCFieldMapping> mappings = new List<IPCFieldMapping>();
      foreach (IPCFieldMapping mapping in EventItem.FieldMappings)
      {
        if (mapping.DataDirection == Common.IPC.DataDirections.Out || mapping.DataDirection == Common.IPC.DataDirections.InOut)
        {
          mappings.Add(mapping);
        }
      }
      foreach (var mapping in mappings)
      {
        EventItem.FieldMappings.Remove(mapping);
      }
    }

    public void autoMapItem_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // When no process is loaded, the user is asked first. Yes starts a load, and No does
        // nothing. Any exception from loading or mapping is shown as an error message rather than
        // propagated.
        if (IsProcessUnloaded())
        {
          string promptHeading = _resourceManager.GetString("processPromptHeading", CultureInfo.CurrentCulture);
          string promptMessage = _resourceManager.GetString("processPromptMessage", CultureInfo.CurrentCulture);
          ModalWindowButtonTypes selection = Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, promptHeading, promptMessage,
                ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
          if (selection.Equals(ModalWindowButtonTypes.Yes))
          {
            LoadProcessAndExecute(ItemAction.AutoMap);
          }
        }
        else
        {
          AutoMapItems();
        }
      }
      catch (Exception ex)
      {
        Workflow.Wizards.InfoPath.Common.ShowMessage(
          Wizard.Host.WindowHandle,
          ModalWindowIconTypes.Error,
          ex.Message);
      }
    }

    /// <summary>
    /// Pairs fields by name, ignoring case. For each data field of the loaded process, the first
    /// hosting-process data field with the same name becomes the source, and the loaded field
    /// becomes the destination. For example, a loaded "OrderId" and a hosting "orderid" give a
    /// mapping from the hosting field to the loaded one. XML fields are paired the same way. Only
    /// process-level fields of the hosting process are considered, not activity fields.
    /// </summary>
    private void AutoMapItems()
    {
      if (WizardDefinition.Process != null)
      {
        K2Grid.UpdateBindings();
        // Flushing first turns the current cell values into mappings. FindMapped* then sees manual
        // entries, and auto-map adds no second mapping for a field already mapped.
        UpdateK2Grid();

        // first map any data fields that have similar names to the fields on the process
        foreach (DataField df in WizardDefinition.Process.DataFields)
        {
          // if there is a similar named field on the custom event, map it.
          foreach (DataField customDataField in Event.Activity.Process.DataFields)
          {
            if (customDataField.Name.Equals(df.Name, System.StringComparison.InvariantCultureIgnoreCase))
            {
              // if this field is already mapped go on to the next field.
              var existingMapping = FindMappedDataField(df.Name);
              if (existingMapping != null)
              {
                break;
              }                                                                  
              // Caller data field as source, and the same-named child field as the destination.
              var newMapping = CreateMapping(customDataField, new K2Field(new K2FieldPart[] { new DataFieldPart(df) }), new DataFieldPart(customDataField));
              EventItem.FieldMappings.Add(newMapping);
              break;
            }
          }
        }
        // then map any xml fields that have similar names to the fields on the process
        foreach (XmlField xmlField in WizardDefinition.Process.XmlFields)
        {
          // if there is a similar named field on the custom event, map it.
          foreach (XmlField customXmlField in Event.Activity.Process.XmlFields)
          {
            if (xmlField.Name.Equals(customXmlField.Name, System.StringComparison.InvariantCultureIgnoreCase))
            {
              // if this field is already mapped go on to the next field.
              var existingMapping = FindMappedXmlField(customXmlField.Name);
              if (existingMapping != null)
              {
                break;
              }
              var newMapping = CreateMapping(xmlField, new K2Field(new K2FieldPart[] { new XmlFieldPart(xmlField) }), new XmlFieldPart(customXmlField));
              EventItem.FieldMappings.Add(newMapping);
              break;
            }
          }
        }
      }
      // Rebuilds the rows from the updated mappings so that the new pairs appear in the Value
      // cells.
      RefreshDataGrid(false);
    }
  }
}
