/*
 * Displays a grid of list fields (title, type, required flag, value) inside a wizard page and lets
 * the user give each field a value. A value is set one row at a time through a type-specific modal
 * dialog, or for all rows at once by mapping them to an XML field. Show parses an existing K2Field
 * part stream into the title-keyed _valueSet, builds the rows from the supplied field
 * descriptions, then empties _valueSet; later edits and each read of ResultSet refill it.
 * ResultSet writes the rows back as a <Fields> part stream that Show can read again, and
 * ControlValid applies the required and update rules. Mode and display properties must be set
 * before Show, because it reads them to build columns and rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Security;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.UserControls;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Controls;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Design.SharePoint.Events.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Workflow.Wizards.SharePoint.Controls.Resources;
using SourceCode.Workflow.Design.SharePoint.Authoring;


namespace SourceCode.Workflow.Wizards.SharePoint.Controls
{
    /// <summary>
    /// Grid with a ribbon in row 0 and the field list in row 2. It implements IDisposable to detach
    /// its handlers and dispose the field, ribbon, menu and dialog objects it holds.
    /// </summary>
    public class SharePointMetaDataView : Grid, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Field list. Each row is a DataRowView whose cells are indexed in the order InitListView
        /// adds columns: 0 Update, 1 Title, 2 Type, 3 Required, 4 Value, 5 StaticName (internal
        /// name), 6 ChoicesOptions, 7 IsReadonly, 8 ChoicesProp, 9 IsNumberPercentage. Cell 4 holds
        /// a K2Field or nothing, so code tests it with 'is K2Field' before use.
        /// </summary>
        private K2FilterGridView _listview = new K2FilterGridView();
        private K2Ribbon _ribbon = null;

        /// <summary>
        /// Owner passed to every K2Field and SPMetaDataField this control creates.
        /// </summary>
        private PersistableContainerObject _parentObj = null;
        private WizardPage _parentWizardPage;
        /// <summary>
        /// Values keyed by field title. It is null until Show runs. Show fills it from the input
        /// stream, uses it while building rows and then empties it; after that SetSuppliedValue,
        /// AssignProcessFieldToValueSet and GenerateXMLValue add entries again. When a title has an
        /// entry, that entry wins over the row's Value cell.
        /// </summary>
        private SPMetaData _valueSet = null;
        /// <summary>
        /// The most recently opened modal dialog; modal_WindowClosed reads its last clicked button.
        /// </summary>
        private IModalWindow _modal = null;
        private IWizardHostService _controlHost = null;

        /// <summary>
        /// Value being edited in the single-value dialog. InitInputWindow sets it to the starting
        /// value, and modal_WindowClosed replaces it with the dialog's result.
        /// </summary>
        private K2Field _primaryValue;
        /// <summary>
        /// XML field chosen or created in the map-all dialog; after an OK it is also exposed
        /// through MappedK2Field.
        /// </summary>
        private K2Field _xmlField;
        /// <summary>
        /// Scratch field reused by ItemTitle, BuildMetaDataValuesObj, SetGridItems,
        /// AssignProcessFieldToValueSet and GetFormattedMultilineValue. Its parts are cleared at
        /// the start of each use, so anything that must outlive the current step is stored as a
        /// Clone.
        /// </summary>
        private K2Field _tmpK2Field;

        /// <summary>
        /// Only one of these two is set, depending on the constructor; the process constructor also
        /// sets _useProcessFieldsOnly.
        /// </summary>
        private Activity _activity = null;
        private Process _process = null;

        /// <summary>
        /// True while a map-all dialog is open and false while a single-value dialog is open;
        /// modal_WindowClosed uses it to choose which result to read.
        /// </summary>
        private bool _mapAllValues = false;
        /// <summary>
        /// Message shown when there are no rows; it shares grid row 2 with the list view.
        /// </summary>
        private TextBlock _tbEmptyMessage = new TextBlock();
        private string _customEmptyMessage = string.Empty;

        /// <summary>
        /// Row last selected in the list. Only listview_SelectionChanged sets it; the dialog and
        /// clear handlers read it.
        /// </summary>
        private DataRowView _selectedRow;

        /// <summary>
        /// Dialog pages, one per value editor. Each is replaced when InitInputWindow or
        /// ShowMapAllModal opens a dialog of that kind, and modal_WindowClosed reads the result
        /// back from it.
        /// </summary>
        private SingleTextBox _singleTextBoxPage;
        private MultiLineTextBox _multiLineTextBoxPage;
        private DateSelector _dateSelectorPage;
        private HyperLink _hyperLinkPage;
        private Choice _choicePage;
        private DropDown _dropDownPage;

        /// <summary>
        /// Ribbon button that opens the value dialog for the selected row. Its context menu holds
        /// the single-value, map-all and create-field items.
        /// </summary>
        private K2RibbonItem _assValue;
        private K2MenuItem _singleValueK2MenuItem = new K2MenuItem();
        private K2RibbonItem _clearSelValueRibbonItem = new K2RibbonItem();
        private K2RibbonItem _clearAllValuesRibbonItem = new K2RibbonItem();

        /// <summary>
        /// Which map-all variant is running. All maps the rows to an existing XML field; Process or
        /// Activity creates a new field at that scope.
        /// </summary>
        private SourceCode.Workflow.Common.K2FieldScopeTypes _mapAllFieldScope = K2FieldScopeTypes.All; 

        private string _listViewK2Error = "";

        private string _sortColumnName = "name";
        private ListSortDirection _sortDirection = ListSortDirection.Descending;

        private bool _useProcessFieldsOnly = false;
        private bool _showDefaultValues = false;
        private bool _showReadOnlyFields = false;
        private bool _hideDocSetDescription = false;
        private bool _validateRequiredFields = false;
        private bool _isLoadAction = false;
        private bool _isUpdateAction = false;
        private bool _hideUpdateColumn = false;
        private bool _allowWorkflowContextFields = true;
        /// <summary>
        /// Row index to reselect on Loaded, where -1 means none; GenerateXMLValue records the
        /// current selection here.
        /// </summary>
        private int _selectedItemIndex = -1;

        private K2MenuItem _mapAll = new K2MenuItem();
        private K2MenuItem _createProcess = new K2MenuItem();
        private K2MenuItem _createActivity = new K2MenuItem();

        /// <summary>
        /// Content type value. When it is non-empty, GenerateXMLValue appends it as an extra field
        /// titled Content Type.
        /// </summary>
        private K2Field _selectedContentType = null;
        /// <summary>
        /// Set to true by Show.
        /// </summary>
        private bool _hasExecuted = false;

        /// <summary>
        /// Set to the mapped XML field after a map-all dialog closes with OK.
        /// </summary>
        private K2Field _mappedK2Field = null;

        private bool _isDisposed;


        #endregion

        #region Public Members

        /// <summary>
        /// Reads and writes the list view's tab index rather than the grid's.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _listview.TabIndex;
            }
            set
            {
                _listview.TabIndex = value;
            }
        }

        /// <summary>
        /// When false, SetGridItems gives the FileLeafRef field no row.
        /// </summary>
        public bool IncludeFileLeafRef { get; set; }

        public bool AllowWorkflowContextFields
        {
            get
            {
                return _allowWorkflowContextFields;
            }
            set
            {
                _allowWorkflowContextFields = value;
            }
        }

        /// <summary>
        /// Read by SetGridItems: when true, fields with no stored value show their default value,
        /// formatted by type.
        /// </summary>
        public bool ShowDefaultValues
        {
            get
            {
                return _showDefaultValues;
            }
            set
            {
                _showDefaultValues = value;
            }
        }

        /// <summary>
        /// Read by Show; when false, read-only fields get no row.
        /// </summary>
        public bool ShowReadOnlyFields
        {
            get
            {
                return _showReadOnlyFields;
            }
            set
            {
                _showReadOnlyFields = value;
            }
        }

        /// <summary>
        /// When true, the DocumentSetDescription field gets no row.
        /// </summary>
        public bool HideDocSetDescription
        {
            get
            {
                return _hideDocSetDescription;
            }
            set
            {
                _hideDocSetDescription = value;
            }
        }

        /// <summary>
        /// When true, IsControlValid reports an error if any visible required row has no value.
        /// </summary>
        public bool ValidateRequiredFields
        {
            get
            {
                return _validateRequiredFields;
            }
            set
            {
                _validateRequiredFields = value;
            }
        }

        /// <summary>
        /// Load mode. Show uses the get-action menu labels, every row is edited in the single-line
        /// dialog whatever its type, and IsControlValid asks for at least one value.
        /// </summary>
        public bool IsLoadAction 
        {
            get
            {
                return _isLoadAction;
            }
            set
            {
                _isLoadAction = value;
            }
        }

        /// <summary>
        /// Update mode. Together with HideUpdateColumn it decides whether the Update check-box
        /// column is shown and written to the result. IsControlValid requires values for ticked
        /// required rows and at least one ticked row. In the single-line dialog, non-required
        /// fields open read-only.
        /// </summary>
        public bool IsUpdateAction
        {
            get
            {
                return _isUpdateAction;
            }
            set
            {
                _isUpdateAction = value;
            }
        }

        /// <summary>
        /// When true in update mode, the Update column stays a hidden data column and no
        /// &lt;Update&gt; element is written.
        /// </summary>
        public bool HideUpdateColumn
        {
            get
            {
                return _hideUpdateColumn;
            }
            set
            {
                _hideUpdateColumn = value;
            }
        }

        /// <summary>
        /// Returns the stored value of the Title field, else of the URL field, else the scratch
        /// field filled with the no-title error text. Lookups go through _valueSet only, so after
        /// Show empties it only titles edited since, or added by a read of ResultSet, are found.
        /// The fallback object is _tmpK2Field itself, so its parts change the next time a method
        /// reuses it.
        /// </summary>
        public K2Field ItemTitle
        {
            get
            {
                if (GetListItemValueField("Title") != null)
                {
                    return GetListItemValueField("Title").FieldK2Field;
                }
                else if (GetListItemValueField("URL") != null)
                {
                    return GetListItemValueField("URL").FieldK2Field;
                }
                    
                _tmpK2Field.Parts.Clear();
                _tmpK2Field.Parts.Add(new ValueTypePart(SPSharedResources.errorNoTitle));
                return _tmpK2Field;
            }
        }

        /// <summary>
        /// Each read rebuilds the value stream from the rows through GenerateXMLValue. This also
        /// adds missing titles to _valueSet and records the selected row index.
        /// </summary>
        public K2Field ResultSet
        {
            get
            {
                return GenerateXMLValue();
            }
        }

        /// <summary>
        /// Each read revalidates and may show or hide the error on the parent wizard page.
        /// </summary>
        public Boolean ControlValid
        {
            get
            {
                return IsControlValid();
            }
        }

        public K2Field SelectedContentType
        {
            get
            {
                return _selectedContentType;
            }
            set
            {
                _selectedContentType = value;
            }
        }

        public bool HasExecuted
        {
            get
            {
                return _hasExecuted;
            }
            set
            {
                _hasExecuted = value;
            }
        }

        public K2Field MappedK2Field
        {
            get
            {
                return _mappedK2Field;
            }
            set
            {
                _mappedK2Field = value;
            }
        }

        public int SelectedItemIndex
        {
            get
            {
                return _selectedItemIndex;
            }
            set
            {
                _selectedItemIndex = value;
            }
        }

        /// <summary>
        /// Used instead of the default no-results label whenever the empty message is shown,
        /// including on Loaded when the list has no rows.
        /// </summary>
        public string CustomEmptyMessage
        {
            get
            {
                return _customEmptyMessage;
            }
            set
            {
                _customEmptyMessage = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty Sharepoint Meta Data instance which can be assigned to an activity
        /// </summary>
        /// <param name="activity">The activity to which to assign the SP Meta Data</param>
        public SharePointMetaDataView(PersistableContainerObject parentEvent, IWizardHostService host, WizardPage parentWizardPage, Activity activity)
        {
            // Fields are stored before the Init calls because InitControl reads _parentObj to
            // create _xmlField.
            _parentObj = parentEvent;
            _controlHost = host;
            _parentWizardPage = parentWizardPage;
            _activity = activity;

            _tmpK2Field = new K2Field(parentEvent);

            _listview.TabIndex = 0;

            _tbEmptyMessage.Background = null;
            _tbEmptyMessage.Visibility = Visibility.Hidden;

            // Handlers and _xmlField are set up first. The ribbon and empty message are placed
            // next, and the list view is added to row 2 after them. ClearItems then shows the
            // empty message, which Loaded later positions below the headers.
            InitControl();
            InitControlLayout();
            InitListView(true);
            ClearItems();
        }

        /// <summary>
        /// Creates an empty Sharepoint Meta Data instance which can be assigned to a process
        /// </summary>
        /// <param name="process">The process to which to assign the SP Meta Data</param>
        public SharePointMetaDataView(PersistableContainerObject parentEvent, IWizardHostService host, WizardPage parentWizardPage, Process process)
        {
            _parentObj = parentEvent;
            _controlHost = host;
            _parentWizardPage = parentWizardPage;
            _process = process;
            // Must be set before InitControlLayout, which leaves out the create-activity menu item
            // when it is true. It also makes the map-all dialogs use _process instead of
            // _activity.Process.
            _useProcessFieldsOnly = true;

            _tmpK2Field = new K2Field(parentEvent);

            _tbEmptyMessage.Background = null;
            _tbEmptyMessage.Visibility = Visibility.Hidden;

            InitControl();
            InitControlLayout();
            InitListView(true);
            ClearItems();
        }

        /// <summary>
        /// Dispose(false) releases nothing, because all cleanup in Dispose(bool) sits under the
        /// disposing branch; the finalizer only marks the instance disposed.
        /// </summary>
        ~SharePointMetaDataView()
        {
            Dispose(false);
            _isDisposed = true;
        }

        #endregion

        #region Init Methods

        private void InitControl()
        {
            // Loaded places the empty message and restores the selection; selection and
            // double-click drive the value dialog.
            this.Loaded += new RoutedEventHandler(SharePointMetaDataView_Loaded);
            _listview.SelectionChanged += new SelectionChangedEventHandler(listview_SelectionChanged);
            _listview.MouseDoubleClick += new MouseButtonEventHandler(listview_MouseDoubleClick);
           
            // _xmlField starts empty; the map-all dialog edits it.
            if (_xmlField == null)
                _xmlField = new K2Field(_parentObj);
        }

        private void InitControlLayout()
        {
            // The three star widths share the leftover width in the ratio .15 : .4 : 1, so 1550
            // pixels of star space give 150, 400 and 1000. The fourth column is a fixed 5-pixel
            // gap, and the fifth sizes to its content.
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(.15, GridUnitType.Star);
            this.ColumnDefinitions.Add(col1);

            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(.4, GridUnitType.Star);
            this.ColumnDefinitions.Add(col2);

            ColumnDefinition col3 = new ColumnDefinition();
            col3.Width = new GridLength(1, GridUnitType.Star);
            this.ColumnDefinitions.Add(col3);

            ColumnDefinition col4 = new ColumnDefinition();
            col4.Width = new GridLength(5);
            this.ColumnDefinitions.Add(col4);

            ColumnDefinition col5 = new ColumnDefinition();
            col5.Width = GridLength.Auto;
            this.ColumnDefinitions.Add(col5);


            // Row 0 holds the ribbon, row 1 is a 4-pixel spacer, and row 2 takes the rest for the
            // list and the empty message.
            RowDefinition row1 = new RowDefinition();
            row1.Height = GridLength.Auto;
            this.RowDefinitions.Add(row1);

            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(4);
            this.RowDefinitions.Add(row2);

            RowDefinition row3 = new RowDefinition();
            row3.Height = new GridLength(1, GridUnitType.Star);
            this.RowDefinitions.Add(row3);

            // Right Click Context Menu
            K2ContextMenu menu = new K2ContextMenu();

            // Init Ribbon
            _ribbon = new K2Ribbon();

             // The single-value menu item and the ribbon button share assValue_Click.
             _singleValueK2MenuItem.Click += new RoutedEventHandler(assValue_Click);
            
            menu.Items.Add(_singleValueK2MenuItem);

            _mapAll.Click += new RoutedEventHandler(mapAll_Click);
            menu.Items.Add(_mapAll);

            _createProcess.Click += new RoutedEventHandler(createProcess_Click);
            menu.Items.Add(_createProcess);

            // A process-level control has no activity, so it offers no create-activity item.
            if (!_useProcessFieldsOnly)
            {
                _createActivity.Click += new RoutedEventHandler(createActivity_Click);
                menu.Items.Add(_createActivity);

            }
                

            _assValue = new K2RibbonItem();
            _assValue.SetContent(SPSharedResources.ribbonAssValue, SourceCode.Workflow.Wizards.SharePoint.Common.Shared.GetImage(SPSharedResources.Add));
            _assValue.Click += new RoutedEventHandler(assValue_Click);
            // The menu is the button's ContextMenu, so the map and create options open on
            // right-click of the assign button.
            _assValue.ContextMenu = menu;
            _ribbon.Items.Add(_assValue);

            K2RibbonSeperator seperator1 = new K2RibbonSeperator();
            _ribbon.Items.Add(seperator1);

            _clearSelValueRibbonItem.SetContent(SPSharedResources.ribbonClearSelValue, SourceCode.Workflow.Wizards.SharePoint.Common.Shared.GetImage(SPSharedResources.Delete));
            _clearSelValueRibbonItem.Click += new RoutedEventHandler(clearSelValue_Click);
            _ribbon.Items.Add(_clearSelValueRibbonItem);

            K2RibbonSeperator seperator2 = new K2RibbonSeperator();
            _ribbon.Items.Add(seperator2);

            _clearAllValuesRibbonItem.SetContent(SPSharedResources.ribbonClearAllValue, SourceCode.Workflow.Wizards.SharePoint.Common.Shared.GetImage(SPSharedResources.DeleteAll));
            _clearAllValuesRibbonItem.Click += new RoutedEventHandler(clearAllValues_Click);
            _ribbon.Items.Add(_clearAllValuesRibbonItem);

            Grid.SetColumnSpan(_ribbon, 4);
            Grid.SetRow(_ribbon, 0);
            this.Children.Add(_ribbon);

            _tbEmptyMessage.TextWrapping = TextWrapping.NoWrap;
            // Initial offset only; Loaded replaces the top margin with the measured header height
            // plus 5.
            _tbEmptyMessage.Margin = new Thickness(10, 25, 0, 0);

            Grid.SetColumnSpan(_tbEmptyMessage, 4);
            Grid.SetRow(_tbEmptyMessage, 2);
            this.Children.Add(_tbEmptyMessage);
        }

        /// <summary>
        /// Rebuilds the columns. The constructor passes true to add the list view to the grid once.
        /// Show passes false to rebuild columns only, because IsUpdateAction and HideUpdateColumn
        /// may have changed since construction.
        /// </summary>
        private void InitListView(bool addListViewToGrid)
        {
            if (addListViewToGrid)
            {
                Grid.SetColumnSpan(_listview, 4);
                Grid.SetRow(_listview, 2);
                this.Children.Add(_listview);
            }

            _listview.ClearColumns();
            // Update Grid

            if (IsUpdateAction && !HideUpdateColumn )
            {
                _listview.AddColumn("Update", "Update", 50, ControlType.Boolean, false);
            }
            else
            {
                _listview.AddDataTableColumn("Update", typeof(bool));
            }

            //Add additional columns that we keep track of
            _listview.AddColumn("Title", "Title", 120, default(ControlType), true, GetRequiredAction());
            // The Title column gets the show-required-only filter menu from GetRequiredAction.
            _listview.AddColumn("Type", "Type", 60, default(ControlType), true);
            _listview.AddColumn("Required", "Required", 60, default(ControlType));

            // The Value column is narrower when the 50-pixel Update column is shown.
            if (IsUpdateAction && !HideUpdateColumn) 
            {
                _listview.AddColumn("Value", "Value", 200, ControlType.Create);
            }
            else
            {
                _listview.AddColumn("Value", "Value", 250, ControlType.Create);
            }
            
            // Hidden data columns 5 to 9 carry per-row data that SetGridItems fills and that the
            // dialogs and GenerateXMLValue read.
            _listview.AddDataTableColumn("StaticName");
            _listview.AddDataTableColumn("ChoicesOptions");
            _listview.AddDataTableColumn("IsReadonly", typeof(bool));
            _listview.AddDataTableColumn("ChoicesProp", typeof(string));
            _listview.AddDataTableColumn("IsNumberPercentage", typeof(bool));
        }

        private void _listview_SettingDefaults(object sender, RoutedEventArgs e)
        {
            K2ColumnHeader column = (K2ColumnHeader)sender;
            if (column.CustomActions != null)
            {
                ((MenuItem)column.CustomActions[0]).IsChecked = false;
            }
            
            column.ClearSearch();
            column.Sort(column.DefaultSortDirection);
        }

        /// <summary>
        /// Builds the Title column's filter menu: a single checkable item whose check changes go to
        /// required1_CheckedChanged.
        /// </summary>
        private List<K2MenuItem> GetRequiredAction()
        {
            List<K2MenuItem> actions = new List<K2MenuItem>();

            K2MenuItem action1 = new K2MenuItem();
            action1.Header = "Show required fields only";
            action1.SetAsCheckable();
            action1.CheckedChanged += new RoutedEventHandler(required1_CheckedChanged);
            actions.Add(action1);

            return actions;
        }

        /// <summary>
        /// Current filter text for the Required column; empty at start.
        /// </summary>
        private string _requiredText = string.Empty;
        /// <summary>
        /// Each check change flips _requiredText between empty and yes and passes it to the list
        /// view's search on the Required column, so the filter text follows the check state.
        /// </summary>
        private void required1_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_requiredText == string.Empty)
            {
                _requiredText = "yes";
            }
            else
            {
                _requiredText = string.Empty;
            }

           _listview.Search("Required", _requiredText);
        }

        private void required_Click(object sender, RoutedEventArgs e)
        {
            if (_requiredText == string.Empty)
            {
                _requiredText = "yes";
            }
            else
            {
                _requiredText = string.Empty;
            }

            _listview.Search("Required", _requiredText);
        }

        #endregion

        #region Events

        /// <summary>
        /// Header height is measured only once item containers exist. If there are then no rows,
        /// the empty message is shown and the assign button disabled. Finally the index remembered
        /// by GenerateXMLValue is reselected.
        /// </summary>
        private void SharePointMetaDataView_Loaded(object sender, RoutedEventArgs e)
        {
            _listview.Focus();
            ToggleRibbonOptions();
            if (_listview.ItemContainerGenerator.Status.Equals(System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated))
            {
                _tbEmptyMessage.Margin = new Thickness(10, FindColumnHeaderHeight(_listview) + 5, 0, 0);
                if (_listview.Items.Count == 0)
                {
                    ShowEmptyMessage();
                    _assValue.IsEnabled = false;
                }
                else
                {
                    _tbEmptyMessage.Visibility = Visibility.Hidden;
                    _assValue.IsEnabled = true;
                }  
            }
            // SelectedItemIndex is saved by GenerateXMLValue, so a later Loaded reselects the row
            // that was selected when the result was last generated.
            if ((!(SelectedItemIndex.Equals(-1)) && _listview.Items.Count >= SelectedItemIndex))
                _listview.SelectedIndex = SelectedItemIndex;
        }

        /// <summary>
        /// _selectedRow is updated only for a real row. ContainsValidItems rejects a single
        /// placeholder row and clears the selection.
        /// </summary>
        private void listview_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (!_listview.SelectedIndex.Equals(-1) && ContainsValidItems())
            {
                _selectedRow = (DataRowView)_listview.Items[_listview.SelectedIndex];
                ToggleRibbonOptions();
            }
        }

        /// <summary>
        /// Opens the value dialog for _selectedRow only when a row is selected.
        /// </summary>
        private void assValue_Click(object sender, RoutedEventArgs e)
        {
            if (!_listview.SelectedIndex.Equals(-1))
            {
                InitInputWindow();
            }
        }

        /// <summary>
        /// With one row selected, the existing K2Field in its Value cell is cleared in place. With
        /// several, each row gets a new empty K2Field. Either way the matching _valueSet entry, if
        /// any, is emptied too, so GenerateXMLValue, which prefers that entry, writes no value.
        /// </summary>
        private void clearSelValue_Click(object sender, RoutedEventArgs e)
        {
            if (_listview.SelectedItems.Count > 0)
            {
                if (_listview.SelectedItems.Count.Equals(1))
                { 
                    (_selectedRow[4] as K2Field).Parts.Clear();
                
                    //Update items in collection
                    if (GetListItemValueField(_selectedRow[1].ToString()) != null)
                    {
                        GetListItemValueField(_selectedRow[1].ToString()).FieldK2Field.Parts.Clear();
                    }
                }
                else
                {
                    foreach (DataRowView rowView in _listview.SelectedItems)
                    {
                        rowView[4] = new K2Field(_parentObj);

                        //Update items in collection
                        if (GetListItemValueField(rowView[1].ToString()) != null)
                        {
                            GetListItemValueField(rowView[1].ToString()).FieldK2Field.Parts.Clear();
                        }
                    }
                }
            }
            ToggleRibbonOptions();
        }

        /// <summary>
        /// Gives every row a new empty value and empties each matching _valueSet entry; the Update
        /// flags in column 0 are left as they are.
        /// </summary>
        private void clearAllValues_Click(object sender, RoutedEventArgs e)
        {
            if (_listview.Items.Count > 0)
            {
                for (int i = 0; i < _listview.Items.Count; ++i)
                {
                    DataRowView rowView = (DataRowView)_listview.Items[i];
                    rowView[4] = new K2Field(_parentObj);

                    //Update items in collection
                    if (GetListItemValueField(rowView[1].ToString()) != null)
                    {
                        GetListItemValueField(rowView[1].ToString()).FieldK2Field.Parts.Clear();
                    } 
                }
            }
            ToggleRibbonOptions();
        }

        /// <summary>
        /// The three map handlers differ only in the scope they set; ShowMapAllModal and
        /// modal_WindowClosed branch on it.
        /// </summary>
        private void mapAll_Click(object sender, RoutedEventArgs e)
        {
            _mapAllFieldScope = K2FieldScopeTypes.All;
            ShowMapAllModal();
        }

        private void createProcess_Click(object sender, RoutedEventArgs e)
        {
            _mapAllFieldScope = K2FieldScopeTypes.Process;
            ShowMapAllModal();
        }

        private void createActivity_Click(object sender, RoutedEventArgs e)
        {
            _mapAllFieldScope = K2FieldScopeTypes.Activity;
            ShowMapAllModal();
        }

        /// <summary>
        /// Handles the closing of any dialog this control opens; nothing happens unless OK was
        /// clicked. _mapAllValues, set when the dialog was opened, chooses between the mapping
        /// branch and the single-value branch.
        /// </summary>
        private void modal_WindowClosed(object sender, EventArgs e)
        {
            if (_modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.OK))
            {
                if (_mapAllValues)
                {
                    // The map-all page's result replaces _xmlField, and its first part is read as
                    // the chosen or new XML field.
                    _xmlField = _singleTextBoxPage.ReturnValue;
                    XmlFieldPart xmlPart = _xmlField.Parts[0] as XmlFieldPart;

                    // Mapping to an existing field: the field's stored MetaData must equal the
                    // structure built from the current rows. If it doesn't, the error is shown and
                    // no row changes.
                    if (_mapAllFieldScope.Equals(K2FieldScopeTypes.All))
                    {
                        string builtStructure = SourceCode.Workflow.Wizards.SharePoint.Common.Shared.BuildMetaDataXMLStructure(_listview);
                        string xmlFieldName = (_xmlField.Parts[0] as XmlFieldPart).XmlFieldName;
                        string metaStructure = "";

                        if (xmlPart.Scope.Equals("Process"))
                        {
                            if (_useProcessFieldsOnly)
                                metaStructure = _process.XmlFields[xmlFieldName].MetaData;
                            else
                                metaStructure = _activity.Process.XmlFields[xmlFieldName].MetaData;
                        }
                        else
                        {
                            // A process-level control cannot use an activity field; in that case
                            // metaStructure stays empty.
                            if (_useProcessFieldsOnly)
                                _parentWizardPage.ShowK2Error(_listview, "Activity fields not valid.");
                            else
                                metaStructure = _activity.XmlFields[xmlFieldName].MetaData;
                        }

                        if (!metaStructure.Equals(builtStructure))
                        {
                            _parentWizardPage.ShowK2Error(_listview, SPSharedResources.errorIncorrectStructure);
                        }
                        else
                        {
                            _parentWizardPage.HideK2Error(_listview);
                            AssignProcessFieldToValueSet(xmlFieldName, xmlPart.Scope);
                        }
                    }
                    else
                    {
                        // Creating a new field: the shared helper creates the XML field on the
                        // process or activity from the rows. The first part is then read again, so
                        // the row paths use the created field's name and scope.
                        if (_useProcessFieldsOnly)
                        {
                            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.CreateNewMetaDataXMLField(_xmlField, _process, _listview);
                        }
                        else
                        {
                            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.CreateNewMetaDataXMLField(_xmlField, _activity, _listview, _mapAllFieldScope);
                        }

                        xmlPart = _xmlField.Parts[0] as XmlFieldPart;

                        AssignProcessFieldToValueSet(xmlPart.XmlFieldName, xmlPart.Scope);
                    }

                    MappedK2Field = _xmlField;
                }
                else
                {
                    // Single value: the page read here must be the one InitInputWindow opened for
                    // this row's type, so this switch mirrors that method's switch. Load mode
                    // always used the single-line page.
                    if (_isLoadAction)
                    {
                        _primaryValue = _singleTextBoxPage.ReturnValue;
                    }
                    else
                    {
                        switch ((_selectedRow[2].ToString()).ToUpper())
                        {
                            case "DATETIME":
                                _primaryValue = _dateSelectorPage.ReturnValue;
                                break;

                            case "NOTE":
                                _primaryValue = _multiLineTextBoxPage.ReturnValue;
                                break;

                            case "URL":
                                _primaryValue = _hyperLinkPage.ReturnValue;
                                break;

                            case "CHOICE":

                                // Column 8 starts with DropDown or Choice, set by SetGridItems;
                                // this picks the same page InitInputWindow opened.
                                if (_selectedRow[8].ToString().Split('|')[0].Equals("DropDown"))
                                {
                                    _primaryValue = _dropDownPage.ReturnValue;
                                }
                                else
                                {
                                    _primaryValue = _choicePage.ReturnValue;
                                }
                                break;

                            case "MULTICHOICE":
                                _primaryValue = _choicePage.ReturnValue;
                                break;

                            // YESNO matches rows whose type cell holds Resource.labelYesNo, when
                            // that label upper-cases to YESNO; those rows were edited in the
                            // drop-down page.
                            case "YESNO":
                                _primaryValue = _dropDownPage.ReturnValue;
                                break;

                            default:
                                _primaryValue = _singleTextBoxPage.ReturnValue;
                                break;
                        }
                    }

                    // Stores the result in the row and in _valueSet and ticks the row's Update
                    // flag.
                    SetSuppliedValue(_primaryValue);
                }
                      
                ToggleRibbonOptions();
            }
        }

        /// <summary>
        /// Double-clicking a row opens the same dialog as the assign button; the shared helper
        /// checks that the click landed on an item.
        /// </summary>
        private void listview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SourceCode.Workflow.Wizards.SharePoint.Common.Shared.IsK2GridViewItemSelected(e))
            {
                if (!_listview.SelectedIndex.Equals(-1))
                {
                    InitInputWindow();
                }
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        { }



        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the one-page dialog for mapping every row to an XML field and subscribes
        /// modal_WindowClosed to it.
        /// </summary>
        private void ShowMapAllModal()
        {
            // Tells modal_WindowClosed to take the mapping branch.
            _mapAllValues = true;

            switch (_mapAllFieldScope)
            {
                case K2FieldScopeTypes.All:
                    // All: the current _xmlField is offered for editing and the picker is limited
                    // to XML field parts, so an existing field is chosen.
                    _singleTextBoxPage = new SingleTextBox(_controlHost, _xmlField, SPSharedResources.ProcessFieldName, true, false, true, FieldFilters.XmlFieldParts, "");
                    break;

                case K2FieldScopeTypes.Process:
                    // Process and Activity: _xmlField is emptied and the page takes a new field
                    // name, which it validates against the current process or activity.
                    _xmlField.Parts.Clear();
                    _singleTextBoxPage = new SingleTextBox(_controlHost, _xmlField, SPSharedResources.ProcessFieldName, true, true, false, FieldFilters.Empty, "");
                    _singleTextBoxPage.ShowContextButton = false;

                    if (_useProcessFieldsOnly)
                        _singleTextBoxPage.CurrentProcessForProcessFieldNameValidation = _process;
                    else
                        _singleTextBoxPage.CurrentProcessForProcessFieldNameValidation = _activity.Process;

                    break;

                case K2FieldScopeTypes.Activity:
                    _xmlField.Parts.Clear();
                    _singleTextBoxPage = new SingleTextBox(_controlHost, _xmlField, SPSharedResources.ActivityFieldName, true, true, false, FieldFilters.DataAndXMLFieldParts, "");
                    _singleTextBoxPage.ShowContextButton = false;

                    _singleTextBoxPage.CurrentActivityForActivityFieldNameValidation = _activity;
                    break;
            }

            _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
            // The page's parent window comes from the returned modal, so it can only be set after
            // ShowModalWindow.
            _singleTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.ShowButton(ModalWindowButtonTypes.Cancel);
            _modal.SetTitle(SPSharedResources.DialogHeading);
            _modal.WindowClosed += new EventHandler(modal_WindowClosed);
            _modal.Show();
            
        }

        /// <summary>
        /// Rebuilds _valueSet from a value stream in the shape GenerateXMLValue writes, where every
        /// tag is its own part. The flags track which element the walk is inside. A Title's text
        /// starts a new SPMetaDataField, Value content is gathered part by part, and the field is
        /// added at &lt;/Value&gt;. Tags not handled here, such as Name and the ValueField
        /// elements, fall to the default case and are dropped because no flag is set.
        /// </summary>
        private void BuildMetaDataValuesObj(K2Field inputValueSet)
        {
            SPMetaDataField spMetaTempField = null;
            bool insideTitle = false;
            bool insideType = false;
            bool insideValue = false;
            bool insideUpdate = false;
            string currentType = "";

           
            // Any earlier content is discarded, because _valueSet is replaced on each call.
            _valueSet = new SPMetaData(_parentObj);

            foreach (K2FieldPart part in inputValueSet.Parts)
            {
                switch (part.Text)
                {
                    case "<Title>":
                        insideTitle = true;
                        break;

                    case "</Title>":
                        insideTitle = false;
                        break;

                    case "<Type>":
                        insideType = true;
                        break;

                    case "</Type>":
                        insideType = false;
                        break;

                    case "<Value>":
                        insideValue = true;
                        // Value parts are collected in the scratch field, which is cloned at
                        // </Value>.
                        _tmpK2Field.Parts.Clear();
                        break;

                    case "</Value>":
                        insideValue = false;
                        // Values with ;# separators become a '; '-joined display value, except
                        // lookup, lookupmulti and businessdata, compared case-insensitively, which
                        // keep the encoding. Example: ;#Red;#Blue;# becomes '; Red; Blue; ', and
                        // dropping two characters at each end gives 'Red; Blue'. This undoes the
                        // multi-choice encoding in GenerateXMLValue, and the whole value becomes
                        // one text part.
                        if (_tmpK2Field.DesignTimeValue.Contains(";#") && !currentType.ToLower().Equals("lookup") && !currentType.ToLower().Equals("lookupmulti") && !currentType.ToLower().Equals("businessdata"))
                        {
                            string quickTemp = _tmpK2Field.DesignTimeValue.Replace(";#", "; ");
                            quickTemp = quickTemp.Substring(2, quickTemp.Length - 4);
                            _tmpK2Field.Parts.Clear();
                            _tmpK2Field.Parts.Add(new ValueTypePart(quickTemp));
                        }

                        // Cloned because _tmpK2Field is cleared at the next <Value>.
                        spMetaTempField.FieldK2Field = _tmpK2Field.Clone<K2Field>();
                        _valueSet.Add(spMetaTempField);
                        break;
                    case "<Update>":
                        insideUpdate = true;
                        break;
                    case "</Update>":
                        insideUpdate = false;
                        break;
                    default:
                        if (insideTitle)
                        {
                            spMetaTempField = new SPMetaDataField(_parentObj);
                            spMetaTempField.FieldTitle = part.Text;
                        }
                        // Type text is kept only to decide the ;# handling above; the row's type
                        // comes from the field list, not from here.
                        if (insideType) currentType = part.Text;

                        if (insideValue) _tmpK2Field.Parts.Add(part);
                        // Update comes after </Value>, so this sets the flag on the field already
                        // added to _valueSet. bool.Parse throws on text that is not a true or
                        // false word.
                        if (insideUpdate) spMetaTempField.UpdateField = bool.Parse(part.Text);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces all rows with one row per shown field, in the order given (Show sorts by
        /// Title), and binds the list. A row's value comes from its _valueSet entry when there is
        /// one, which also supplies the Update flag. Otherwise it comes from the field's default
        /// when ShowDefaultValues is on, and otherwise the Value cell stays unset.
        /// </summary>
        private void SetGridItems(K2SPField[] itemFields, bool showReadOnlyFields)
        {
            int count = 0;
            _listview.ClearRows();

            foreach (K2SPField item in itemFields)
            {
                // Hidden fields, attachments, the Task Group field and the content type field
                // never get a row; the next three checks apply the FileLeafRef, document-set
                // description and read-only options.
                if ((!item.Hidden) && (!item.Type.Equals("Attachments")) && (!item.Title.Equals("Task Group")) && (!item.InternalName.Equals("ContentType")))
                {
                    if (item.InternalName != "FileLeafRef" || IncludeFileLeafRef)
                    {
                        if (!HideDocSetDescription || item.InternalName != "DocumentSetDescription")
                        {
                            if (showReadOnlyFields || !item.ReadOnlyField)
                            {
                                DataRow row = _listview.NewRow();

                                row[0] = false;
                                row[1] = item.Title;
                                // Boolean fields show Resource.labelYesNo as their type;
                                // GenerateXMLValue turns that label back into Boolean.
                                row[2] = (item.Type.ToUpper().Equals("BOOLEAN")) ? Resource.labelYesNo : item.Type;
                                // Required shows Resource.labelYes or nothing; IsControlValid
                                // compares this cell, upper-cased, to YES.
                                row[3] = item.Required ? Resource.labelYes : "";

                                if (GetListItemValueField(item.Title) == null)
                                {
                                    if (_showDefaultValues && item.DefaultValue != null && !item.DefaultValue.Equals(""))
                                    {
                                        _tmpK2Field.Parts.Clear();

                                        // Defaults are formatted by the field's source type, not
                                        // by the type text shown in the row.
                                        switch (item.Type.ToUpper())
                                        {
                                            case "DATETIME":
                                                if (item.IsDateTimeNow)
                                                {
                                                    _tmpK2Field.Parts.Add(new ValueTypePart(SPSharedResources.labelTodaysDate));
                                                }
                                                else
                                                {
                                                    // A now-default shows the today's-date label. A
                                                    // fixed date is parsed and written in the current
                                                    // culture's default format.
                                                    _tmpK2Field.Parts.Add(new ValueTypePart(DateTime.Parse(item.DefaultValue).ToString()));
                                                }
                                                break;

                                            // Number defaults containing a dot are rounded to the
                                            // field's decimals, so 3.14159 with 2 decimals gives
                                            // 3.14. Others go through int.Parse, which throws on
                                            // non-integer text.
                                            case "NUMBER":
                                                if (item.DefaultValue.Contains("."))
                                                {
                                                    _tmpK2Field.Parts.Add(new ValueTypePart(Math.Round(double.Parse(item.DefaultValue), item.NumberDecimals).ToString()));
                                                }
                                                else
                                                {
                                                    _tmpK2Field.Parts.Add(new ValueTypePart(int.Parse(item.DefaultValue).ToString()));
                                                }
                                                break;

                                            case "CURRENCY":
                                                _tmpK2Field.Parts.Add(new ValueTypePart(Math.Round(double.Parse(item.DefaultValue), item.NumberDecimals).ToString()));
                                                break;

                                            // A default of 1 shows Yes; any other non-empty text
                                            // shows No.
                                            case "BOOLEAN":
                                                if (!item.DefaultValue.Equals(""))
                                                {
                                                    _tmpK2Field.Parts.Add(new ValueTypePart(item.DefaultValue.Equals("1") ? Resource.labelYes : Resource.labelNo));
                                                }
                                                break;

                                            default:
                                                _tmpK2Field.Parts.Add(new ValueTypePart(item.DefaultValue));
                                                break;
                                        }

                                        // Cloned because the scratch field is cleared again for
                                        // the next row.
                                        row[4] = _tmpK2Field.Clone<K2Field>();
                                    }
                                }
                                else
                                {
                                    // A stored value wins over the default and restores the row's
                                    // Update flag; the Value cell gets the stored K2Field object
                                    // itself, not a copy.
                                    SPMetaDataField metaDataField = GetListItemValueField(item.Title);
                                    row[0] = metaDataField.UpdateField;
                                    row[4] = metaDataField.FieldK2Field;
                                }

                                // Values with line breaks are shown flattened by
                                // GetFormattedMultilineValue.
                                if ((row[4] is K2Field) && (((K2Field)row[4]).DesignTimeValue.Contains("\r\n")))
                                {
                                    row[4] = GetFormattedMultilineValue((K2Field)row[4]);
                                }

                                row[5] = item.InternalName;

                                // For choice fields, column 6 gets the options joined with '|', so
                                // Red and Green give 'Red|Green'. Column 8 gets DropDown or Choice
                                // plus '|FillIn' or '|NonFillIn', for example 'Choice|FillIn', and
                                // InitInputWindow splits both on '|'. Other types get NotSpecified
                                // in column 8.
                                if (item.Type.ToUpper().Equals("CHOICE") || item.Type.ToUpper().Equals("MULTICHOICE"))
                                {
                                    row[6] = "";
                                    foreach (string str in item.Choices)
                                    {
                                        if (!row[6].Equals(""))
                                        {
                                            row[6] += "|";
                                        }
                                        row[6] += str;
                                    }

                                    if (item.ChoiceIsDropDown)
                                    {
                                        row[8] = "DropDown";
                                    }
                                    else
                                    {
                                        row[8] = "Choice";
                                    }

                                    if (item.ChoiceAllowsOwnValue)
                                    {
                                        row[8] += "|FillIn";
                                    }
                                    else
                                    {
                                        row[8] += "|NonFillIn";
                                    }
                                }
                                else
                                {
                                    row[8] = "NotSpecified";
                                }

                                if (item.ReadOnlyField)
                                {
                                    row[7] = true;
                                }
                                else
                                {
                                    row[7] = false;
                                }

                                if (item.NumberIsPercentage)
                                {
                                    row[9] = true;
                                }
                                else
                                {
                                    row[9] = false;
                                }

                                _listview.AddRow(row);
                                ++count;
                            }
                        }
                    }
                }

            }

            // Rows appear in the list only after DataBind.
            _listview.DataBind();

        }

        /// <summary>
        /// Empties _valueSet while keeping the rows and their Value cells; always returns true.
        /// </summary>
        internal bool OnDeactivate()
        {
            if (_valueSet != null)
                _valueSet.Clear();

            return true;
        }

        /// <summary>
        /// Writes every row into a part stream. The stream is &lt;Fields&gt;, then per row a
        /// &lt;Field&gt; with Title, Name, Type, Value, optional ValueFieldType, Scope, Name and
        /// XPath, and optional Update, then &lt;/Fields&gt;. Each tag is its own ValueTypePart, the
        /// shape BuildMetaDataValuesObj reads back. It returns a field with no parts when Show has
        /// never run, because _valueSet is still null.
        /// </summary>
        private K2Field GenerateXMLValue()
        {
            K2Field xmlField = new K2Field(_parentObj);

            if (_valueSet != null)
            {
                xmlField.Parts.Add(new ValueTypePart("<Fields>"));

                String title = String.Empty;
                String insName = String.Empty;

                foreach (DataRowView row in _listview.Items)
                {
                    K2Field value = new K2Field(_parentObj);

                    // A row with no _valueSet entry gets one, copied from a non-empty Value cell
                    // or left empty, so reading ResultSet adds entries as a side effect. The value
                    // written always comes from the entry.
                    if (GetListItemValueField(row[1].ToString()) == null)
                    {
                        SPMetaDataField defaultField = new SPMetaDataField(_parentObj);
                        defaultField.FieldTitle = row[1].ToString();


                        if ((row[4] is K2Field) && ((row[4] as K2Field).Parts.Count != 0))
                        {
                            defaultField.FieldK2Field = (row[4] as K2Field).Clone<K2Field>();
                        }
                        else
                        {
                            defaultField.FieldK2Field = new K2Field();
                        }

                        _valueSet.Add(defaultField);
                    }
                    value = GetListItemValueField(row[1].ToString()).FieldK2Field;


                    xmlField.Parts.Add(new ValueTypePart("<Field>"));

                    xmlField.Parts.Add(new ValueTypePart("<Title>"));
                    title = string.Empty;
                    if(row[1] != null)
                    title = row[1].ToString();
                    // Titles and internal names are escaped because they go between XML tags, so a
                    // title such as "R&D" is written as "R&amp;D".
                    title = SecurityElement.Escape(title);
                    xmlField.Parts.Add(new ValueTypePart(title));
                    xmlField.Parts.Add(new ValueTypePart("</Title>"));

                    xmlField.Parts.Add(new ValueTypePart("<Name>"));
                    insName = string.Empty;
                    if (row[5] != null)
                    insName = row[5].ToString();
                    insName = SecurityElement.Escape(insName);
                    xmlField.Parts.Add(new ValueTypePart(insName));
                    xmlField.Parts.Add(new ValueTypePart("</Name>"));

                    xmlField.Parts.Add(new ValueTypePart("<Type>"));
                    // Type is written as Boolean for yes/no rows, NumberPercentage for percentage
                    // numbers, and otherwise as the row's type text.
                    if (row[2].ToString().Equals(Resource.labelYesNo))
                    {
                        xmlField.Parts.Add(new ValueTypePart("Boolean"));
                    }
                    else if (!row[9].ToString().Equals("") && bool.Parse(row[9].ToString()))
                    {
                        xmlField.Parts.Add(new ValueTypePart("NumberPercentage"));
                    }
                    else
                    {
                        xmlField.Parts.Add(new ValueTypePart(row[2].ToString()));
                    }

                    xmlField.Parts.Add(new ValueTypePart("</Type>"));

                    xmlField.Parts.Add(new ValueTypePart("<Value>"));

                    // Multi-choice text values joined with '; ' are re-encoded with ;# separators,
                    // so 'Red; Blue' becomes ;#Red;#Blue;#. Other values are copied part by part.
                    if ((row[4] is K2Field) && ((row[4] as K2Field).Parts.Count != 0) && row[2].ToString().ToUpper().Equals("MULTICHOICE") && value.Parts[0].GetType().Equals(typeof(ValueTypePart)) && ((K2FieldPart)value).DesignTimeValue.Contains("; "))
                    {
                        xmlField.Parts.Add(new ValueTypePart(";#" + ((K2FieldPart)value).DesignTimeValue.Replace("; ", ";#") + ";#"));
                    }
                    else
                    {
                        xmlField.Parts.AddRange(value.Parts.ToArray());
                    }


                    xmlField.Parts.Add(new ValueTypePart("</Value>"));

                    // When the value starts with a data field or an XML field, its type, scope and
                    // escaped name, plus the XPath for XML fields, are written after the value;
                    // plain text values add nothing here.
                    if ((row[4] is K2Field) && ((row[4] as K2Field).Parts.Count != 0))
                    {
                        if (value.Parts.Count != 0 && !K2FieldAssist.IsValueTypePart(value.Parts[0]))
                        {
                            if (value.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                            {
                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldType>"));
                                xmlField.Parts.Add(new ValueTypePart(K2FieldTypes.DataField.ToString()));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldType>"));

                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldScope>"));
                                xmlField.Parts.Add(new ValueTypePart((value.Parts[0] as DataFieldPart).Scope));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldScope>"));

                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldName>"));
                                string quickFix = string.Empty;
                                quickFix = (value.Parts[0] as DataFieldPart).DataFieldName;
                                quickFix = SecurityElement.Escape(quickFix);
                                xmlField.Parts.Add(new ValueTypePart(quickFix));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldName>"));
                            }
                            else if (value.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                            {
                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldType>"));
                                xmlField.Parts.Add(new ValueTypePart(K2FieldTypes.XmlField.ToString()));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldType>"));

                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldScope>"));
                                xmlField.Parts.Add(new ValueTypePart((value.Parts[0] as XmlFieldPart).Scope));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldScope>"));

                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldName>"));
                                string quickFix = string.Empty;
                                quickFix = (value.Parts[0] as XmlFieldPart).XmlFieldName;
                                quickFix = SecurityElement.Escape(quickFix);
                                xmlField.Parts.Add(new ValueTypePart(quickFix));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldName>"));

                                xmlField.Parts.Add(new ValueTypePart("<ValueFieldXPath>"));
                                xmlField.Parts.Add(new ValueTypePart((value.Parts[0] as XmlFieldPart).XPath));
                                xmlField.Parts.Add(new ValueTypePart("</ValueFieldXPath>"));
                            }
                        }
                    }

                    // Update flags are written only when the Update column is shown, matching
                    // InitListView.
                    if (IsUpdateAction && !HideUpdateColumn)
                    {
                        xmlField.Parts.Add(new ValueTypePart("<Update>"));
                        xmlField.Parts.Add(new ValueTypePart(row[0].ToString()));
                        xmlField.Parts.Add(new ValueTypePart("</Update>"));
                    }
                    
                    xmlField.Parts.Add(new ValueTypePart("</Field>"));
                }

                // The selected content type goes out as an extra field titled and named Content
                // Type, with an empty Type element in a single part.
                if (_selectedContentType != null && !_selectedContentType.DesignTimeValue.Equals(""))
                {
                    xmlField.Parts.Add(new ValueTypePart("<Field>"));

                    xmlField.Parts.Add(new ValueTypePart("<Title>"));
                    xmlField.Parts.Add(new ValueTypePart("Content Type"));
                    xmlField.Parts.Add(new ValueTypePart("</Title>"));

                    xmlField.Parts.Add(new ValueTypePart("<Name>"));
                    xmlField.Parts.Add(new ValueTypePart("Content Type"));
                    xmlField.Parts.Add(new ValueTypePart("</Name>"));

                    xmlField.Parts.Add(new ValueTypePart("<Type></Type>"));

                    xmlField.Parts.Add(new ValueTypePart("<Value>"));
                    xmlField.Parts.AddRange(_selectedContentType.Parts.ToArray());
                    xmlField.Parts.Add(new ValueTypePart("</Value>"));

                    xmlField.Parts.Add(new ValueTypePart("</Field>"));
                }

                xmlField.Parts.Add(new ValueTypePart("</Fields>"));
            }

            // Remembers the selection so that Loaded can restore it.
            if (!_listview.SelectedIndex.Equals(-1))
            {
                SelectedItemIndex = _listview.SelectedIndex;
            }

            return xmlField;
        }

        /// <summary>
        /// The single-value item is enabled only when a row is selected. The clear-selected button
        /// follows the negation of the shared helper's result for column 4 of the selected row. The
        /// clear-all button follows the helper's result for column 4 across all rows.
        /// </summary>
        private void ToggleRibbonOptions()
        {
            if (_listview.SelectedIndex.Equals(-1))
            {
                _singleValueK2MenuItem.IsEnabled = false;
                _clearSelValueRibbonItem.IsEnabled = false;
            }
            else
            {
                _singleValueK2MenuItem.IsEnabled = true;
                _clearSelValueRibbonItem.IsEnabled = !(SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SelectedListViewItemHasValue(_listview, 4));
            }

            _clearAllValuesRibbonItem.IsEnabled = SourceCode.Workflow.Wizards.SharePoint.Common.Shared.ListViewItemsHasValue(_listview, 4);
        }

        /// <summary>
        /// Opens the dialog that fits the selected row's type, seeded with the row's current value,
        /// and subscribes modal_WindowClosed. The starting value is the _valueSet entry, else a
        /// non-empty Value cell, else a new empty field, and that object is passed to the page as
        /// it is. _selectedRow must already be set by a selection.
        /// </summary>
        private void InitInputWindow()
        {
            _primaryValue = new K2Field(_parentObj);
            // Tells modal_WindowClosed to read a single value.
            _mapAllValues = false;

            String[] structArr = null;

            if (GetListItemValueField(_selectedRow[1].ToString()) != null)
            {
                _primaryValue = GetListItemValueField(_selectedRow[1].ToString()).FieldK2Field;
            }
            else
            {
                if ((_selectedRow[4] is K2Field) && ((_selectedRow[4] as K2Field).Parts.Count != 0))
                {
                    _primaryValue = _selectedRow[4] as K2Field;
                }
            }

            // In load mode every type uses the single-line page, labelled with the title and given
            // the type text.
            if (_isLoadAction)
            {

                _singleTextBoxPage = new SingleTextBox(_controlHost, _primaryValue, _selectedRow[1].ToString(), true, false, false, null, _selectedRow[2].ToString());
                _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
                _singleTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
            }
            else
            {
                switch (_selectedRow[2].ToString().ToUpper())
                {
                    case "DATETIME":
                        _dateSelectorPage = new DateSelector(_controlHost, _primaryValue, _selectedRow[1].ToString());
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _dateSelectorPage }, new System.Drawing.Size(350, 120), false);
                        _dateSelectorPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        break;

                    case "NOTE":
                        _multiLineTextBoxPage = new MultiLineTextBox(_controlHost, _primaryValue, _selectedRow[1].ToString());
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _multiLineTextBoxPage }, new System.Drawing.Size(350, 130), false);
                        _multiLineTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        break;

                    case "URL":
                        _hyperLinkPage = new HyperLink(_controlHost, _primaryValue, _selectedRow[1].ToString());
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _hyperLinkPage }, new System.Drawing.Size(350, 130), false);
                        _hyperLinkPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        break;

                    case "CHOICE":
                        // Options come from column 6, and the fill-in flag from the second '|'
                        // token of column 8.
                        structArr = _selectedRow[6].ToString().Split('|');

                        if (_selectedRow[8].ToString().Split('|')[0].Equals("DropDown"))
                        {
                            _dropDownPage = new DropDown(_controlHost, _primaryValue, _selectedRow[1].ToString(), structArr);
                            _dropDownPage.AllowsFillInValue = _selectedRow[8].ToString().Split('|')[1].Equals("FillIn");
                            _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _dropDownPage }, new System.Drawing.Size(350, 70), false);
                        }
                        else
                        {
                            _choicePage = new Choice(_controlHost, _primaryValue, _selectedRow[1].ToString(), structArr);
                            _choicePage.AllowsFillInValue = _selectedRow[8].ToString().Split('|')[1].Equals("FillIn");
                            _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _choicePage }, new System.Drawing.Size(350, 140), false);
                            _choicePage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        }
                        break;

                    case "MULTICHOICE":
                        structArr = _selectedRow[6].ToString().Split('|');

                        _choicePage = new Choice(_controlHost, _primaryValue, _selectedRow[1].ToString(), structArr);
                        _choicePage.AllowsFillInValue = _selectedRow[8].ToString().Split('|')[1].Equals("FillIn");
                        _choicePage.IsMultiChoice = true;
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _choicePage }, new System.Drawing.Size(350, 140), false);
                        _choicePage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        break;

                    case "YESNO":
                        _dropDownPage = new DropDown(_controlHost, _primaryValue, _selectedRow[1].ToString(), new string[] { Resource.labelYes, Resource.labelNo });
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _dropDownPage }, new System.Drawing.Size(350, 70), false);

                        break;

                    default:

                        bool isReadOnly = false;

                        // In update mode, a field that is not required opens read-only in the
                        // single-line page.
                        if (!_selectedRow[3].Equals(Resource.labelYes) && IsUpdateAction)
                        {
                            isReadOnly = true;
                        }

                        _singleTextBoxPage = new SingleTextBox(_controlHost, _primaryValue, _selectedRow[1].ToString(), false, true, false, null, _selectedRow[2].ToString(), isReadOnly);
                        _modal = _controlHost.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
                        _singleTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
                        break;
                }
            }

            // Applies the workflow-context option to the page held in _singleTextBoxPage, which is
            // the last single-line page created by either dialog method.
            if (_singleTextBoxPage != null)
            {
                _singleTextBoxPage.AllowWorkflowContextFields = AllowWorkflowContextFields;
            }

            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.ShowButton(ModalWindowButtonTypes.Cancel);
            _modal.SetTitle(SPSharedResources.DialogHeading);
            _modal.WindowClosed += new EventHandler(modal_WindowClosed);
            _modal.Show();
        }

        /// <summary>
        /// Stores a dialog result. The Value cell gets a flattened copy when the result has line
        /// breaks, and a plain copy otherwise. _valueSet gets an unflattened copy, so the line
        /// breaks reach GenerateXMLValue. Ticking column 0 marks the row for update. This relies on
        /// Show having created _valueSet.
        /// </summary>
        private void SetSuppliedValue(K2Field suppliedValue)
        {
            if (suppliedValue.DesignTimeValue.Contains("\r\n"))
            {
                _selectedRow[4] = GetFormattedMultilineValue(suppliedValue);
            }
            else
            {
                _selectedRow[4] = suppliedValue.Clone<K2Field>();
            }


            if (GetListItemValueField(_selectedRow[1].ToString()) == null)
            {
                SPMetaDataField tmpField = new SPMetaDataField(_parentObj);
                tmpField.FieldTitle = _selectedRow[1].ToString();
                tmpField.FieldK2Field = suppliedValue.Clone<K2Field>();
                _valueSet.Add(tmpField);
            }
            else
            {
                GetListItemValueField(_selectedRow[1].ToString()).FieldK2Field = suppliedValue.Clone<K2Field>();
            }

            _selectedRow[0] = true;

        }

        private void SetSuppliedValue(String suppliedValue)
        {
            _tmpK2Field.Parts.Clear();
            _tmpK2Field.Parts.Add(new ValueTypePart(suppliedValue));
            _selectedRow[4] = _tmpK2Field.Clone<K2Field>();
            _valueSet[_selectedRow[1].ToString()].FieldK2Field = _tmpK2Field.Clone<K2Field>();
        }

        /// <summary>
        /// Looks up the stored value for a row title; returns null when Show has not run or the
        /// title has no entry.
        /// </summary>
        private SPMetaDataField GetListItemValueField(String itemTitle)
        {
            SPMetaDataField tmpField;
            if (_valueSet != null)
            {
                tmpField = ((SPMetaData)_valueSet)[itemTitle];
                if (tmpField != null)
                {
                    return tmpField;
                }
            }

            return null;
        }

        /// <summary>
        /// Validates in up to three passes and returns true when none failed. Only rows whose
        /// container exists and is visible are checked, so rows that are hidden, or whose container
        /// has not been generated, are skipped.
        /// </summary>
        private bool IsControlValid()
        {
            ListViewItem tmpLvItem = null;
            bool hasError = false;

            _parentWizardPage.HideK2Error(_listview);

            // Pass one: every visible required row must have a non-empty value. The first miss
            // shows the supply-fields error and stops the pass.
            if (_validateRequiredFields)
            {
                for (int i = 0; i < _listview.Items.Count; i++)
                {
                    tmpLvItem = (ListViewItem)_listview.ItemContainerGenerator.ContainerFromItem(_listview.Items[i]);
                    
                    if (tmpLvItem != null)
                    {
                        if (tmpLvItem.Visibility.Equals(Visibility.Visible))
                        {
                            DataRowView row = (DataRowView)_listview.Items[i];
                            if (row[3].ToString().ToUpper().Equals("YES"))
                            {
                                if (!(row[4] is K2Field) || (row[4] as K2Field).Parts.Count.Equals(0))
                                {
                                    _parentWizardPage.ShowK2Error(_listview, SPSharedResources.errorSupplyFields);
                                    hasError = true;
                                    break;
                                }
                                else
                                {
                                    _parentWizardPage.HideK2Error(_listview);
                                }
                            }
                        }
                    }
                }
            }

            // Pass two, update mode: a visible required row with Update ticked must have a value.
            if (IsUpdateAction)
            {
                for (int i = 0; i < _listview.Items.Count; i++)
                {
                    tmpLvItem = (ListViewItem)_listview.ItemContainerGenerator.ContainerFromItem(_listview.Items[i]);
                    // This loop and the two below skip rows whose container has not been generated,
                    // like the required-field loop above.
                    if (tmpLvItem != null && tmpLvItem.Visibility.Equals(Visibility.Visible))
                    {
                        DataRowView row = (DataRowView)_listview.Items[i];
                        if (row[3].ToString().ToUpper().Equals("YES"))
                        {
                            if ((bool)row[0])
                            {
                                if (!(row[4] is K2Field) || (row[4] as K2Field).Parts.Count.Equals(0))
                                {
                                    _parentWizardPage.ShowK2Error(_listview, SPSharedResources.errorSupplyFields);
                                    hasError = true;
                                    break;
                                }
                            }
                            _parentWizardPage.HideK2Error(_listview);
                        }
                    }
                }
            }

            // Pass three, load or update mode: the check starts as failed. A visible row with a
            // value (load) or with Update ticked (update) clears it, and having no visible rows
            // also passes. Example: load mode with three visible rows and no values shows the
            // require-one-value error and returns false.
            if (!hasError)
            {
                if (IsLoadAction || IsUpdateAction)
                {
                    int visibleItems = 0;
                    hasError = true;

                    if (IsLoadAction)
                    {
                        for (int i = 0; i < _listview.Items.Count; i++)
                        {
                            DataRowView row = (DataRowView)_listview.Items[i];
                            tmpLvItem = (ListViewItem)_listview.ItemContainerGenerator.ContainerFromItem(_listview.Items[i]);
                            if (tmpLvItem != null && tmpLvItem.Visibility.Equals(Visibility.Visible))
                            {
                                visibleItems++;
                                if (row[4] is K2Field)
                                {
                                    if (!(row[4] as K2Field).Parts.Count.Equals(0) && !hasError.Equals(false))
                                    {
                                        hasError = false;
                                    }
                                }
                            }
                        }
                    }

                    if(IsUpdateAction)
                    {
                        for (int i = 0; i < _listview.Items.Count; i++)
                        {
                            DataRowView row = (DataRowView)_listview.Items[i];
                            tmpLvItem = (ListViewItem)_listview.ItemContainerGenerator.ContainerFromItem(_listview.Items[i]);
                            if (tmpLvItem != null && tmpLvItem.Visibility.Equals(Visibility.Visible))
                            {
                                visibleItems++;
                                if ((bool)row[0])
                                {
                                    hasError = false;
                                }
                            }
                        }
                    }

                    if (visibleItems.Equals(0))
                    {
                        hasError = false;
                    }

                    if (hasError)
                    {
                        if (IsUpdateAction)
                        {
                            _parentWizardPage.ShowK2Error(_listview, SPSharedResources.errorUpdateOneValue);
                        }
                        else
                        {
                            _parentWizardPage.ShowK2Error(_listview, SPSharedResources.errorRequireOneValue);
                        }
                    }
                    else
                    {
                        _parentWizardPage.HideK2Error(_listview);
                    }
                }
               
            }
            
            return !(hasError);
        }

        /// <summary>
        /// Points every row at its own node of the mapped XML field, using the XPath
        /// MetaData/Items/Item/ plus the internal name; internal name Title gives
        /// MetaData/Items/Item/Title. The cloned value goes into _valueSet, the same object goes
        /// into the Value cell, and each row's Update flag is ticked.
        /// </summary>
        private void AssignProcessFieldToValueSet(String xmlFieldName, String xmlFieldScope)
        {
            SPMetaDataField tmpField = null;
            SPMetaDataField defaultField = null;

            foreach (DataRowView row in _listview.Items)
            {
                tmpField = GetListItemValueField(row[1].ToString());

                if (tmpField == null)
                {
                    defaultField = new SPMetaDataField(_parentObj);
                    defaultField.FieldTitle = row[1].ToString();

                    _tmpK2Field.Parts.Clear();
                    _tmpK2Field.Parts.Add(new XmlFieldPart(xmlFieldScope, xmlFieldName, "MetaData/Items/Item/" + row[5].ToString()));
                    defaultField.FieldK2Field = _tmpK2Field.Clone<K2Field>();
                    _valueSet.Add(defaultField);

                    row[4] = defaultField.FieldK2Field;
                }
                else
                {
                    _tmpK2Field.Parts.Clear();
                    _tmpK2Field.Parts.Add(new XmlFieldPart(xmlFieldScope, xmlFieldName, "MetaData/Items/Item/" + row[5].ToString()));
                    tmpField.FieldK2Field = _tmpK2Field.Clone<K2Field>();
                    row[4] = tmpField.FieldK2Field;
                }

                row[0] = true;
            }
        }

        /// <summary>
        /// More than one row counts as valid. A single row is rejected, and the selection cleared,
        /// when its first cell equals the no-results label. Items[0] is read, so callers call this
        /// only when a row is selected.
        /// </summary>
        private bool ContainsValidItems()
        {
            if (_listview.Items.Count > 1){
                //obviously there is more than one item in the grid so return true
                return true;
            }else {
                DataRowView rowView = (DataRowView)_listview.Items[0];
                  
                if (rowView[0].ToString().Equals(SPSharedResources.labelNoResults))
                {
                    _listview.SelectedItems.Clear();
                    return false;
                }
            
                return true;
            }     
        }

        private void SetListViewSorting()
        {
            this._listview.Items.SortDescriptions.Clear();

            this._listview.Items.SortDescriptions.Add(new SortDescription(_sortColumnName, _sortDirection));

            this._listview.Items.Refresh();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the view. It rebuilds the columns for the current mode, sets the menu labels for
        /// load or set, parses inputValueSet into _valueSet, sorts metaDataFields by title, fills
        /// the rows and then empties _valueSet. Mode and display properties must be set before
        /// calling it.
        /// </summary>
        public void Show(K2SPField[] metaDataFields, K2Field inputValueSet)
        {
            InitListView(false);
            _singleValueK2MenuItem.Header = IsLoadAction ? Resource.ribbonItemSingleValue_GetAction : Resource.ribbonItemSingleValue_SetAction;
            _mapAll.Header = IsLoadAction ? Resource.ribbonItemMapFields_GetAction : Resource.ribbonItemMapFields_SetAction;
            _createProcess.Header = IsLoadAction ? Resource.ribbonItemCreateProcessField_GetAction : Resource.ribbonItemCreateProcessField_SetAction;
            _createActivity.Header = IsLoadAction ? Resource.ribbonItemCreateActivityField_GetAction : Resource.ribbonItemCreateActivityField_SetAction;

            BuildMetaDataValuesObj(inputValueSet);
            // Sorts the caller's array in place, using culture-aware comparison of the titles.
            Array.Sort<K2SPField>(metaDataFields, delegate(K2SPField field1, K2SPField field2)
            {
                return field1.Title.CompareTo(field2.Title);
            });
            SetGridItems(metaDataFields, ShowReadOnlyFields);
            HasExecuted = true;
            // Row values now live in column 4; emptying _valueSet leaves it holding only later
            // edits and the entries GenerateXMLValue adds.
            _valueSet.Clear();
        }

        /// <summary>
        /// Removes every row and shows the empty message; the constructor calls it so a new control
        /// starts empty.
        /// </summary>
        public void ClearItems()
        {
            _listview.ClearRows();
            ShowEmptyMessage();
        }

        public void ShowError(string error)
        {
            _parentWizardPage.ShowK2Error(_listview, error);
        }

        public void HideError()
        {
            _parentWizardPage.HideK2Error(_listview);
        }

        #endregion

        /// <summary>
        /// Shows the custom message when one is set, else the default no-results label; Loaded
        /// hides the message again when rows exist.
        /// </summary>
        private void ShowEmptyMessage()
        {
            if (string.IsNullOrEmpty(_customEmptyMessage))
            {
                _tbEmptyMessage.Text = SPSharedResources.labelNoResults;
            }
            else
            {
                _tbEmptyMessage.Text = _customEmptyMessage;
            }

            _tbEmptyMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Walks the visual tree below the list view depth-first with an explicit stack. It returns
        /// the ActualHeight of the first column header bound to a column, skipping headers whose
        /// Column is null, and returns 0 when no such header is found.
        /// </summary>
        private double FindColumnHeaderHeight(ListView view)
        {
            var stack = new Stack<DependencyObject>();
            stack.Push(view);

            do
            {
                DependencyObject current = stack.Pop();

                for (int i = 0, count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current); i < count; ++i)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);

                    if (child is GridViewColumnHeader)
                    {
                        var header = (GridViewColumnHeader)child;
                        if (header.Column != null)
                        {
                            return header.ActualHeight;
                        }
                    }

                    if (System.Windows.Media.VisualTreeHelper.GetChildrenCount(child) > 0)
                    {
                        stack.Push(child);
                    }
                }
            }
            while (stack.Count > 0);

            return 0;
        }

        /// <summary>
        /// Makes a one-line display copy. Each run of parts that are exactly \r\n becomes a single
        /// ', ' when the part before it is non-empty, and a trailing ', ' is removed. Example: A,
        /// \r\n, \r\n, B, \r\n gives A, ', ', B, which shows as 'A, B'. Line breaks inside a part's
        /// text are left as they are. A clone is returned because the scratch field is reused.
        /// </summary>
        private K2Field GetFormattedMultilineValue(K2Field suppliedValue)
        {
            _tmpK2Field.Parts.Clear();
            bool hasNewLine = false;

            for (int i = 0; i < suppliedValue.Parts.Count; i++)
            {
                if (suppliedValue.Parts[i].DesignTimeValue.Equals("\r\n"))
                {
                    if (!hasNewLine && i > 0 && !suppliedValue.Parts[i - 1].DesignTimeValue.Equals(""))
                    {
                        _tmpK2Field.Parts.Add(new ValueTypePart(", "));
                        hasNewLine = true;
                    }
                }
                else
                {
                    _tmpK2Field.Parts.Add(suppliedValue.Parts[i]);
                    hasNewLine = false;
                }
            }

            if (_tmpK2Field.Parts.Count > 0 && _tmpK2Field.Parts[_tmpK2Field.Parts.Count - 1].DesignTimeValue.Equals(", "))
            {
                _tmpK2Field.Parts.RemoveAt(_tmpK2Field.Parts.Count - 1);
            }

            return _tmpK2Field.Clone<K2Field>();
        }

        #region Dispose

        /// <summary>
        /// Disposes once; later calls return at once. Afterwards the list view and other references
        /// are null, so the control cannot be used again.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, it detaches the handlers on the control, list view, ribbon and menu
        /// items and the current modal. It then drops references and disposes the K2Field values,
        /// ribbon items, dialog pages and menu items, clearing _valueSet before disposing it. The
        /// content type passed in through SelectedContentType is disposed too, so the caller must
        /// not use it afterwards. With false it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Loaded -= new RoutedEventHandler(SharePointMetaDataView_Loaded);
                if (_modal != null)
                {
                    _modal.WindowClosed -= new EventHandler(modal_WindowClosed);
                }
                if (_clearAllValuesRibbonItem != null)
                {
                    _clearAllValuesRibbonItem.Click -= new RoutedEventHandler(clearAllValues_Click);
                }
                if (_modal != null)
                {
                    _modal.WindowClosed -= new EventHandler(modal_WindowClosed);
                }
                if (_clearSelValueRibbonItem != null)
                {
                    _clearSelValueRibbonItem.Click -= new RoutedEventHandler(clearSelValue_Click);
                }
                if (_createActivity != null)
                {
                    _createActivity.Click -= new RoutedEventHandler(createActivity_Click);
                }
                if (_mapAll != null)
                {
                    _mapAll.Click -= new RoutedEventHandler(mapAll_Click);
                }
                if (_singleValueK2MenuItem != null)
                {
                    _singleValueK2MenuItem.Click -= new RoutedEventHandler(assValue_Click);
                }
                if (_assValue != null)
                {
                    _assValue.Click -= new RoutedEventHandler(assValue_Click);
                }
                if (_listview != null)
                {
                    _listview.SelectionChanged -= new SelectionChangedEventHandler(listview_SelectionChanged);
                    _listview.MouseDoubleClick -= new MouseButtonEventHandler(listview_MouseDoubleClick);
                }
                if (_createProcess != null)
                {
                    _createProcess.Click -= new RoutedEventHandler(createProcess_Click);
                }

                _modal = null;
                _listview = null;
                _parentObj = null;
                _parentWizardPage = null;
                _ribbon = null;
                _mappedK2Field = null;
                if (_tmpK2Field != null)
                {
                    _tmpK2Field.Dispose();
                    _tmpK2Field = null;
                }
                if (_primaryValue != null)
                {
                    _primaryValue.Dispose();
                    _primaryValue = null;
                }
                if (_selectedContentType != null)
                {
                    _selectedContentType.Dispose();
                    _selectedContentType = null;
                }
                if (_xmlField != null)
                {
                    _xmlField.Dispose();
                    _xmlField = null;
                }
                if (_assValue != null)
                {
                    _assValue.Dispose();
                    _assValue = null;
                }
                if (_clearAllValuesRibbonItem != null)
                {
                    _clearAllValuesRibbonItem.Dispose();
                    _clearAllValuesRibbonItem = null;
                }
                if (_clearSelValueRibbonItem != null)
                {
                    _clearSelValueRibbonItem.Dispose();
                    _clearSelValueRibbonItem = null;
                }
                if (_valueSet != null)
                {
                    _valueSet.Clear();
                    _valueSet.Dispose();
                    _valueSet = null;
                }
                _controlHost = null;
                _activity = null;
                _process = null;
                _selectedRow = null;
                if (_singleTextBoxPage != null)
                {
                    _singleTextBoxPage.Dispose();
                    _singleTextBoxPage = null;
                }
                if (_multiLineTextBoxPage != null)
                {
                    _multiLineTextBoxPage.Dispose();
                    _multiLineTextBoxPage = null;
                }
                if (_dateSelectorPage != null)
                {
                    _dateSelectorPage.Dispose();
                    _dateSelectorPage = null;
                }
                if (_hyperLinkPage != null)
                {
                    _hyperLinkPage.Dispose();
                    _hyperLinkPage = null;
                }
                if (_choicePage != null)
                {
                    _choicePage.Dispose();
                    _choicePage = null;
                }
                if (_dropDownPage != null)
                {
                    _dropDownPage.Dispose();
                    _dropDownPage = null;
                }
                if (_singleValueK2MenuItem != null)
                {
                    _singleValueK2MenuItem.Dispose();
                    _singleValueK2MenuItem = null;
                }
                if (_mapAll != null)
                {
                    _mapAll.Dispose();
                    _mapAll = null;
                }
                if (_createProcess != null)
                {
                    _createProcess.Dispose();
                    _createProcess = null;
                }
                if (_createActivity != null)
                {
                    _createActivity.Dispose();
                    _createActivity = null;
                }

            }
        }

        /// <summary>
        /// True once Dispose or the finalizer has run.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
