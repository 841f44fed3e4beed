/*
 * Lets the user map values onto the data and XML fields of a separately loaded process
 * (WizardDefinition.Process), one grid row per field, for an IPC event whose own process is
 * Event.Activity.Process. The loaded process is fetched on a thread-pool thread behind a busy
 * message, and the grid is built on the UI thread when that load returns. Rows start from the
 * event item's In and InOut mappings, and follow field renames, additions and removals in the
 * loaded process through subscribed events. Grid edits become mappings only when UpdateK2Grid
 * replaces every In mapping with one built from the grid rows. Deactivation, validation and
 * auto-map all run it first.
 */
#pragma warning disable 1591
namespace SourceCode.Workflow.Wizards.IPC
{
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
    using IPCFieldMapping = SourceCode.Workflow.Design.IPC.IPCFieldMapping;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Markup;
	using System.Windows.Threading;
	using System.Windows.Interop;

	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Wizards;
	using SourceCode.HostClientAPI;

	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.IPC;
	using SourceCode.Workflow.VisualDesigners;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;

	using SourceCode.Workflow.Wizards.IPC.Resources;
	using SourceCode.Workflow.Wizards.InfoPath;
	using SourceCode.Workflow.Wizards.SharePoint;

	using SourceCode.Workflow.Common.IPC;
	using System.Windows.Input;

	/// <summary>
    /// Interaction logic for ProcessFieldMappingsPage.xaml
    /// </summary>
    public partial class ProcessFieldMappingsPage : WizardPage, IIPCPage
    {
        #region Private Members

        /// <summary>
        /// False until RefreshDataGrid has started the first asynchronous process load. While
        /// false, RefreshDataGrid defers to that load instead of building the grid.
        /// </summary>
        private bool                                    _hasLoadedProcessFirstTime      = false;
        /// <summary>
        /// Set once RefreshDataGrid has built the grid rows. UpdateK2Grid does nothing until then,
        /// because it would strip the In mappings and find no rows to rebuild them from.
        /// </summary>
        private bool                                    _mustUpdateGrid                 = false;
        /// <summary>
        /// Identifies the process to load. It is either borrowed from EventItem.ProcessRunTime or
        /// created here, and Dispose frees only the created case.
        /// </summary>
        private K2Field                                 processField                    = null;
        private bool                                    _isInitialized                  = false;
        private K2RibbonItem                            _clearAllItem                   = null;
        private K2RibbonItem                            _autoMapItem                    = null;
        private bool                                    _isDisposed                     = false;
        private ResManager                              _resourceManager               = null;
        /// <summary>
        /// Maps each rebuilt In mapping to the first text box of its grid row, so ValidatePage can
        /// mark the text box that belongs to a failing mapping. Rebuilt on every UpdateK2Grid.
        /// </summary>
        private Dictionary<IPCFieldMapping, K2TextBox>  _k2TextBoxAssociations          = null;
        /// <summary>
        /// Recreated per load and shared with the worker thread, which closes the busy message
        /// through it.
        /// </summary>
        private WizardHelper                            wizardHelper                    = null;

        #endregion

        #region constructor

        public ProcessFieldMappingsPage(IPCInternal dataObject) : base(dataObject)
        {
            InitializeComponent();

            // _resourceManager is created in OnInitialized, which WPF raises while
            // InitializeComponent loads the markup, so this line must stay after that call.
            NoChildFieldsWarning.Text = _resourceManager.GetString("warningNoChildFields", CultureInfo.CurrentCulture);

            K2Grid.K2TextboxAddingFieldPart += new K2Grid.K2TextboxAddingPartHandler(K2Grid_K2TextboxAddingFieldPart);
            // Any edit in a value cell clears the error marks left by the last validation.
            K2Grid.K2TextboxChanged += new EventHandler<System.Windows.Controls.TextChangedEventArgs>(K2GridTextBoxChange);
            PageHelpIndex = "11010";
        }

        /// <summary>
        /// Runs on each text change in a grid text box, so error marks vanish as soon as the user
        /// starts correcting a value.
        /// </summary>
        private void K2GridTextBoxChange(object sender, TextChangedEventArgs e)
        {
            HideK2Errors();
        }


        /// <summary>
        /// Hands the grid the verdict of CheckDragDrop for a field part being dropped into a value
        /// cell.
        /// </summary>
        private bool K2Grid_K2TextboxAddingFieldPart(object sender, K2GridDragDropEventArgs e)
        {
            return CheckDragDrop(e);
        }

        /// <summary>
        /// Rejects a part that comes from the loaded process itself, or from one of its activities,
        /// when that process differs from the event's own process. A mismatch is found by comparing
        /// GUIDs in "B" form, e.g. "{...}". If any of the needed objects is null, the drop is
        /// refused outright. Parts that are neither DataFieldPart nor XmlFieldPart keep empty GUID
        /// strings. Those never equal a braced GUID, so they pass.
        /// </summary>
        private bool CheckDragDrop(K2GridDragDropEventArgs e)
        {
            K2FieldPart fieldPart = e.FieldPart;
            bool returnValue = true;
            if (this.WizardDefinition != null && this.WizardDefinition.Process != null && this.Event != null && this.Event.Activity != null && this.Event.Activity.Process != null)
            {
                // When both processes are the same, the field checks are skipped and the drop is
                // allowed.
                if (this.WizardDefinition.Process.Guid.ToString("B") != this.Event.Activity.Process.Guid.ToString("B"))
                {
                    string procesGuid = string.Empty;
                    string activityGuid = string.Empty;
                    if (fieldPart is SourceCode.Workflow.Design.DataFieldPart)
                    {
                        procesGuid = (fieldPart as SourceCode.Workflow.Design.DataFieldPart).ProcessGuid;
                        activityGuid = (fieldPart as SourceCode.Workflow.Design.DataFieldPart).ActivityGuid;
                    }
                    else if (fieldPart is SourceCode.Workflow.Design.XmlFieldPart)
                    {
                        procesGuid = (fieldPart as SourceCode.Workflow.Design.XmlFieldPart).ProcessGuid;
                        activityGuid = (fieldPart as SourceCode.Workflow.Design.XmlFieldPart).ActivityGuid;
                    }

                    //check if the prospective field is part of this process
                    if (procesGuid == this.WizardDefinition.Process.Guid.ToString("B"))
                    {
                        ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidFieldPartDropped"));
                        returnValue = false;
                    }

                    //check if the prospective field is part of one of its activities
                    else
                    {
                        // Every activity is checked without breaking, so a match sets the error
                        // and false result. Further activities cannot turn the result back to
                        // true.
                        foreach (Activity item in this.WizardDefinition.Process.Activities)
                        {
                            if (activityGuid == item.Guid.ToString("B"))
                            {
                                ShowK2Error(e.K2TextBox, _resourceManager.ResMngr.GetString("warningInvalidFieldPartDropped"));
                                returnValue = false;
                            }
                        }
                    }
                }
                else
                {
                    returnValue = true;
                }
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the first In or InOut mapping whose destination is a data field with this name,
        /// compared case-insensitively. Returns null when none matches. Out mappings are ignored.
        /// </summary>
        private IPCFieldMapping FindMappedDataField(String fieldName)
        {
            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                if (item.DataDirection == DataDirections.InOut || item.DataDirection == DataDirections.In)
                {
                    if (item.DestinationFieldName is SourceCode.Workflow.Design.DataFieldPart && (item.DestinationFieldName as SourceCode.Workflow.Design.DataFieldPart).DataFieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as FindMappedDataField, but for mappings whose destination is an XML field.
        /// </summary>
        private IPCFieldMapping FindMappedXmlField(String fieldName)
        {
            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                if (item.DataDirection == DataDirections.InOut || item.DataDirection == DataDirections.In)
                {
                    if (item.DestinationFieldName is SourceCode.Workflow.Design.XmlFieldPart && (item.DestinationFieldName as SourceCode.Workflow.Design.XmlFieldPart).XmlFieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the grid columns and rows from the loaded process. If that process is not
        /// loaded yet, or this is the first call, it starts the asynchronous load instead and
        /// returns. The load calls back here with true once a process exists. refreshContextBrowser
        /// widens the object browser to both processes when they differ.
        /// </summary>
        private void RefreshDataGrid(bool refreshContextBrowser)
        {
            if (this._isDisposed)
                return;

            // Load the process exposing the field mappings
            if (!_hasLoadedProcessFirstTime == true || this.WizardDefinition.Process == null)
            {
                this.LoadProcessAndExecute(ItemAction.RefreshDataGrid);
                _hasLoadedProcessFirstTime = true;
                return;
            }

            if (this.WizardDefinition.Process != null)
            {
                if (refreshContextBrowser)
                {
                    if (this.WizardDefinition.Process.Guid.ToString("B") != this.Event.Activity.Process.Guid.ToString("B"))
                    {
                        this.Wizard.Host.UpdateObjectBrowserContext(this.Event.Activity.Process, this.WizardDefinition.Process);
                    }
                }
                // From here on UpdateK2Grid may turn grid rows into mappings.
                _mustUpdateGrid = true;

                // Detaching before attaching keeps repeated refreshes from stacking duplicate
                // handlers on the process and its fields.
                UnsubscribeDataFieldEvents(this.WizardDefinition.Process);

                var process = WizardDefinition.Process;
                process.ItemAdded += new EventHandler<ItemChangeEventArgs>(process_ItemAdded);
                process.ItemRemoved += new EventHandler<ItemChangeEventArgs>(process_ItemRemoved);

                // Columns are cleared and re-added on every refresh, so the column set never
                // accumulates. Only the third column is an editable value box. Its Context is the
                // IPC event, and it gets the host window handle.
                K2Grid.ColumnDefinitions.Clear();

                K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
                    {
                        ColumnType = K2GridColumnType.TextBlock,
                        Heading = _resourceManager.GetString("gridColumnFieldName", CultureInfo.CurrentCulture),
                        Path = "ProcessField",
                        Width = new GridLength(140, GridUnitType.Pixel),
                    });

                K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
                    {
                        ColumnType = K2GridColumnType.TextBlock,
                        Heading = _resourceManager.GetString("gridColumnDescription", CultureInfo.CurrentCulture),
                        Path = "TypeDescription",
                        Width = new GridLength(120, GridUnitType.Pixel),
                        IsMapping = true
                    });

                K2Grid.ColumnDefinitions.Add(new K2GridColumnDefinition()
                    {
                        ColumnType = K2GridColumnType.TextBox,
                        Heading = _resourceManager.GetString("gridColumnValue", CultureInfo.CurrentCulture),
                        Path = "Value",
                        Width = new GridLength(200, GridUnitType.Pixel),
                        IsMapping = false,
                        RequiredPath = "Required",
                        Context = (this.DataObject as IPCInternal).Event,
                        ParentWindowHandle = this.Wizard.Host.WindowHandle
                    });

                // One row per visible data field, then one per visible XML field, in the process's
                // own order.
                List<K2GridItem> _data = new List<K2GridItem>();

                foreach (DataField item in process.DataFields)
                {
                    if (!ShowField(item))
                        continue;

                    // Only shown fields get a rename handler. UnsubscribeDataFieldEvents detaches
                    // from all fields, and removing a handler that was never added does nothing.
                    item.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(dataField_PropertyChanged);

                    IPCFieldMapping fieldMapping = FindMappedDataField(item.Name);

                    // For an In mapping, the cell shows the stored value expression. For InOut, it
                    // shows the mapping's source field name wrapped in a new K2Field. With no
                    // mapping, it shows an empty K2Field.
                    _data.Add(new K2GridItem
                    {
                        ProcessField = item.Name,
                        Required = false,
                        TypeDescription = _resourceManager.GetString("lblFieldType_ProcessDataField", CultureInfo.CurrentCulture),
                        Value = fieldMapping != null ? (fieldMapping.DataDirection == DataDirections.In ? fieldMapping.DestinationFieldValue : new K2Field(fieldMapping.SourceFieldName)) : new K2Field(),
                        Tag = item,
                        SourceFieldName = fieldMapping != null ? fieldMapping.SourceFieldName : null,
                        Mapping = fieldMapping,
                    });
                }

                foreach (XmlField item in process.XmlFields)
                {
                    if (!ShowField(item))
                        continue;

                    item.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>( xmlField_PropertyChanged);
                    IPCFieldMapping fieldMapping = FindMappedXmlField(item.Name);

                    _data.Add(new K2GridItem
                    {
                        ProcessField = item.Name,
                        Required = false,
                        TypeDescription = _resourceManager.GetString("lblFieldType_XMLDatField", CultureInfo.CurrentCulture),
                        Value =  fieldMapping != null ? (fieldMapping.DataDirection == DataDirections.In ? fieldMapping.DestinationFieldValue : new K2Field(fieldMapping.SourceFieldName)) : new K2Field(),
                        Tag = item,
                        SourceFieldName = fieldMapping != null ? fieldMapping.SourceFieldName : null,
                        Mapping = fieldMapping,
                    });
                }

                K2Grid.ItemsSource = _data;

                // The empty-grid warning appears only when no visible field exists in either
                // collection.
                if (_data.Count == 0)
                    NoChildFieldsWarning.Visibility = Visibility.Visible;
                else
                    NoChildFieldsWarning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides internal fields whose name starts with the given prefix, checked
        /// case-insensitively by lowering the name first.
        /// </summary>
        private bool ShowField(XmlField xmlField)
        {
            if (xmlField.Name.ToLower().StartsWith("ipcsourcefieldmappingname"))
                return false;

            return true;
        }

        private bool ShowField(DataField dataField)
        {
            if (dataField.Name.ToLower().StartsWith("ipcsourcefieldmappingname"))
                return false;

            return true;
        }

        /// <summary>
        /// Detaches the process add and remove handlers and the rename handler of every data and
        /// XML field. A null process is skipped.
        /// </summary>
        private void UnsubscribeDataFieldEvents(Process process)
        {
            if (process != null)
            {
                process.ItemAdded -= new EventHandler<ItemChangeEventArgs>(process_ItemAdded);
                process.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(process_ItemRemoved);
                foreach (DataField item in process.DataFields)
                {
                    UnsubscribeDataField(item);
                }

                foreach (XmlField item in process.XmlFields)
                {
                    UnsubscribeXmlField(item);
                }
            }
        }

        private void UnsubscribeXmlField(XmlField xmlField)
        {
            xmlField.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(xmlField_PropertyChanged);
        }

        private void UnsubscribeDataField(DataField dataField)
        {
            dataField.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(dataField_PropertyChanged);
        }

        /// <summary>
        /// Finds rows whose Tag is the renamed field, matched by GUID, and sets their label to the
        /// new name. The K2GridItem setter raises PropertyChanged, so the bound cell updates
        /// without rebuilding the grid.
        /// </summary>
        private void CheckNameChanges(SourceCode.Framework.PropertyChangedEventArgs e)
        {
            foreach (K2GridItem x in K2Grid.ItemsSource)
            {
                if (x.Tag is XmlField)
                {
                    if ((x.Tag as XmlField).Guid.ToString("B") == e.Item.Guid.ToString("B"))
                    {
                        x.ProcessField = (string)e.NewValue;
                    }
                }
                else if (x.Tag is DataField)
                {
                    if ((x.Tag as DataField).Guid.ToString("B") == e.Item.Guid.ToString("B"))
                    {
                        x.ProcessField = (string)e.NewValue;
                    }
                }
            }
            
        }

        /// <summary>
        /// Only Name changes matter. They are handled after disposal is ruled out, because the
        /// field can outlive this page.
        /// </summary>
        void xmlField_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            if (this._isDisposed)
                return;

            if (e.PropertyName == "Name")
            {
                CheckNameChanges(e);
            }
        }

        void dataField_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            if (this._isDisposed)
                return;

            if (e.PropertyName == "Name")
            {
                CheckNameChanges(e);
            }
        }

        /// <summary>
        /// Detaches the removed field's rename handler, saves grid edits into mappings, then
        /// rebuilds the grid. The order matters: RefreshDataGrid reads row values from the
        /// mappings, so edits not saved first would be lost.
        /// </summary>
        void process_ItemRemoved(object sender, ItemChangeEventArgs e)
        {
            if (this._isDisposed)
                return;

            if (e.Item is DataField)
            {
                UnsubscribeDataField(e.Item as DataField);
            }

            if (e.Item is XmlField)
            {
                UnsubscribeXmlField(e.Item as XmlField);
            }

            UpdateK2Grid();
            RefreshDataGrid(false);
        }

        /// <summary>
        /// Same save-then-rebuild order as item removal, so a new field gets a row and existing
        /// edits survive.
        /// </summary>
        void process_ItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (this._isDisposed)
                return;

            UpdateK2Grid();
            RefreshDataGrid(false);
        }

        /// <summary>
        /// The event being configured, taken from the page's data object.
        /// </summary>
        private IPCEvent Event
        {
            get { return (this.DataObject as IPCInternal).Event; }
        }

        private IPCEventItem EventItem
        {
            get { return (this.DataObject as IPCInternal).EventItem; }
        }

        /// <summary>
        /// Null when the event's wizard definition is not an IPCWizardDefinition.
        /// </summary>
        private IPCWizardDefinition WizardDefinition
        {
            get { return Event.WizardDefinition as IPCWizardDefinition; }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Sets the page flags, then creates the resource manager before the ribbon. The ribbon is
        /// built after that and before LoadData.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.Enabled = true;
            _isInitialized = true;

            InitializeResources();
            InitializeRibbon();

            LoadData();

            ToggleControls();
        }

        /// <summary>
        /// Points the object browser at the event's own process, and shows the browser after the
        /// grid refresh. The refresh may widen the browser to both processes, or start the first
        /// load.
        /// </summary>
        protected override bool OnActivate()
        {
            this.Wizard.Host.UpdateObjectBrowserContext(this.Event.Activity.Process);
            RefreshDataGrid(true);
            this.Wizard.Host.ShowObjectBrowser();
            return true;
        }

        /// <summary>
        /// Narrows the object browser back to the event's own process and stops listening to the
        /// loaded process. Then it saves grid edits into mappings before mappings to deleted fields
        /// are removed, so the removal sees the current edits. The user is warned if anything was
        /// deleted.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.Wizard.Host.UpdateObjectBrowserContext(this.Event.Activity.Process);
            UnsubscribeDataFieldEvents(this.WizardDefinition.Process);
            this.UpdateK2Grid();

            bool hasDeletedSomething = this.EventItem.RemoveDeletedDataFieldMappings(this.Event.Activity.Process, 
                                                                                     this.WizardDefinition.Process, 
                                                                                     this.EventItem);

            //inform user that mappings were deleted
            if (hasDeletedSomething)
                InfoPath.Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, this._resourceManager.GetString("warningMappingsWereDeleted"));

            return true;
        }

        /// <summary>
        /// Saves only when the page validates.
        /// </summary>
        protected override bool OnValidate()
        {

            bool blnValidationResults = ValidatePage();
            if (blnValidationResults)
                SaveData();

            return blnValidationResults;
        }

        #endregion

        /// <summary>
        /// _isDisposed is set first, so event handlers that still fire return early. processField
        /// is freed only when this page created it, never when it is the event item's
        /// ProcessRunTime. Ribbon and grid handlers are detached before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;

            if (disposing)
            {
                if (processField != null && !object.ReferenceEquals(processField, this.EventItem.ProcessRunTime))
                    processField.Dispose();

                if (_resourceManager != null)
                    _resourceManager.Dispose();

                if (_k2TextBoxAssociations != null)
                    _k2TextBoxAssociations.Clear();

                if (_autoMapItem != null)
                {
                    _autoMapItem.Click -= new System.Windows.RoutedEventHandler(autoMapItem_Click);
                    _autoMapItem.Dispose();
                    _autoMapItem = null;
                }

                if (_clearAllItem != null)
                {
                    _clearAllItem.Click -= new System.Windows.RoutedEventHandler(clearAllItem_Click);
                    _clearAllItem.Dispose();
                    _clearAllItem = null;
                }

                K2Grid.K2TextboxAddingFieldPart -= new K2Grid.K2TextboxAddingPartHandler(K2Grid_K2TextboxAddingFieldPart);
                K2Grid.K2TextboxChanged -= new EventHandler<TextChangedEventArgs>(K2GridTextBoxChange);
                
                UnsubscribeDataFieldEvents(this.WizardDefinition.Process);
                
            }

            _resourceManager = null;
            _k2TextBoxAssociations = null;
            processField = null;

            base.Dispose(disposing);
        }

        #region private methods
        /// <summary>
        /// True when no process is set, or the set one has been disposed.
        /// </summary>
        private bool IsProcessUnloaded()
        {
            return this.WizardDefinition.Process == null || this.WizardDefinition.Process.IsDisposed;
        }

        private void InitializeResources()
        {
            _resourceManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
            _resourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Adds a ribbon to row 0, column 0 of the main grid, with the auto-map button first and
        /// the clear-all button after a separator. Tab indexes are 0 and 1. Both click handlers are
        /// detached in Dispose.
        /// </summary>
        private void InitializeRibbon()
        {
            var ribbon = new K2Ribbon();
            Grid.SetRow(ribbon, 0);
            Grid.SetColumn(ribbon, 0);
            grdMain.Children.Add(ribbon);

            _autoMapItem = new K2RibbonItem();
            _autoMapItem.SetContent(SourceCode.Workflow.Wizards.IPC.Resources.Resource.btnAutoMap, CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.AutoMapImage,System.Drawing.Imaging.ImageFormat.Png));
            _autoMapItem.Click += new RoutedEventHandler(autoMapItem_Click);
            _autoMapItem.TabIndex = 0;
            ribbon.Items.Add(_autoMapItem); 

            ribbon.Items.Add(new K2RibbonSeperator());

            _clearAllItem = new K2RibbonItem();
            _clearAllItem.SetContent(SourceCode.Workflow.Wizards.IPC.Resources.Resource.btnClearAllMappings, CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png));
            _clearAllItem.Click += new RoutedEventHandler(clearAllItem_Click);
            _clearAllItem.TabIndex = 1;
            ribbon.Items.Add(_clearAllItem);
            ribbon.UpdateLayout();
        }

        /// <summary>
        /// Clears the grid's error marks. Any exception from this is swallowed, so clearing errors
        /// never interrupts typing or validation.
        /// </summary>
        private void HideK2Errors()
        {
            try
            {
                HideK2Error(K2Grid);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a one-table DataSet named "items" with one row per mapping: GUID, source text,
        /// direction text and destination field name. Each row is added to the table before its
        /// cells are filled.
        /// </summary>
        private DataSet GetDataContext()
        {
            DataSet returnValue = new DataSet();
            returnValue.Tables.Add("items");
            returnValue.Tables["items"].Columns.Add(new DataColumn("guid"));
            returnValue.Tables["items"].Columns.Add(new DataColumn("sourceField"));
            returnValue.Tables["items"].Columns.Add(new DataColumn("dataDirection"));
            returnValue.Tables["items"].Columns.Add(new DataColumn("destinationField"));

            DataRow row = null;

            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                row = returnValue.Tables["items"].NewRow();
                returnValue.Tables["items"].Rows.Add(row);

                row[0] = item.Guid.ToString();

                // In mappings show a fixed composite-value label, because their source is an
                // expression. Out and InOut mappings show the source field name, and any other
                // direction shows a no-value label.
                switch (item.DataDirection)
                {
                    case DataDirections.In:
                        row[1] = SourceCode.Workflow.Wizards.IPC.Resources.Resource.labelCompositeValue;
                        break;

                    case DataDirections.Out:
                    case DataDirections.InOut:
                        row[1] = SourceCode.Workflow.Design.IPC.IPCFieldMapping.GetFieldName(item.SourceFieldName);
                        break;

                    default:
                        row[1] = SourceCode.Workflow.Wizards.IPC.Resources.Resource.labelNoValue;
                        break;
                }
                row[2] = GetEnumAsString(item.DataDirection);
                row[3] = SourceCode.Workflow.Design.IPC.IPCFieldMapping.GetFieldName(item.DestinationFieldName);
            }

            return returnValue;
        }

        /// <summary>
        /// Short label for a direction. Any value other than In, Out or InOut gives an empty
        /// string.
        /// </summary>
        private string GetEnumAsString(DataDirections value)
        {
            switch (value)
            {
                case DataDirections.In:
                    return SourceCode.Workflow.Wizards.IPC.Resources.Resource.enumInShortDescription;

                case DataDirections.Out:
                    return SourceCode.Workflow.Wizards.IPC.Resources.Resource.enumOutShortDescription;

                case DataDirections.InOut:
                    return SourceCode.Workflow.Wizards.IPC.Resources.Resource.enumInOutShortDescription;
                default:
                    return string.Empty;
            }
        }

        private void LoadData()
        {
        }

        private void SaveData()
        {
        }

        /// <summary>
        /// Returns true without checks while the page is hidden. Otherwise it first turns grid rows
        /// into In mappings and drops mappings to deleted fields. Each In mapping then gets one of
        /// two marks. "NotInParent" means its value names a field found in neither the event's own
        /// process nor its activity. "InvalidDataTypes" means IsValid rejects it. Any mark fails
        /// the page and puts errors on the grid and the mapped text boxes.
        /// </summary>
        private bool ValidatePage()
        {
            if (!this.Visible)
                return true;

            HideK2Errors();
            bool blnValidationResults = true;

            //make sure all mappings in the grid are created as IPCFieldMapping first
            this.UpdateK2Grid();

            bool hasDeletedSomething = this.EventItem.RemoveDeletedDataFieldMappings(this.Event.Activity.Process, 
                                                                                     this.WizardDefinition.Process, 
                                                                                     this.EventItem);

            //inform user that mappings were deleted
            if (hasDeletedSomething)
                InfoPath.Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, this._resourceManager.GetString("warningMappingsWereDeleted"));

            Dictionary<IPCFieldMapping, string> invalidFieldMappings = new Dictionary<IPCFieldMapping, string>();
            
            // Example: a value with parts [DataFieldPart "Total"] passes if "Total" is a data
            // field of the process or of the activity, in any case. Otherwise the mapping is
            // marked NotInParent at that part, and its remaining parts go unchecked.
            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                if (item.DataDirection == DataDirections.In)
                {
                    //check if a field exists that the mapping destination refers to
                    foreach (K2FieldPart part in item.DestinationFieldValue.Parts)
                    {
                        if (part is DataFieldPart)
                        {
                            bool foundDataField = false;
                            foreach (DataField dataField in this.Event.Activity.Process.DataFields)
                            {
                                if (dataField.Name.Equals((part as DataFieldPart).DataFieldName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    foundDataField = true;
                                    break;
                                }
                            }
                            // continue moves to the next part of the value, not the next mapping.
                            if (foundDataField)
                                continue;

                            foreach (DataField dataField in this.Event.Activity.DataFields)
                            {
                                if (dataField.Name.Equals((part as DataFieldPart).DataFieldName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    foundDataField = true;
                                    break;
                                }
                            }
                            
                            if (foundDataField)
                                continue;
                            
                            invalidFieldMappings.Add(item, "NotInParent");
                            break;
                        }
                        else if (part is XmlFieldPart)
                        {
                            bool foundXmlField = false;
                            foreach (XmlField xmlField in this.Event.Activity.Process.XmlFields)
                            {
                                if (xmlField.Name.Equals((part as XmlFieldPart).XmlFieldName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    foundXmlField = true;
                                    break;
                                }
                            }
                            
                            if (!foundXmlField)
                            {
                                foreach (XmlField xmlField in this.Event.Activity.XmlFields)
                                {
                                    if (xmlField.Name.Equals((part as XmlFieldPart).XmlFieldName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        foundXmlField = true;
                                        break;
                                    }
                                }

                                if (!foundXmlField)
                                {
                                    invalidFieldMappings.Add(item, "NotInParent");
                                    break;
                                }
                            }
                        }
                    }
                }
                // A mapping already marked "NotInParent" keeps that mark and is not added again
                // with the same key.
                if (item.DataDirection == DataDirections.In)
                {
                    if (!invalidFieldMappings.ContainsKey(item) && !this.IsValid(item))
                        invalidFieldMappings.Add(item, "InvalidDataTypes");
                }
            }

            if (invalidFieldMappings.Count > 0)
            {
                ShowK2Error(K2Grid, SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorInvalidFieldMappings);
                if (_k2TextBoxAssociations != null)
                {
                    foreach (var item in invalidFieldMappings)
                    {
                        // NotInParent marks get their own message. Every other mark gets the
                        // specific field-mapping message.
                        ShowK2Error(_k2TextBoxAssociations[item.Key], item.Value == "NotInParent" ? SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorInvalidFieldMappingNotInParent : SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorInvalidFieldMappingSpecific);
                    }
                }
                blnValidationResults = false;
            }

            return blnValidationResults;
        }

        /// <summary>
        /// Replaces all In mappings with new ones built from the grid rows. Out and InOut mappings
        /// stay. A row whose old mapping had the same store field name and a type matching its
        /// description keeps the old source field name. Returns at once until RefreshDataGrid has
        /// built the grid.
        /// </summary>
        private void UpdateK2Grid()
        {
            if (!_mustUpdateGrid)
                return;

            // A fresh map, so validation only ever sees text boxes of mappings from this rebuild.
            _k2TextBoxAssociations = new Dictionary<IPCFieldMapping, K2TextBox>();

            List<IPCFieldMapping> inInOroutOutFieldMappings = new List<IPCFieldMapping>();

            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                if (item.DataDirection == DataDirections.In)
                    inInOroutOutFieldMappings.Add(item);
            }

            //remove mappings that is in the grid
            foreach (IPCFieldMapping item in inInOroutOutFieldMappings)
            {
                this.EventItem.FieldMappings.Remove(item);
            }

            // Pushes pending cell edits into the row objects before their values are read.
            this.K2Grid.UpdateBindings();

   
            foreach (K2GridItem gridItem in K2Grid.GetSelectedItems())
            {
                // Each row's mapping targets the row's field. Its value is the cell's K2Field, and
                // its store and source names come from the row label.
                IPCFieldMapping mapping = this.CreateMapping( gridItem.Tag as K2Object, gridItem.Value as K2Field, new ValueTypePart(gridItem.ProcessField));
                
                foreach (var item in inInOroutOutFieldMappings)
                {
                    if (item != null && item.StoreFieldName != null && mapping != null && item.StoreFieldName.Text == mapping.StoreFieldName.Text)
                    {
                        // Same field and type: keep the previously mapped source field name
                        if (String.Compare(item.StoreFieldType.ToString(), gridItem.TypeDescription.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mapping.SourceFieldName = item.SourceFieldName.Clone() as  K2FieldPart;
                            break;
                        }
                    }

                }

                this.EventItem.FieldMappings.Add(mapping);
                
                // Only the first text box of the row is kept for error display.
                List<K2TextBox> k2TextBoxes = this.K2Grid.GetItemK2TextBoxes(gridItem);
                if (k2TextBoxes != null && k2TextBoxes.Count > 0)
                {
                    this._k2TextBoxAssociations.Add(mapping, k2TextBoxes[0]);
                }
            }
        }

        /// <summary>
        /// Builds an In mapping from a target field, a value and a source name. A non-DataField
        /// field is cast to XmlField for an XmlFieldPart. An empty value becomes a K2Field with one
        /// blank ValueTypePart, so Parts[0] exists for the fallbacks below. Store and source names
        /// each get their own clone of sourceFieldName, or of the value's first part when it is
        /// null.
        /// </summary>
        private IPCFieldMapping CreateMapping(K2Object field, K2Field value, K2FieldPart sourceFieldName)
        {
            //create the new mapping
            IPCFieldMapping newfield = new IPCFieldMapping(this.EventItem)
            {
                DataDirection = DataDirections.In,
                DestinationFieldName = field is DataField ? (SourceCode.Workflow.Authoring.K2FieldPart)new SourceCode.Workflow.Design.DataFieldPart(field as DataField) : new SourceCode.Workflow.Design.XmlFieldPart(field as XmlField),
                DestinationFieldValue = value.Parts.Count > 0 ? value.Clone() as K2Field : new K2Field(new ValueTypePart())
            };
            newfield.StoreFieldName = sourceFieldName != null ? sourceFieldName.Clone() as K2FieldPart : newfield.DestinationFieldValue.Parts[0].Clone() as K2FieldPart;
            // Store and source types both derive from the destination part, so they always agree.
            newfield.StoreFieldType = SourceCode.Workflow.Design.IPC.IPCFieldMapping.GetBindFieldType(newfield.DestinationFieldName);
            newfield.SourceFieldName =sourceFieldName != null ? sourceFieldName.Clone() as K2FieldPart : newfield.DestinationFieldValue.Parts[0].Clone() as K2FieldPart;
            newfield.SourceFieldType = SourceCode.Workflow.Design.IPC.IPCFieldMapping.GetBindFieldType(newfield.DestinationFieldName);

            return newfield;
        }

        /// <summary>
        /// For In and InOut mappings, the destination must name a field of the loaded process,
        /// compared case-insensitively under the current culture. Out mappings skip that check.
        /// Every mapping must then pass the definition's destination check and the mapping's own
        /// field-type and data-type checks.
        /// </summary>
        internal bool IsValid( SourceCode.Workflow.Design.IPC.IPCFieldMapping mapping )
		{
			switch(mapping.DataDirection) 
			{

				case SourceCode.Workflow.Common.IPC.DataDirections.In:
				case SourceCode.Workflow.Common.IPC.DataDirections.InOut:
                    {
                        if (this.WizardDefinition != null && this.WizardDefinition.Process != null)
                        {
                            bool contains = false;
                            if (mapping.DestinationFieldName is DataFieldPart)
                            {
                                foreach (DataField item in this.WizardDefinition.Process.DataFields)
                                {
                                    if( item.Name.Equals((mapping.DestinationFieldName as DataFieldPart).DataFieldName, StringComparison.CurrentCultureIgnoreCase) )
                                    {
                                        contains = true;
                                        break;
                                    }
                                }
                            }
                            else if (mapping.DestinationFieldName is XmlFieldPart)
                            {
                                foreach (XmlField item in this.WizardDefinition.Process.XmlFields)
                                {
                                    if (item.Name.Equals((mapping.DestinationFieldName as XmlFieldPart).XmlFieldName, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        contains = true;
                                        break;
                                    }
                                }
                            }
                            
                            if (!contains)
                                return false;
                        }
                    }
					break;
			}
			if( this.WizardDefinition.Process != null )
			{
                if (!this.WizardDefinition.DestinationFieldExists(this.WizardDefinition.Process, mapping))
					return false;
			}

			if( ! mapping.IsValidFieldType()  ) 
				return false;

			if( !  mapping.IsValidDataType() )
				return false;
			
			return true;
		}

        private void ToggleControls()
        {
            if (_isInitialized)
            {
            }
        }

        /// <summary>
        /// Chooses which process to load. The event item's ProcessRunTime is reused when it is
        /// non-empty and names an existing process. Otherwise a new K2Field holding
        /// ProcessDesignTime is used. The load is queued on the thread pool, and a busy message
        /// naming the process is shown if a wizard is attached.
        /// </summary>
        private void LoadProcessAndExecute(ItemAction action)
        {
            wizardHelper = new WizardHelper();

            if (!String.IsNullOrEmpty(this.EventItem.ProcessRunTime.DesignTimeValue) && this.WizardDefinition.ProcessExists(this.Event, this.EventItem.ProcessRunTime.DesignTimeValue))
            {
                processField = this.EventItem.ProcessRunTime;
            }
            else
            {
                processField = new K2Field(this.EventItem);
                processField.Parts.Add(new ValueTypePart(this.EventItem.ProcessDesignTime));
            }
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RunLongRunningProcess), action);

            string waitMsgText = _resourceManager.GetString("messageProcessLoading", CultureInfo.CurrentCulture) + Environment.NewLine + processField.DesignTimeValue;
            if (this.Wizard != null)
            {
                wizardHelper.ShowWizardIsBusy(this.Wizard, waitMsgText);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Dispatcher.Invoke blocks until EndLongRunningProcess has
        /// finished on the UI thread, so the busy message closes only after any grid refresh.
        /// </summary>
        private void RunLongRunningProcess(object e)
        {
            try
            {
                this.WizardDefinition.Process = this.WizardDefinition.LoadProcess(this.Event, processField.DesignTimeValue);
            }
            catch (Exception)
            {
                // A failed load leaves the process unloaded, as when it is not found.
            }

            // The worker waits one second after the load before handing back to the UI thread.
            System.Threading.Thread.Sleep(1000);
            //call UI thread when process is finished
            this.Dispatcher.Invoke(new Action<object>(EndLongRunningProcess), e);
            wizardHelper.CloseWizardIsBusy();
        }

        /// <summary>
        /// Only RefreshDataGrid triggers further work, and only when the load produced a process. A
        /// null result therefore cannot start another load through RefreshDataGrid.
        /// </summary>
        private void EndLongRunningProcess(object e)
        {
            ItemAction action = (ItemAction)e;
            if (action == ItemAction.RefreshDataGrid && this.WizardDefinition.Process != null)
                RefreshDataGrid(true);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Detaches process and field handlers, so the loaded process no longer calls into this
        /// page.
        /// </summary>
        public void CleanupPage()
        {
            //remove the events again to clean up
            this.UnsubscribeDataFieldEvents(this.WizardDefinition.Process);
        }

        #endregion

        /// <summary>
        /// Passed as the thread-pool state object and read back in EndLongRunningProcess to decide
        /// what follows a process load.
        /// </summary>
        private enum ItemAction
        {
            New,
            Edit,
            Remove,
            RemoveAll,
            AutoMap,
            None,
            RefreshDataGrid
        }

        /// <summary>
        /// Saves cell edits, clears every value text box, then removes all In mappings. Out and
        /// InOut mappings remain. The removals go through a copied list, because removing while
        /// enumerating FieldMappings is not allowed.
        /// </summary>
        public void clearAllItem_Click(object sender, RoutedEventArgs e)
        {
            this.K2Grid.UpdateBindings();
            this.K2Grid.ClearAllTextBoxValues();

            List<IPCFieldMapping> inInOroutOutFieldMappings = new List<IPCFieldMapping>();

            foreach (IPCFieldMapping item in this.EventItem.FieldMappings)
            {
                if (item.DataDirection ==  DataDirections.In)
                    inInOroutOutFieldMappings.Add(item);
            }

            //remove mappings that is in the grid
            foreach (IPCFieldMapping item in inInOroutOutFieldMappings)
            {
                this.EventItem.FieldMappings.Remove(item);
            }
        }

        /// <summary>
        /// Auto-maps at once when the process is loaded. Otherwise it asks a yes/no question and,
        /// on yes, starts the asynchronous load. Any exception is shown to the user as an error
        /// message.
        /// </summary>
        public void autoMapItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsProcessUnloaded())
                {
                    string heading = this._resourceManager.GetString("processPromptHeading", CultureInfo.CurrentCulture);
                    string message = this._resourceManager.GetString("processPromptMessage", CultureInfo.CurrentCulture);

                    if (VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, heading, message, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No).Equals(ModalWindowButtonTypes.Yes))
                    {
                        LoadProcessAndExecute(ItemAction.AutoMap);
                    }
                }
                else
                {
                    AutoMapItems();
                }
            }
            catch (Exception x)
            {
                InfoPath.Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, x.Message);
            }
        }

        /// <summary>
        /// Saves grid edits into mappings first, so existing values count as mapped. Then, for each
        /// data field and each XML field of the event's own process, it takes the first same-named
        /// field of the loaded process, compared case-insensitively. It adds a mapping only if no
        /// In or InOut mapping targets that field yet. The grid is rebuilt afterwards. Example:
        /// "OrderId" in the own process and "orderid" in the loaded one give a mapping whose
        /// destination is "orderid" and whose value references "OrderId".
        /// </summary>
        private void AutoMapItems()
        {
            //add field based on dataField name
            if (this.WizardDefinition.Process != null)
            {
                this.K2Grid.UpdateBindings();

                //make sure that the K2Grid is updated first
                this.UpdateK2Grid();

                foreach (DataField dataField in this.Event.Activity.Process.DataFields)
                {
                    foreach (DataField field in this.WizardDefinition.Process.DataFields)
                    {
                        if (dataField.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Validate that the mapping does not already exist
                            IPCFieldMapping mapping = this.FindMappedDataField(field.Name);

                            // break ends the inner search for this source field. Only the first
                            // name match is ever considered.
                            if (mapping != null)
                                break;

                            // The mapping's destination is the target field. Its value is a
                            // reference to the same-named calling-process field.
                            mapping = this.CreateMapping(field, new K2Field(new DataFieldPart(dataField)), new ValueTypePart(field.Name));

                            this.EventItem.FieldMappings.Add(mapping);

                            break;
                        }
                    }
                }


                foreach (XmlField xmlField in this.Event.Activity.Process.XmlFields)
                {
                    foreach (XmlField field in this.WizardDefinition.Process.XmlFields)
                    {
                        if (xmlField.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Validate that the mapping does not already exist
                            IPCFieldMapping mapping = this.FindMappedXmlField(field.Name);
                            
                            if( mapping != null )
                                break;

                            mapping = this.CreateMapping(field, new K2Field(new XmlFieldPart(xmlField)), new ValueTypePart(field.Name));

                            this.EventItem.FieldMappings.Add(mapping);

                            break;
                        }
                    }
                }
            }
            // Runs even without a process, in which case RefreshDataGrid starts the load instead.
            RefreshDataGrid(false);
        }


        /// <summary>
        /// One grid row. Only ProcessField raises change notification, so renames refresh the row
        /// in place. Value holds the cell's K2Field, and Tag holds the DataField or XmlField the
        /// row stands for.
        /// </summary>
        class K2GridItem : INotifyPropertyChanged
        {
            public K2GridItem()
            {
            }

            private string _processField = string.Empty;
            public string ProcessField
            {
                get
                {
                    return _processField;
                }
                set
                {
                    // The event fires only on a real change, so assigning the same name does not
                    // redraw the row.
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
            public K2FieldPart SourceFieldName { get; set; }
            
            public IPCFieldMapping Mapping { get; set; }

            // Declare the event
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }
    }
}
