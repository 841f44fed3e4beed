/*
 * Edits a SmartObject method filter as an ordered list of rows, where each row has a left value,
 * an operation and a right value, and joins the previous row by And or Or; ranges of rows can be
 * nested into groups. Activate loads the available properties, the stored rows and the group tree
 * from SmartFormat. The ribbon buttons and list events then change the shared _filters collection
 * and _groupContainer, and the group lines are redrawn as adorners. Validate checks each row,
 * Deactivate writes rows and groups back to Filters and Groups, and GetFilter renders the rows as
 * a K2Field of nested tag text. Dispose unhooks the ribbon items and disposes the combo box
 * wrappers that were registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.SmartFormat.Filters;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    /// <summary>
    /// Interaction logic for FilterView.xaml
    /// </summary>
    public partial class FilterView : Grid, IDisposable
    {
        #region Private Class

        /// <summary>
        /// Pairs a group with its depth in the group tree so DrawGroupAdorners can indent the lines
        /// of nested groups differently.
        /// </summary>
        private class LevelGroup
        {
            public LevelGroup() { }
            public LevelGroup(int level, Group group)
            {
                this.Level = level;
                this.Group = group;
            }

            public int Level
            {
                get;
                set;
            }
            public Group Group
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Orders level groups by descending Level, so deeper groups come first after sorting.
        /// </summary>
        private class LevelGroupComparer : IComparer<LevelGroup>
        {
            #region IComparer<LevelGroup> Members

            /// <summary>
            /// Returns 1 when x is shallower, so x sorts after y. For example, levels 0, 2 and 1
            /// sort to 2, 1, 0.
            /// </summary>
            public int Compare(LevelGroup x, LevelGroup y)
            {
                if (x.Level < y.Level) return 1;
                if (x.Level > y.Level) return -1;
                return 0;
            }

            #endregion
        }

       
        #endregion

        #region Private Variables

        /// <summary>
        /// The rows shown in lvwFilter. It is bound once as DataContext and is only ever changed in
        /// place, so the binding stays valid.
        /// </summary>
        private ObservableCollection<FilterItem> _filters;
        /// <summary>
        /// Display strings for the operation combo box. The same list instance is handed to every
        /// FilterItem, and OperationConverter maps the selected string back to a FilterOperation.
        /// </summary>
        private List<string> _operations;
        /// <summary>
        /// Properties offered in the left-value field pickers. This is filled once by Activate and
        /// copied into each combo box wrapper when it loads.
        /// </summary>
        private ObservableCollection<SmartObjectPropertyFieldPart> _properties;
        /// <summary>
        /// Display strings for the And/Or choice, shared by every FilterItem.
        /// </summary>
        private List<string> _logic;

        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _add;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _insert;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _remove;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _moveUp;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _moveDown;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _group;
        private SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem _ungroup;

        /// <summary>
        /// Adorners currently drawn on AdornerContent, kept so that each redraw can remove the
        /// previous lines first.
        /// </summary>
        private List<GroupLineAdorner> _groupAdorners;
        /// <summary>
        /// Holds the group tree (its Group root) over row indexes. It is told about inserts and
        /// removals so group ranges can track row positions.
        /// </summary>
        private GroupContainer _groupContainer;
        private bool _isDisposed;

        /// <summary>
        /// Combo box wrappers seen by ComboBox_Loaded, kept so Dispose can dispose each one.
        /// </summary>
        private List<K2ComboBoxWrapper> _wrappers;

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeRibbons adds to the Ribbon element, so it runs after InitializeComponent has
        /// built the XAML content.
        /// </summary>
        public FilterView()
        {
            InitializeComponent();

            InitializeRibbons();

            _filters = new ObservableCollection<FilterItem>();
            // Binding the list view to _filters means each add, insert, move or remove on the
            // collection shows up as rows.
            lvwFilter.DataContext = _filters;

            #region Properties/Operations/Logic 
          _properties = new ObservableCollection<SmartObjectPropertyFieldPart>();

            _operations = new List<string>();
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterEquals);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterGreaterThan);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterLessThan);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterNotEquals);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterStartsWith);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterEndsWith);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterContains);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterIsNull);
            _operations.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterIsNotNull);

            // Only two joins are offered; the first row never has one (see RefreshItems).
            _logic = new List<string>();
            _logic.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterAnd);
            _logic.Add(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterOr);
            #endregion

            _groupAdorners = new List<GroupLineAdorner>();
            _groupContainer = new GroupContainer();

            _wrappers = new List<K2ComboBoxWrapper>();
        }

        /// <summary>
        /// Sets the source that Activate reads properties and stored filters from, and that
        /// Deactivate feeds through Filters and Groups.
        /// </summary>
        public FilterView(ISmartFormat smartFormat)
            : this()
        {
            this.SmartFormat = smartFormat;

            _groupAdorners = new List<GroupLineAdorner>();
        }

        /// <summary>
        /// Every new row gets the shared operation and logic lists plus the current ParentWindow
        /// and Context. Rows created before those properties are set carry whatever values they
        /// held at that moment.
        /// </summary>
        private FilterItem CreateFilterItem()
        {
            FilterItem item = new FilterItem();
            item.Operations = _operations;
            item.LogicList = _logic;
            item.Window = this.ParentWindow;
            item.Context = this.Context;

            return item;
        }

        #endregion

        #region Ribbon Methods

        /// <summary>
        /// Creates the ribbon buttons in display order. Only Add starts enabled;
        /// RefreshRibbonStates enables the others based on the selection.
        /// </summary>
        private void InitializeRibbons()
        {
            _add = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
            _add.SetContent("Add", SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.AssignImage, System.Drawing.Imaging.ImageFormat.Png);
            _add.Click += new RoutedEventHandler(Add_Click);
            Ribbon.Items.Add(_add);

            _insert = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
            _insert.IsEnabled = false;
            _insert.SetContent("Insert", SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.Insert16, System.Drawing.Imaging.ImageFormat.Png);
            _insert.Click += new RoutedEventHandler(Insert_Click);
            Ribbon.Items.Add(_insert);

            _remove = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
            _remove.IsEnabled = false;
            _remove.SetContent("Remove", SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.ClearImage, System.Drawing.Imaging.ImageFormat.Png);
            _remove.Click += new RoutedEventHandler(Remove_Click);
            Ribbon.Items.Add(_remove);

            Ribbon.Items.Add(new SourceCode.Workflow.WizardFramework.Controls.K2RibbonSeperator());

            _group = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
            _group.SetContent("Group", SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.Group16, System.Drawing.Imaging.ImageFormat.Png);
            _group.IsEnabled = false;
            _group.Click += new RoutedEventHandler(Group_Click);
            Ribbon.Items.Add(_group);

            _ungroup = new SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem();
            _ungroup.SetContent("UnGroup", SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.UnGroup16, System.Drawing.Imaging.ImageFormat.Png);
            _ungroup.IsEnabled = false;
            _ungroup.Click += new RoutedEventHandler(Ungroup_Click);
            Ribbon.Items.Add(_ungroup);
        }

        /// <summary>
        /// Resets all selection-dependent buttons and then re-enables them. None selected enables
        /// nothing, one selected enables Remove and Insert, and two or more enable Remove and ask
        /// the group container whether Group and UnGroup apply.
        /// </summary>
        private void RefreshRibbonStates()
        {
            _remove.IsEnabled = false;
            _insert.IsEnabled = false;
            _group.IsEnabled = false;
            _ungroup.IsEnabled = false;

            if (lvwFilter.SelectedItems.Count == 0)
            {
                _remove.IsEnabled = false;
                _insert.IsEnabled = false;
            }
            else if (lvwFilter.SelectedItems.Count == 1)
            {
                _remove.IsEnabled = true;
                _insert.IsEnabled = true;

            }
            else
            {
                _remove.IsEnabled = true;
                _insert.IsEnabled = false;

                // Grouping is only considered for multi-row selections, so a single row can never
                // be grouped or ungrouped from the ribbon.
                CheckGroupStatus();
                CheckUnGroupStatus();
            }
        }

        /// <summary>
        /// Removes every selected row and then renumbers the logic through RefreshItems. Removal
        /// does not redraw adorners, so callers that need the lines updated call DrawGroupAdorners
        /// afterwards.
        /// </summary>
        private void RemoveSelectedItems()
        {
            if (lvwFilter.SelectedItems.Count > 0)
            {
                // Copying the selection first is needed because removing rows from _filters
                // changes lvwFilter.SelectedItems while it is being iterated.
                List<FilterItem> items = new List<FilterItem>(lvwFilter.SelectedItems.Cast<FilterItem>());
                foreach (FilterItem item in items)
                {
                    // The container is notified before the row leaves _filters, so it can still
                    // find the row's position when it adjusts group ranges.
                    _groupContainer.ItemRemoved(_filters, item);
                    _filters.Remove(item);
                }
                RefreshItems();
            }
        }

        /// <summary>
        /// Enables Group when the container reports that the selected rows can form a group within
        /// the current row order.
        /// </summary>
        private void CheckGroupStatus()
        {
            List<FilterItem> items = new List<FilterItem>();
            foreach (FilterItem item in lvwFilter.SelectedItems)
            {
                items.Add(item);
            }
            _group.IsEnabled = _groupContainer.CanGroup(_filters, items);
        }

        /// <summary>
        /// Enables UnGroup when the container reports that the selected rows match a group that can
        /// be removed.
        /// </summary>
        private void CheckUnGroupStatus()
        {
            List<FilterItem> items = new List<FilterItem>();
            foreach (FilterItem item in lvwFilter.SelectedItems)
            {
                items.Add(item);
            }
            _ungroup.IsEnabled = _groupContainer.CanUnGroup(_filters, items);
        }

        /// <summary>
        /// Redraws one vertical line per group. Nothing happens if AdornerContent has no adorner
        /// layer yet, which is why AdornerContent_Loaded calls this again.
        /// </summary>
        private void DrawGroupAdorners()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornerContent);
            if (layer != null)
            {
                //Clean
                foreach (GroupLineAdorner adorner in _groupAdorners)
                {
                    layer.Remove(adorner);
                }
                //Create
                _groupAdorners.Clear();

                List<LevelGroup> groups = new List<LevelGroup>();

                // Flattens the tree from the root in pre-order, with the root at level 0 and each
                // child one level deeper.
                groups = GetLevelGroups(_groupContainer.Group, 0);

                // A top-level child with no filters and both ends at -1 is an empty container
                // built from stored group data (see CreateGroupContainerTree). When one exists,
                // the list is rebuilt from that child at level 0 instead of from the root.
                foreach (Group g in _groupContainer.Group.Groups)
                {
                    if (g.FilterCount == 0 && g.Start == -1 && g.End == -1)
                    {
                        groups = GetLevelGroups(g, 0);
                    }
                }

                //Remove 
                for (int i = 0; i < groups.Count; i++)
                {
                    // Groups with Start -1 have no row range, so they get no line. The index steps
                    // back after each removal so the element that shifts into slot i is still
                    // checked.
                    if (groups[i].Group.Start == -1)
                    {
                        groups.Remove(groups[i]);
                        i--;
                    }
                }

                // Drawing deepest groups first puts them at the rightmost offset, and each
                // shallower level then moves left.
                groups.Sort(new LevelGroupComparer());

                // Horizontal position of the line. It starts at 26 and drops by 6 every time the
                // level changes in the sorted list, so levels 2, 1, 0 are drawn at 26, 20 and 14.
                double offset = 26;
                int prevLevel = -1;
                foreach (LevelGroup item in groups)
                {
                    if (prevLevel == -1)
                    {
                        prevLevel = item.Level;
                    }
                    else
                    {
                        if (prevLevel != item.Level)
                        {
                            offset -= 6;
                        }
                        prevLevel = item.Level;
                    }
                    GroupLineAdorner adorner = new GroupLineAdorner(this.AdornerContent);
                    adorner.Height = (item.Group.End - item.Group.Start) * 28;
                    // The vertical position leaves 32 units above the first row. For Start 1 the
                    // line begins at 32 + 28 = 60.
                    adorner.SetOffset(offset, 32 + (item.Group.Start * 28));
                    _groupAdorners.Add(adorner);
                    layer.Add(adorner);
                }
            }
        }

        /// <summary>
        /// The adorner layer only exists once the element is loaded, so the first drawing of groups
        /// loaded by Activate happens here.
        /// </summary>
        void AdornerContent_Loaded(object sender, RoutedEventArgs e)
        {
            DrawGroupAdorners();
        }

        #endregion

        #region Filter View

        #region Fields

        #endregion

        #region Methods

        /// <summary>
        /// Registers each loaded wrapper once for disposal. A wrapper's property list is filled
        /// only while it has no fields, so reloading a row's template does not add duplicates.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            K2ComboBoxWrapper cmb = (K2ComboBoxWrapper)sender;

            if(!_wrappers.Contains(cmb))
                _wrappers.Add(cmb);

            if (cmb.FieldCount == 0)
            {
                foreach (var prop in _properties)
                {
                    cmb.AddField(prop);
                }
            }
        }

        /// <summary>
        /// Finds the row behind an operation combo box through its visual parent ContentPresenter
        /// and stores the chosen operation on that row; anything that does not match this shape is
        /// ignored.
        /// </summary>
        private void cboOperations_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox cbo = (ComboBox)sender;
                if (cbo.SelectedItem != null)
                {
                    string s = cbo.SelectedItem as string;
                    if (!string.IsNullOrEmpty(s))
                    {
                        DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(cbo);
                        if (parent is ContentPresenter)
                        {
                            if (((ContentPresenter)parent).Content is FilterItem)
                            {
                                FilterItem item = (FilterItem)((ContentPresenter)parent).Content;

                                if (cbo.SelectedItem is string)
                                {
                                    item.Operation = OperationConverter.ConvertStringToOperation((string)cbo.SelectedItem);
                                    // IsNull and NotIsNull take no right value, so any right value
                                    // already entered is replaced by an empty field.
                                    if (item.Operation == FilterOperation.IsNull || item.Operation == FilterOperation.NotIsNull)
                                    {
                                        item.Right = new K2Field();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a row at the end. Every row after the first starts joined by And, while the
        /// first row keeps a null logic.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            FilterItem item = CreateFilterItem();
            if (_filters.Count >= 1)
            {
                item.Logic = FilterOperator.And;
            }
            _filters.Add(item);
        }

        /// <summary>
        /// Inserts a new row above the selected row. That row and all rows below it shift down by
        /// one.
        /// </summary>
        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            if (lvwFilter.SelectedItem != null)
            {
                FilterItem item = CreateFilterItem();
                // Inserting at index 0 makes the new row the first row, so it gets no logic.
                // RefreshItems then gives the old first row an And.
                if (lvwFilter.SelectedIndex > 0)
                {
                    item.Logic = FilterOperator.And;
                }
                // Called before the collection changes, with the index the new row will take, so
                // the container can shift group ranges at or after that position.
                _groupContainer.ItemInserted(_filters, item, lvwFilter.SelectedIndex);
                _filters.Insert(lvwFilter.SelectedIndex, item);
                // Normalises the logic of all rows and rebuilds the list before the group lines
                // are redrawn at their shifted positions.
                RefreshItems();
                DrawGroupAdorners();
            }
        }

        /// <summary>
        /// Shared by the Remove button. After removal the ribbon reflects the new selection and the
        /// group lines are redrawn.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedItems();
            RefreshRibbonStates();
            RefreshItems();
            DrawGroupAdorners();
        }

        /// <summary>
        /// Swaps the selected row with the one below it; the last row stays where it is. Group
        /// ranges are not touched, because ranges are by index.
        /// </summary>
        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (lvwFilter.SelectedItem != null)
            {
                int index = _filters.IndexOf(lvwFilter.SelectedItem as FilterItem);
                if (index < _filters.Count - 1)
                {
                    _filters.Move(index, index + 1);
                    RefreshRibbonStates();
                    RefreshItems();
                    // RefreshItems clears and re-adds every row, which drops the selection, so the
                    // moved row is selected again at its new index.
                    lvwFilter.SelectedIndex = index + 1;
                }
            }
        }

        /// <summary>
        /// Swaps the selected row with the one above it; the first row stays where it is.
        /// RefreshItems fixes the logic if the row becomes or stops being first.
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (lvwFilter.SelectedItem != null)
            {
                int index = _filters.IndexOf(lvwFilter.SelectedItem as FilterItem);
                if (index > 0)
                {
                    _filters.Move(index, index - 1);
                    RefreshRibbonStates();
                    RefreshItems();
                    lvwFilter.SelectedIndex = index - 1;
                }

            }
        }

        /// <summary>
        /// Removes the group that matches the selected rows and redraws the lines. It needs at
        /// least two selected rows, the same rule RefreshRibbonStates uses.
        /// </summary>
        private void Ungroup_Click(object sender, RoutedEventArgs e)
        {
            if (lvwFilter.SelectedItems.Count > 1)
            {
                List<FilterItem> items = new List<FilterItem>();
                foreach (FilterItem item in lvwFilter.SelectedItems)
                {
                    items.Add(item);
                }
                _groupContainer.UnGroupFilters(_filters, items);
                RefreshRibbonStates();
                DrawGroupAdorners();
            }
        }

        /// <summary>
        /// Creates a group over the selected rows and redraws the lines, which is only allowed with
        /// two or more rows selected.
        /// </summary>
        private void Group_Click(object sender, RoutedEventArgs e)
        {
            if (lvwFilter.SelectedItems.Count > 1)
            {
                List<FilterItem> items = new List<FilterItem>();
                foreach (FilterItem item in lvwFilter.SelectedItems)
                {
                    items.Add(item);
                }
                _groupContainer.GroupFilters(_filters, items);
                RefreshRibbonStates();
                DrawGroupAdorners();
            }
        }

        #endregion Methods

        #endregion

        #region Filter ListView Event Methods

        private void lvwFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshRibbonStates();
        }

        /// <summary>
        /// Keeps the rule that only the first row has a null logic: it clears the first row's logic
        /// and gives any later row without one an And. It then clears and re-adds every row into
        /// the same collection so the bound list rebuilds its row templates.
        /// </summary>
        private void RefreshItems()
        {
            //The minute you insert a filter item with a NULL operator,
            //the whole collection will update and suddenly there is an operator
            //to reload the logics
            for (int i = 0; i < _filters.Count; i++)
            {
                FilterItem item = _filters[i];
                if (i == 0)
                {
                    item.Logic = null;
                }
                else
                {
                    if (item.Logic == null)
                    {
                        item.Logic = FilterOperator.And;
                    }
                }
            }

            List<FilterItem> _list = new List<FilterItem>(_filters);
            _filters.Clear();
            foreach (FilterItem item in _list)
            {
                _filters.Add(item);
            }
        }


        /// <summary>
        /// The Delete key removes the selected rows through the same path as the Remove button, but
        /// without the ribbon refresh and adorner redraw that Remove_Click adds.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);

            if (e.Key == Key.Delete)
            {
                RemoveSelectedItems();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a stored type name to PropertyType with a case-sensitive Enum.Parse. Null, empty or
        /// unparseable names fall back to PropertyType.Unknown instead of throwing.
        /// </summary>
        private PropertyType GetPropertyType(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), value);
                    return type;
                }
                catch { }
            }
            return PropertyType.Unknown;
        }

        /// <summary>
        /// Exact, case-sensitive name match against the properties already collected.
        /// </summary>
        private bool PropertyNameExists(string name)
        {
            foreach (var prop in _properties)
            {
                if (prop.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IWizardPage Implementation

        /// <summary>
        /// Safe to call repeatedly. Properties are collected only while the list is empty, and
        /// stored filters are parsed only while there are no rows, so edits made before a later
        /// activation are kept. Nothing happens when SmartFormat is null.
        /// </summary>
        public void Activate()
        {
            if (SmartFormat != null)
            {
                //Fill the properties collection
                if (_properties.Count == 0)
                {
                    // Every return property is offered, each one re-parented to the current
                    // SmartFormat, which is null when SmartFormat is not a SmartObjectFieldPart.
                    foreach (string key in SmartFormat.Properties.Returns.Keys)
                    {
                        Return ret = SmartFormat.Properties.Returns[key];
                        
                        SmartObjectPropertyFieldPart prop = new SmartObjectPropertyFieldPart();
                        prop.Name = ret.Name;
                        prop.Type = GetPropertyType(ret.Type);
                        prop.ParentPart = this.SmartFormat as SmartObjectFieldPart;

                        _properties.Add(prop);
                    }

                    foreach (string key in SmartFormat.Properties.Inputs.Keys)
                    {
                        Input input = SmartFormat.Properties.Inputs[key];

                        // Required inputs are skipped, and an input is only added when no return
                        // property already has that name, so a name found in both appears once.
                        if (!input.IsRequired && !PropertyNameExists(input.Name))
                        {
                            SmartObjectPropertyFieldPart prop = new SmartObjectPropertyFieldPart();
                            prop.Name = input.Name;
                            prop.Type = GetPropertyType(input.Type);
                            prop.ParentPart = this.SmartFormat as SmartObjectFieldPart;

                            _properties.Add(prop);
                        }
                    }

                }

                SmartObjectFieldPart soPart = this.SmartFormat as SmartObjectFieldPart;

                if (this._filters.Count == 0 && this.SmartFormat.Filter != null)
                {
                    //Parse the filters
                    for (int i = 0; i < SmartFormat.Filter.Items.Count; i++)
                    {
                        // Stored items form a flat list in which an operator item is followed by
                        // the value it joins, so an operator item here produces a row whose Logic
                        // comes from the operator and whose other fields come from the next item.
                        MethodFilterItem item = SmartFormat.Filter.Items[i];

                        if (item is FilterOperatorItem)
                        {
                            FilterOperatorItem operatorItem = (FilterOperatorItem)item;

                            FilterItem newItem = CreateFilterItem();
                            newItem.Logic = operatorItem.Operator;


                            if (i < SmartFormat.Filter.Items.Count)
                            {
                                // Moves the loop past the value item so it is not read a second
                                // time. That item must be a FilterValue, or the cast throws.
                                i++;
                                item = SmartFormat.Filter.Items[i];
                                FilterValue filterValue = (FilterValue)item;

                                // Property parts in the stored values are re-parented to the
                                // current SmartFormat before they go onto the row.
                                if (filterValue.Left != null)
                                    ParentValue(filterValue.Left);
                                if (filterValue.Right != null)
                                    ParentValue(filterValue.Right);

                                newItem.Left = filterValue.Left;
                                newItem.Operation = filterValue.Operation;
                                newItem.Right = filterValue.Right;

                                _filters.Add(newItem);
                            }
                        }
                        else if(item is FilterValue)
                        {
                            // A value with no operator before it becomes a row with no logic,
                            // which is normally the first row.
                            FilterItem newItem = CreateFilterItem();
                            FilterValue filterValue = (FilterValue)item;

                            if (filterValue.Left != null)
                                ParentValue(filterValue.Left);
                            if (filterValue.Right != null)
                                ParentValue(filterValue.Right);

                            newItem.Left = filterValue.Left;
                            newItem.Operation = filterValue.Operation;
                            newItem.Right = filterValue.Right;

                            _filters.Add(newItem);
                        }
                    }

                    // The group tree is rebuilt only when stored groups exist, and only on the
                    // same activation that loaded the rows. That way Group.UpdateFilters sees the
                    // rows already in place.
                    if (SmartFormat.Filter.Groups != null && SmartFormat.Filter.Groups.Groups.Count > 0)
                    {
                        CreateGroupContainerTree(_groupContainer.Group, SmartFormat.Filter.Groups);
                    }
                }

                // Fills in missing Parent links on the tree, both for a tree that was just rebuilt
                // and for one made in an earlier activation.
                if (_groupContainer.Group.Groups.Count > 0)
                {
                    SetGroupParent(_groupContainer.Group);
                }
            }
        }

       
        /// <summary>
        /// Sets Parent on each child that has none. When such a child has a grandchild with no
        /// Parent, it recurses with the child as the new parent, so links are filled down the tree.
        /// </summary>
        private void SetGroupParent(Group Parent)
        {
            foreach (var group in Parent.Groups)
            {
                if (group.Parent == null)
                {
                    group.Parent = Parent;
                    if (group.Groups.Count > 0)
                    {
                        foreach (var groupinner in group.Groups)
                        {
                            if (groupinner.Parent == null)
                            {
                                SetGroupParent(group);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Group built from data under the given parent and recurses into data's children,
        /// mirroring the stored tree.
        /// </summary>
        private void CreateGroupContainerTree(Group group, GroupData data)
        {

            //Meaning it has no groups
            if (data.Start == 0 && data.End == 0)
            {
                data.Start = -1;
                data.End = -1;
            }
            // By this point a range of 0 to 0 has become -1 to -1, which DrawGroupAdorners treats
            // as an empty container and does not draw.
            Group thisgroup = new Group(data.Start, data.End);
            // Lets the new group pick up the rows in its range; this depends on _filters having
            // been filled first.
            thisgroup.UpdateFilters(_filters);
            group.Groups.Add(thisgroup);

            foreach (GroupData item in data.Groups)
            {
                CreateGroupContainerTree(thisgroup, item);
            }

            foreach (Group newgroup in group.Groups)
            {
                if (newgroup.FilterCount == 0 && newgroup.Start == -1 && newgroup.End == -1)
                {
                    group = newgroup;
                }
            }
        }

        /// <summary>
        /// Clears any earlier error, collects one message for each broken side of each row, and
        /// returns true only when there are no messages. The messages are shown on the list only
        /// when Page is set.
        /// </summary>
        public bool Validate()
        {
            if (this.Page != null)
                this.Page.HideK2Error(lvwFilter);

            List<string> errors = new List<string>();

            // Rows are numbered from 1 in the messages, so an empty right value on the second row
            // gives a message formatted with "2".
            int check = 1;
            foreach (FilterItem item in this._filters)
            {
                #region Left

                if (item.Left != null)
                {
                    // IsNull and NotIsNull need the left side to be exactly one SmartObject
                    // property part, because GetRightSideFilter renders it as a property name.
                    if (item.Operation == FilterOperation.IsNull || item.Operation == FilterOperation.NotIsNull)
                    {
                        if (item.Left.Parts.Count != 1 || (item.Left.Parts.Count == 1 && !(item.Left.Parts[0] is SmartObjectPropertyFieldPart)))
                        {
                            //error
                            errors.Add(string.Format(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewSelectPropertyForLeftValue, check.ToString()));
                        }
                    }
                    else
                    {
                        // Other operations only need a left value that has at least one part.
                        if (item.Left.Parts.Count == 0)
                        {
                            //error
                            errors.Add(string.Format(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewSupplyLeftValue, check.ToString()));
                        }
                    }
                }
                else
                {
                    //error

                    errors.Add(string.Format(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewSupplyLeftValue, check.ToString()));
                }

                #endregion

                #region Right

                if (item.Right != null)
                {
                    // For IsNull and NotIsNull a right value is not used, so it is dropped.
                    // Validation therefore changes the row as well as checking it.
                    if (item.Operation == FilterOperation.IsNull || item.Operation == FilterOperation.NotIsNull)
                    {
                        //This should be an unusual scenario, but setting the right thing to null as this is not needed.
                        item.Right = null;
                    }
                    else
                    {
                        if (item.Right.Parts.Count == 0)
                        {
                            //error
                            errors.Add(string.Format(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewSupplyRightValue, check.ToString()));
                        }
                    }
                }
                else
                {
                    // A missing right value is an error for every operation except IsNull and
                    // NotIsNull.
                    if (item.Operation != FilterOperation.IsNull && item.Operation != FilterOperation.NotIsNull)
                    {
                        //error
                        errors.Add(string.Format(SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewSupplyRightValue, check.ToString()));
                    }
                }

                #endregion

                check++;
            }

            // All messages are joined into one text, one message per line, and shown on the list
            // control.
            if (this.Page != null && errors.Count > 0)
            {
                StringBuilder tooltip = new StringBuilder();
                foreach (string msg in errors)
                {
                    tooltip.Append(msg);
                    tooltip.AppendLine();
                }

                this.Page.ShowK2Error(lvwFilter, tooltip.ToString(), SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.FilterViewError);
            }

            return (errors.Count == 0);
        }

        /// <summary>
        /// Converts the rows back into the stored flat form, where each row becomes an optional
        /// operator item followed by a FilterValue, both tagged with a nesting level. It also
        /// copies the group tree into Groups. The caller reads the results from Filters and Groups.
        /// </summary>
        public void Deactivate()
        {
            SourceCode.Workflow.Design.Filters.MethodFilterItemCollection filters = new SourceCode.Workflow.Design.Filters.MethodFilterItemCollection();

            int index = 0;
            foreach (FilterItem item in _filters)
            {
                int level = 0;
                // The level counts the groups in the tree, root included, whose ContainsIndex
                // reports this row. If only one nested group contains row 2, row 2 gets level 1.
                GetLevel(index, ref level, _groupContainer.Group);

                if (item.Logic != null)
                {
                    FilterOperatorItem logicOperator = new FilterOperatorItem(item.Logic.Value);
                    // An operator on a row that opens a group keeps its default level, while the
                    // value on that row gets the group's level.
                    if (!IsAtGroupStart(index, _groupContainer.Group))
                    {
                        logicOperator.Level = level;
                    }
                    filters.Add(logicOperator);
                }

                FilterValue filterValue = new FilterValue();

                if (item.Left != null)
                {
                    // The left and right fields are cloned, so later edits to the rows do not
                    // change the saved collection.
                    filterValue.Left = item.Left.Clone<K2Field>();
                }

                filterValue.Operation = item.Operation;

                if (item.Right != null)
                {
                    filterValue.Right = item.Right.Clone<K2Field>();
                }
                filterValue.Level = level;

                filters.Add(filterValue);

                index++;
            }

            this.Filters = filters;

            // Only the root's children are saved, each as a GroupData subtree under a new outer
            // GroupData. The root's own range is not stored.
            GroupData groupData = new GroupData();
            foreach (var group in _groupContainer.Group.Groups)
            {
                GroupData newDataItem = new GroupData();
                CreateGroupDataTree(group, newDataItem);
                groupData.Groups.Add(newDataItem);
            }
            this.Groups = groupData;
        }

        /// <summary>
        /// Builds the expression from left to right. Each row that has a logic wraps everything
        /// built so far as its left side and the row's own predicate as its right side. For rows A,
        /// B(And), C(And) the result is
        /// &lt;and&gt;&lt;left&gt;&lt;and&gt;&lt;left&gt;A&lt;/left&gt;&lt;right&gt;B&lt;/right&gt;&lt;/and&gt;&lt;/left&gt;&lt;right&gt;C&lt;/right&gt;&lt;/and&gt;.
        /// Groups are not consulted.
        /// </summary>
        public K2Field GetFilter()
        {
            K2Field filter = new K2Field();

            foreach (FilterItem item in _filters)
            {
                if (item.Logic != null)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append("<" + item.Logic.ToString().ToLower() + ">");
                    builder.Append("<left>");
                    // Keeps the field built so far, so it can be nested inside the new wrapper
                    // between the left tags.
                    K2Field field = filter;
                    filter = new K2Field();
                    filter.Parts.Add(new ValueTypePart(builder.ToString()));
                    filter.Parts.Add(field);
                    builder = new StringBuilder();
                    builder.Append("</left>");
                    builder.Append("<right>");

                    filter.Parts.Add(new ValueTypePart(builder.ToString()));
                    filter.Parts.Add(GetRightSideFilter(item));
                    builder = new StringBuilder();
                    builder.Append("</right>");
                    builder.Append("</" + item.Logic.ToString().ToLower() + ">");
                    filter.Parts.Add(new ValueTypePart(builder.ToString()));
                }
                else
                {
                    // A row without logic is appended as it is, which is normally the first row,
                    // the seed that later rows wrap.
                    filter.Parts.Add(GetRightSideFilter(item));
                }
            }
            return filter;
        }

        /// <summary>
        /// Renders one row as a predicate tagged with its lowercased operation name. NotEquals and
        /// NotIsNull become equals and isnull wrapped in not and predicate tags. The first left
        /// part must be a SmartObjectPropertyFieldPart, because it is cast without a check to
        /// supply the property name and type.
        /// </summary>
        public K2Field GetRightSideFilter(FilterItem item)
        {
            K2Field filter = new K2Field();

            StringBuilder builder = new StringBuilder();

            if (item.Operation.ToString().ToLower().Equals("notequals"))
            {
                builder.Append("<" + "not" + ">");
                builder.Append("<" + "predicate" + ">");
                builder.Append("<" + "equals" + ">");
            }
            else if (item.Operation.ToString().ToLower().Equals("notisnull"))
            {
                builder.Append("<" + "not" + ">");
                builder.Append("<" + "predicate" + ">");
                builder.Append("<" + "isnull" + ">");
            }
            else
            {
                builder.Append("<" + item.Operation.ToString().ToLower() + ">");
            }


            // Null checks have no right side, so the property is written inside a property tag and
            // the whole predicate ends up as one text part.
            if (item.Operation.ToString().ToLower().Equals("isnull") || item.Operation.ToString().ToLower().Equals("notisnull"))
            {
                builder.Append("<property>");
                builder.Append("<propertyexp name=\"" + ((SmartObjectPropertyFieldPart)item.Left.Parts[0]).Name + "\" sotype=\"" + ((SmartObjectPropertyFieldPart)item.Left.Parts[0]).Type + "\" />");
                builder.Append("</property>");
            }
            else
            {
                builder.Append("<left>");
                builder.Append("<propertyexp name=\"" + ((SmartObjectPropertyFieldPart)item.Left.Parts[0]).Name + "\" sotype=\"" + ((SmartObjectPropertyFieldPart)item.Left.Parts[0]).Type + "\" />");
                builder.Append("</left>");
                builder.Append("<right>");
                // The value's sotype is taken from the left property's type, not from the right
                // value, so both sides are compared as the property's type.
                builder.Append("<valueexp sotype=\"" + ((SmartObjectPropertyFieldPart)item.Left.Parts[0]).Type + "\">");
                // The opening text is added before the cloned right field so that the right
                // field's parts sit between the valueexp tags. The builder is then restarted for
                // the closing text.
                filter.Parts.Add(new ValueTypePart(builder.ToString()));
                filter.Parts.Add(item.Right.Clone<K2Field>());
                builder = new StringBuilder();
                builder.Append("</valueexp>");
                builder.Append("</right>");
            }
            // Closing tags are written in reverse order of the opening ones, so the nesting
            // matches for every operation.
            if (item.Operation.ToString().ToLower().Equals("notequals"))
            {
                builder.Append("</" + "equals" + ">");
                builder.Append("</" + "predicate" + ">");
                builder.Append("</" + "not" + ">");
            }
            else if (item.Operation.ToString().ToLower().Equals("notisnull"))
            {
                builder.Append("</" + "isnull" + ">");
                builder.Append("</" + "predicate" + ">");
                builder.Append("</" + "not" + ">");
            }
            else
            {
                builder.Append("</" + item.Operation.ToString().ToLower() + ">");
            }
            filter.Parts.Add(new ValueTypePart(builder.ToString()));

            return filter;
        }

        /// <summary>
        /// Points each SmartObject property part in the field at the current SmartFormat; parts of
        /// other types are left alone.
        /// </summary>
        private void ParentValue(K2Field field)
        {
            foreach (var part in field.Parts)
            {
                if (part is SmartObjectPropertyFieldPart)
                {
                    ((SmartObjectPropertyFieldPart)part).ParentPart = this.SmartFormat as SmartObjectFieldPart;
                }
            }
        }

        /// <summary>
        /// Searches the whole tree, the given group included, for any group whose Start equals the
        /// index.
        /// </summary>
        private bool IsAtGroupStart(int index, Group group)
        {
            if (group.Start == index) return true;
            foreach (Group g in group.Groups)
            {
                if (IsAtGroupStart(index, g)) return true;
            }
            return false;
        }

        /// <summary>
        /// Recursive method to get the level of the filter based on the groups
        /// </summary>
        /// <param name="index">Filter index</param>
        /// <param name="level">Level depth</param>
        /// <param name="group">Group Root</param>
        private void GetLevel(int index, ref int level, Group group)
        {
            // Level is passed by reference and incremented once for each matching group across
            // every branch, so overlapping groups in separate branches both count.
            if (group.ContainsIndex(index))
                level = level + 1;
            foreach (Group g in group.Groups)
            {
                GetLevel(index, ref level, g);
            }
        }

        /// <summary>
        /// Copies the range and children into the GroupData in pre-order, including -1 ranges of
        /// empty containers, so CreateGroupContainerTree can rebuild the same shape.
        /// </summary>
        private void CreateGroupDataTree(Group group, GroupData groupData)
        {
            groupData.Start = group.Start;
            groupData.End = group.End;
            foreach (Group item in group.Groups)
            {
                GroupData newGroup = new GroupData();
                CreateGroupDataTree(item, newGroup);
                groupData.Groups.Add(newGroup);
            }
        }

        /// <summary>
        /// Pre-order flattening with depths. Root with children A and B, where A has child C,
        /// yields root 0, A 1, C 2, B 1. The increment and decrement around each child give every
        /// sibling the same level.
        /// </summary>
        private List<LevelGroup> GetLevelGroups(Group group, int level)
        {
            List<LevelGroup> _levelgroups = new List<LevelGroup>();

            _levelgroups.Add(new LevelGroup(level, group));
            foreach (Group item in group.Groups)
            {
                level++;
                _levelgroups.AddRange(GetLevelGroups(item, level));
                level--;
            }

            return _levelgroups;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Source of available properties and stored filters for Activate. It is also the parent
        /// assigned to property parts, and it is cleared on Dispose.
        /// </summary>
        public ISmartFormat SmartFormat
        {
            get;
            set;
        }
        /// <summary>
        /// Handed to each new FilterItem as its Context.
        /// </summary>
        public object Context
        {
            get;
            set;
        }

        /// <summary>
        /// Handed to each new FilterItem as its Window.
        /// </summary>
        public Window ParentWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Used by Validate to show and hide the error on the list. When it is null, validation
        /// still returns its result but shows nothing.
        /// </summary>
        public SourceCode.Workflow.WizardFramework.WizardPage Page
        {
            get;
            set;
        }

        /// <summary>
        /// The flat operator/value list written by Deactivate; it is null until Deactivate runs.
        /// </summary>
        public MethodFilterItemCollection Filters
        {
            get;
            private set;
        }

        /// <summary>
        /// The group tree written by Deactivate; it is null until Deactivate runs.
        /// </summary>
        public GroupData Groups
        {
            get;
            private set;
        }

        

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Finalizer for FilterView
        /// </summary>
        ~FilterView()
        {
            // Dispose(false) releases nothing, so finalization only marks the instance as
            // disposed.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose for FilterView
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_isDisposed) return;

            Dispose(true);
            // Everything has been released, so the finalizer no longer needs to run for this
            // instance.
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Managed cleanup only runs when disposing is true: it detaches and removes the ribbon
        /// items, disposes every registered wrapper, and drops the Page and SmartFormat references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeRibbons();
                if (_wrappers != null)
                {
                    foreach (K2ComboBoxWrapper wrapper in _wrappers)
                    {
                        wrapper.Dispose();
                    }
                    _wrappers.Clear();
                }
                _wrappers = null;

                this.Page = null;
                this.SmartFormat = null;
            }
        }

        /// <summary>
        /// Each item is handled only while its field is non-null, and the field is cleared
        /// afterwards. Its Click handler is detached before disposal, and it is removed from Ribbon
        /// if Ribbon still exists.
        /// </summary>
        private void DisposeRibbons()
        {
            if (_add != null)
            {
                _add.Click -= Add_Click;
                _add.Dispose();
                if (Ribbon != null)
                {
                    Ribbon.Items.Remove(_add);
                }
                _add = null;
            }

            if (_insert != null)
            {
                _insert.Click -= Insert_Click;
                _insert.Dispose();
                if (Ribbon != null)
                {
                    Ribbon.Items.Remove(_insert);
                }
                _insert = null;
            }

            if (_remove != null)
            {
                _remove.Click -= Remove_Click;
                _remove.Dispose();
                if (Ribbon != null)
                {
                    Ribbon.Items.Remove(_remove);
                }
                _remove = null;
            }

            if (_group != null)
            {
                _group.Click -= Group_Click;
                _group.Dispose();
                if (Ribbon != null)
                {
                    Ribbon.Items.Remove(_group);
                }
                _group = null;
            }

            if (_ungroup != null)
            {
                _ungroup.Click -= Ungroup_Click;
                _ungroup.Dispose();
                if (Ribbon != null)
                {
                    Ribbon.Items.Remove(_ungroup);
                }
                _ungroup = null;
            }
        }

        /// <summary>
        /// Determines if this control is disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
