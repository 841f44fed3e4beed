/*
 * Builds a grid with one checkbox per row from a list of column definitions and any enumerable of
 * row objects, reading and writing each cell through reflection on the property named by the
 * column's Path. RenderGrid rebuilds everything when the template is applied or ItemsSource is
 * set, and draws nothing until both exist. A row's checkbox carries the row object in its Tag, and
 * each text box carries that checkbox in its own Tag, so handlers walk from box to checkbox to row
 * item. K2GridHeading calls back into SortColumn and the two width methods, and UpdateBindings
 * copies edited fields onto the row objects before selections are read or rows are sorted.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.WizardFramework.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Reflection;
    using System.Collections;
    using System.Windows.Data;
    using SourceCode.Workflow.Client;
    using SourceCode.Workflow.Authoring;

    [TemplatePart(Name = "GridContentColumns", Type = typeof(Grid))]
    [TemplatePart(Name = "GridHeading", Type = typeof(Border))]
    [TemplatePart(Name = "GridHeadingColumns", Type = typeof(Grid))]
    [TemplatePart(Name = "OuterScroller", Type = typeof(ScrollViewer))]
    public
    #region constructors

    class K2Grid : Control, IDisposable
    {
        /// <summary>
        /// Column order here sets grid column order: definition k lands in grid column k + 1, after
        /// the checkbox column. Changes to the list only show after the next RenderGrid.
        /// </summary>
        List<K2GridColumnDefinition> _columnDefinitions = new List<K2GridColumnDefinition>();
        public List<K2GridColumnDefinition> ColumnDefinitions
        {
            get { return _columnDefinitions; }
        }
        /// <summary>
        /// Text boxes built for each row object, keyed by that object, so a row with several text
        /// box columns has several entries; GetItemK2TextBoxes reads it and Dispose empties it.
        /// </summary>
        Dictionary<object, List<K2TextBox>> _k2TextBoxes = new Dictionary<object, List<K2TextBox>>();
        IEnumerable _itemsSource = null;
        Grid _gridContentColumns;
        Grid _gridHeadingColumns;
        Border _gridHeading;
        ScrollViewer _outerScroller;

        /// <summary>
        /// When true, a row checkbox starts checked for any non-null starting value, and on edits
        /// it follows ForceEmptyValuesCheck or the field's parts instead of the text content; see
        /// GetK2TextBox and K2Grid_TextChanged.
        /// </summary>
        private bool _allowEmptyValues = false;
        static K2Grid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2Grid), new FrameworkPropertyMetadata(typeof(K2Grid)));
        }
        public K2Grid()
        {
            InitializeK2Grid();

            // Elements that inherit the data context bind against the grid itself unless they set
            // their own, as each text box and label built for a row does.
            this.DataContext = this;
        }

        private void InitializeK2Grid()
        {

        }
        #endregion

        #region Template
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _gridContentColumns = this.GetTemplateChild("GridContentColumns") as Grid;
            _gridHeadingColumns = this.GetTemplateChild("GridHeadingColumns") as Grid;
            _gridHeading = this.GetTemplateChild("GridHeading") as Border;
            _outerScroller = this.GetTemplateChild("OuterScroller") as ScrollViewer;
            _outerScroller.ScrollChanged += _outerScroller_ScrollChanged;

            // RenderGrid runs here because ItemsSource may already have been set while the
            // template parts were still null, in which case that earlier call drew nothing.
            RenderGrid();

        }

        private void UpdateHeadingPosition()
        {
            // Moves the heading down by the vertical scroll offset and pulls its bottom up by the
            // same amount, so it follows the scrolled content while taking the same space in
            // layout; at an offset of 40 the margin is (0, 40, 0, -40).
            if (_gridHeading != null && _outerScroller != null)
                _gridHeading.Margin = new Thickness(0, _outerScroller.VerticalOffset, 0, -_outerScroller.VerticalOffset);
        }

        void _outerScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateHeadingPosition();
        }
        #endregion
        #region Properties

        /// <summary>
        /// Setting this always redraws the whole grid from the new sequence. SortColumn replaces
        /// the backing field with its own sorted list, so after a sort the getter returns that list
        /// and not the one the caller set.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return this._itemsSource; }
            set
            {
                this._itemsSource = value;
                this.RenderGrid();
            }
        }

        /// <summary>
        /// Read only while AllowEmptyValues is true: an edited row is then checked whenever this is
        /// set, even with an empty field.
        /// </summary>
        public bool ForceEmptyValuesCheck { get; set; }

        #endregion
        #region Public methods

        /// <summary>
        /// Unchecks the row of every K2TextBoxEx and clears the box; elements that are not
        /// K2TextBoxEx are left alone.
        /// </summary>
        public void ClearAllTextBoxValues()
        {
            foreach (FrameworkElement element in _gridContentColumns.Children)
            {
                if (element is K2TextBoxEx)
                {
                    (element.Tag as CheckBox).IsChecked = false;
                    (element as K2TextBoxEx).Clear();
                }
            }

        }

        /// <summary>
        /// Writes each K2TextBoxEx's current K2Field back onto its row object. The row comes from
        /// the box's checkbox Tag, and the definition comes from the box's grid column minus one
        /// for the checkbox column; that definition's Path names the property set by reflection.
        /// </summary>
        public void UpdateBindings()
        {
            foreach (FrameworkElement element in _gridContentColumns.Children)
            {
                if (element is K2TextBoxEx)
                {
                    object rowItem = (element.Tag as CheckBox).Tag;
                    int rowIndex = GetIndex(rowItem);
                    int columnIndex = Grid.GetColumn(element) - 1;
                    K2GridColumnDefinition definition = _columnDefinitions[columnIndex];
                    rowItem.GetType().GetProperty(definition.Path).SetValue(rowItem, (element as K2TextBoxEx).K2Field, null);
                }
            }
        }

        /// <summary>
        /// Position of item in _itemsSource by reference equality; an item that is not found yields
        /// the length of the sequence.
        /// </summary>
        private int GetIndex(object item)
        {
            int ret = 0;
            foreach (object o in _itemsSource)
            {
                if (o == item)
                    break;
                ret++;
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds both grids from scratch. With two definitions each grid gets four columns: a
        /// 20-pixel checkbox column, the two definition widths, and a 3-pixel trailing column that
        /// receives a blank heading.
        /// </summary>
        private void RenderGrid()
        {

            // A missing template part or a null ItemsSource leaves the grid as it is; only the
            // heading position below is refreshed.
            if (_gridContentColumns != null && _gridHeadingColumns != null && _columnDefinitions != null && _itemsSource != null)
            {
                _gridContentColumns.Children.Clear();
                if (_gridContentColumns.ColumnDefinitions != null)
                    _gridContentColumns.ColumnDefinitions.Clear();
                _gridHeadingColumns.Children.Clear();
                if (_gridHeadingColumns.ColumnDefinitions != null)
                    _gridHeadingColumns.ColumnDefinitions.Clear();

                _gridHeadingColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Pixel) });
                _gridContentColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Pixel) });
                //render the headers
                foreach (K2GridColumnDefinition definition in _columnDefinitions)
                {
                    _gridHeadingColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = definition.Width });
                    _gridContentColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = definition.Width });

                    K2GridHeading heading = new K2GridHeading(this, definition);
                    heading.Heading.Text = definition.Heading;
                    // Headings are added in definition order, so a heading's index in the children
                    // list equals its definition index; SortColumn and the width methods depend on
                    // that.
                    Grid.SetColumn(heading, _columnDefinitions.IndexOf(definition) + 1);
                    _gridHeadingColumns.Children.Add(heading);
                }

                _gridHeadingColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Pixel) });
                _gridContentColumns.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Pixel) });
                //render the scrollbar column
                K2GridHeading scrollHeading = new K2GridHeading(this, null);
                scrollHeading.Heading.Text = "";
                // The blank heading has a null definition, so it shows no sort arrow, and as child
                // number Count it falls outside the range SortColumn accepts.
                Grid.SetColumn(scrollHeading, _columnDefinitions.Count + 1);
                _gridHeadingColumns.Children.Add(scrollHeading);


                int rowIndex = 0;
                // One Auto-height row per item, in enumeration order; all cells of a row share its
                // row index.
                foreach (object cellValueObject in _itemsSource)
                {
                    _gridContentColumns.RowDefinitions.Add(
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                    //render the rows
                    FrameworkElement rowCheckBox = GetCheckBox();
                    // The row object is kept in the checkbox Tag; GetSelectedItems returns it, and
                    // text boxes reach it through their own Tag.
                    rowCheckBox.Tag = cellValueObject;
                    ((CheckBox)(rowCheckBox)).Unchecked += new RoutedEventHandler(K2Grid_Unchecked);
                    rowCheckBox.Margin = new Thickness(3, 0, -3, 0);
                    Grid.SetColumn(rowCheckBox, 0);
                    Grid.SetRow(rowCheckBox, rowIndex);

                    _gridContentColumns.Children.Add(rowCheckBox);

                    //render the columns
                    foreach (K2GridColumnDefinition columndefinition in _columnDefinitions)
                    {
                        FrameworkElement element = null;

                        switch (columndefinition.ColumnType)
                        {
                            case K2GridColumnType.Label:
                                element = GetLabel(columndefinition, cellValueObject);
                                break;
                            case K2GridColumnType.K2TextBox:
                                element = GetK2TextBox((CheckBox)rowCheckBox, columndefinition, cellValueObject);
                                break;
                            default:
                                break;
                        }
                        // A column type other than Label or K2TextBox, or a cell whose builder
                        // returned null, leaves that cell empty.
                        if (element == null)
                            continue;
                        Grid.SetColumn(element, _columnDefinitions.IndexOf(columndefinition) + 1);
                        Grid.SetRow(element, rowIndex);
                        _gridContentColumns.Children.Add(element);
                    }

                    rowIndex++;
                }
            }

            UpdateHeadingPosition();
        }

        /// <summary>
        /// Unchecking a row clears the first K2TextBoxEx tied to that checkbox and then stops, so
        /// in a row with several text box columns only one box is cleared.
        /// </summary>
        void K2Grid_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement element in _gridContentColumns.Children)
            {
                if (element is K2TextBoxEx && element.Tag == sender)
                {
                    (element as K2TextBoxEx).Clear(); return;
                }
            }
        }

        /// <summary>
        /// Builds the editor for one cell, or returns null when Path is empty or the row type has
        /// no such property. The field is bound through Path on the row object, which becomes the
        /// box's DataContext, and the ParentWindow, Context and Required bindings also resolve
        /// against the row object. MultiLinePath may name an int property; a value above 1 makes a
        /// plain text box accept returns and grow to 50 pixels.
        /// </summary>
        private FrameworkElement GetK2TextBox(CheckBox rowCheckbox, K2GridColumnDefinition definition, object cellValueObject)
        {
            FrameworkElement element = null;
            if (!string.IsNullOrEmpty(definition.Path))
            {
                PropertyInfo propInfo = cellValueObject.GetType().GetProperty(definition.Path);
                if (propInfo != null)
                {

                    object value = propInfo.GetValue(cellValueObject, null);
                    // With empty values allowed, any non-null starting value marks the row as
                    // selected.
                    if (_allowEmptyValues && value != null)
                        rowCheckbox.IsChecked = true;

                    if (!string.IsNullOrEmpty(definition.RequiredPath))
                    {
                        PropertyInfo reqInfo = cellValueObject.GetType().GetProperty(definition.RequiredPath);
                        if (reqInfo != null && reqInfo.PropertyType == typeof(bool))
                        {
                            bool? required = (bool?)reqInfo.GetValue(cellValueObject, null);
                        }
                    }

                    int numberOfLines = 1;
                    if (!string.IsNullOrEmpty(definition.MultiLinePath))
                    {
                        PropertyInfo mulInfo = cellValueObject.GetType().GetProperty(definition.MultiLinePath);
                        if (mulInfo != null && mulInfo.PropertyType == typeof(int))
                        {
                            numberOfLines = (int)mulInfo.GetValue(cellValueObject, null);
                        }
                    }

                    // Mapping columns use K2FieldMapping; the multi-line and focus settings apply
                    // only to K2TextBoxEx.
                    FrameworkElement box = definition.IsMapping ? new K2FieldMapping() : new K2TextBoxEx();
                    if (numberOfLines > 1 && box is K2TextBoxEx)
                    {
                        ((box as K2TextBoxEx)).AcceptsReturn = true;
                        ((box as K2TextBoxEx)).Height = 50;
                    }

                    Binding b1 = new Binding(definition.Path);
                    box.SetBinding(K2TextBoxEx.K2FieldProperty, b1);
                    Binding parentBinding = new Binding("ParentWindow");
                    box.SetBinding(K2TextBoxEx.BindableParentWindowProperty, parentBinding);
                    Binding contextBinding = new Binding("Context");
                    box.SetBinding(K2TextBoxEx.ContextProperty, contextBinding);

                    Binding requiredBinding = new Binding("Required");
                    box.SetBinding(K2TextBox.IsRequiredProperty, requiredBinding);
                    // The checkbox in Tag links the box to its row for the text-changed,
                    // adding-part and unchecked handlers.
                    box.Tag = rowCheckbox;
                    if (box is K2TextBoxEx)
                        (box as K2TextBoxEx).ChangeFocusBehaviour();

                    (box as K2TextBox).TextChanged += new TextChangedEventHandler(K2Grid_TextChanged);

                    (box as K2TextBox).AddingFieldPart += new AddingPartHandler(K2Grid_AddingFieldPart);

                    // An explicit window takes precedence; the raw handle is used only when
                    // ParentWindow is null.
                    if (definition.ParentWindow != null)
                        (box as K2TextBox).ParentWindow = definition.ParentWindow;
                    else
                    {
                        (box as K2TextBox).ParentWindowHandle = definition.ParentWindowHandle;
                    }

                    if (definition.Context != null)
                        (box as K2TextBox).PluginContext = definition.Context;


                    box.DataContext = cellValueObject;
                    box.Margin = new Thickness(0, 1, 4, 1);
                    box.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    box.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    // Mapping cells take no typed input and hold a single field.
                    if (definition.IsMapping)
                    {
                        ((box as K2TextBox)).AllowUserInput = false;
                        ((box as K2TextBox)).SingleField = true;
                    }
                    // A row may hold several text boxes, so each row object maps to a list.
                    if (!_k2TextBoxes.ContainsKey(cellValueObject))
                        _k2TextBoxes.Add(cellValueObject, new List<K2TextBox>());
                    _k2TextBoxes[cellValueObject].Add(box as K2TextBox);
                    element = box;
                }
            }
            return element;
        }
        public delegate bool K2TextboxAddingPartHandler(object sender, K2GridDragDropEventArgs e);
        public event K2TextboxAddingPartHandler K2TextboxAddingFieldPart;
        /// <summary>
        /// Forwards a part being added to a box as K2TextboxAddingFieldPart, finding the row object
        /// through the box's Tag and then the checkbox's Tag. The subscriber's answer goes back to
        /// the box; with no subscriber, true is returned.
        /// </summary>
        private bool K2Grid_AddingFieldPart(object sender, SourceCode.Workflow.Authoring.K2FieldPart part)
        {
            K2GridDragDropEventArgs eventargs = new K2GridDragDropEventArgs();
            eventargs.FieldPart = part;
            eventargs.Item = ((sender as K2TextBox).Tag as CheckBox).Tag;
            eventargs.K2TextBox = (K2TextBox)sender;
            if (K2TextboxAddingFieldPart != null)
                return K2TextboxAddingFieldPart(this, eventargs);
            return true;
        }

        public event EventHandler<TextChangedEventArgs> K2TextboxChanged;
        /// <summary>
        /// Keeps the row checkbox in step with its text. Normally the row is checked when the box
        /// has a design-time value, field parts or other content; with AllowEmptyValues it is
        /// checked when ForceEmptyValuesCheck is set or the field has parts. K2TextboxChanged is
        /// then raised with the text box as sender.
        /// </summary>
        private void K2Grid_TextChanged(object sender, TextChangedEventArgs e)
        {
            K2TextBox k2TextBox = sender as K2TextBox;

            CheckBox rowBox = k2TextBox.Tag as CheckBox;
            if (!_allowEmptyValues)
                rowBox.IsChecked = !string.IsNullOrEmpty(k2TextBox.DesignTimeValue) || k2TextBox.K2Field.Parts.Count > 0 || k2TextBox.HasContent;
            else
                rowBox.IsChecked = ForceEmptyValuesCheck || k2TextBox.K2Field.Parts.Count > 0;

            if (this.K2TextboxChanged != null)
                this.K2TextboxChanged(k2TextBox, e);

        }

        /// <summary>
        /// Each row gets a new checkbox styled by the DefaultCheckBox component resource;
        /// FindResource throws if that key cannot be found.
        /// </summary>
        private FrameworkElement GetCheckBox()
        {
            Style style = this.FindResource(new ComponentResourceKey(typeof(CheckBox), "DefaultCheckBox")) as Style;
            FrameworkElement element = new CheckBox()
            {
                Style = style,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            };
            return element;
        }

        /// <summary>
        /// Read-only cell showing the property named by Path on the row object; returns null,
        /// leaving the cell empty, when the row type lacks that property.
        /// </summary>
        private FrameworkElement GetLabel(K2GridColumnDefinition definition, object cellValueObject)
        {
            FrameworkElement element = null;
            PropertyInfo propInfo = cellValueObject.GetType().GetProperty(definition.Path);
            if (propInfo != null)
            {
                K2GridLabel label = new K2GridLabel();
                Binding b1 = new Binding(definition.Path);
                label.Label.SetBinding(TextBlock.TextProperty, b1);
                label.Label.DataContext = cellValueObject;
                element = label;
            }
            return element;
        }



        /// <summary>
        /// Copies edited fields onto the row objects first, then returns the Tag of every checked
        /// column-0 checkbox in rendered row order; an indeterminate checkbox counts as unchecked.
        /// </summary>
        public IEnumerable GetSelectedItems()
        {

            List<object> selectedItems = new List<object>();
            UpdateBindings();
            foreach (FrameworkElement element in _gridContentColumns.Children)
            {
                if (element is CheckBox && Grid.GetColumn(element) == 0)
                {
                    if ((element as CheckBox).IsChecked.GetValueOrDefault(false))
                        selectedItems.Add(element.Tag);
                }
            }
            return selectedItems;
        }

        /// <summary>
        /// Returns a copy of the row's text box list, or null if the object was never rendered with
        /// a text box.
        /// </summary>
        public List<K2TextBox> GetItemK2TextBoxes(object rowItem)
        {
            if (_k2TextBoxes != null && _k2TextBoxes.ContainsKey(rowItem))
                return _k2TextBoxes[rowItem].ToList();
            return null;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes every text box registered so far and empties the registry.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<object, List<K2TextBox>> item in _k2TextBoxes)
            {
                foreach (K2TextBox box in item.Value)
                {
                    box.Dispose();
                }
                item.Value.Clear();
            }
            _k2TextBoxes.Clear();

        }

        #endregion


        /// <summary>
        /// Called when a heading is clicked. The column's OrderType holds the direction to apply:
        /// None or Ascending sorts ascending and then stores Descending, while Descending sorts
        /// descending and stores Ascending. Every other column is reset to None. For keys b, A, c,
        /// a first click yields A, b, c and stores Descending; the next click yields c, b, A.
        /// </summary>
        internal void SortColumn(K2GridHeading k2GridHeading)
        {

            // Any exception, such as a null property value reaching ToString, ends the sort
            // silently; steps already done, like resetting the other columns' OrderType, remain.
            try
            {
                // Edited values are copied to the row objects first so that both the sort and the
                // re-render see them.
                UpdateBindings();
                int index = _gridHeadingColumns.Children.IndexOf(k2GridHeading);
                // Headings match definitions by child index; the trailing blank heading, at index
                // Count, is rejected here.
                if (index < _columnDefinitions.Count &&
                     index > -1)
                {


                    K2GridColumnDefinition columnDefinition = _columnDefinitions[index];
                    foreach (K2GridColumnDefinition definition in _columnDefinitions)
                    {
                        if (definition != columnDefinition)
                            definition.OrderType = K2GridOrders.None;
                    }
                    // Keys compare case-insensitively and must be unique in a SortedList, so each
                    // key holds the list of rows that share it, in enumeration order.
                    SortedList list = new SortedList(new CaseInsensitiveComparer());

                    foreach (object item in _itemsSource)
                    {
                        PropertyInfo propInfo = item.GetType().GetProperty(columnDefinition.Path);

                        if (propInfo != null)
                        {
                            object value = propInfo.GetValue(item, null);
                            string key = string.Empty;
                            // K2Field values sort by their design-time value; anything else sorts
                            // by ToString.
                            if (value is K2Field)
                                key = ((K2FieldPart)(value as K2Field)).DesignTimeValue;
                            else key = value.ToString();
                            if (!list.ContainsKey(key))
                                list.Add(key, new List<object>());

                            (list[key] as List<object>).Add(item);
                        }
                    }
                    List<object> sortedObjects = new List<object>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Inserting at the front reverses the ascending walk, which gives
                        // descending order; rows that share a key come out reversed as well.
                        foreach (object o in (list[list.GetKey(i)] as List<object>))
                        {
                            if (columnDefinition.OrderType == K2GridOrders.Ascending ||
                                columnDefinition.OrderType == K2GridOrders.None)
                                sortedObjects.Add(o);
                            else
                                sortedObjects.Insert(0, o);
                        }
                    }
                    // The sorted list replaces the items source; RenderGrid then creates new
                    // headings whose arrows reflect the updated OrderType values.
                    _itemsSource = sortedObjects;
                    if (columnDefinition.OrderType == K2GridOrders.Ascending ||
                      columnDefinition.OrderType == K2GridOrders.None)
                        columnDefinition.OrderType = K2GridOrders.Descending;
                    else columnDefinition.OrderType = K2GridOrders.Ascending;
                    RenderGrid();
                }
            }
            catch
            { }
           
        }

        /// <summary>
        /// Commits a resize when the mouse is released. Child index i pairs with grid column i and
        /// definition i - 1, so a heading's resize border widens the column to its left: the first
        /// heading changes nothing, and the trailing blank heading resizes the last definition
        /// column. The offset is the total drag distance added to the stored width, so 100 plus a
        /// 30-pixel drag gives 130; a result of 20 or less is ignored. The new width is stored in
        /// the definition.
        /// </summary>
        internal void SetColumnWidth(K2GridHeading k2GridHeading, double offset)
        {
            int i = _gridHeadingColumns.Children.IndexOf(k2GridHeading);
            if (i > 0)
            {

                K2GridColumnDefinition definition = _columnDefinitions[i - 1];
                if (definition.Width.Value + offset > 20)
                {
                    _gridHeadingColumns.ColumnDefinitions[i].Width = new GridLength(definition.Width.Value + offset, GridUnitType.Pixel);
                    _gridContentColumns.ColumnDefinitions[i].Width = new GridLength(definition.Width.Value + offset, GridUnitType.Pixel);
                    definition.Width = _gridHeadingColumns.ColumnDefinitions[i].Width;
                }
            }
        }
        /// <summary>
        /// Live preview during a drag: applies the same width to both grids but leaves the
        /// definition's stored width alone, because each offset is measured from the start of the
        /// drag and must keep adding to the original width.
        /// </summary>
        internal void UpdateColumnWidth(K2GridHeading k2GridHeading, double offset)
        {
            int i = _gridHeadingColumns.Children.IndexOf(k2GridHeading);
            if (i > 0)
            {
                K2GridColumnDefinition definition = _columnDefinitions[i - 1];
                if (definition.Width.Value + offset > 20)
                {
                    _gridHeadingColumns.ColumnDefinitions[i].Width = new GridLength(definition.Width.Value + offset, GridUnitType.Pixel);
                    _gridContentColumns.ColumnDefinitions[i].Width = new GridLength(definition.Width.Value + offset, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Read while rendering and on each text change, so it also affects which rows start
        /// checked if it is set before ItemsSource.
        /// </summary>
        public bool AllowEmptyValues
        {
            get
            {
                return this._allowEmptyValues;
            }
            set
            {
                this._allowEmptyValues = value;
            }
        }
    }

    /// <summary>
    /// Describes one column. Path, RequiredPath and MultiLinePath are property names looked up on
    /// each row object; ParentWindow, ParentWindowHandle and Context are handed to the column's
    /// text boxes.
    /// </summary>
    public class K2GridColumnDefinition : IDisposable
    {
        #region Constructors
        public K2GridColumnDefinition()
        {
            this.OrderType = K2GridOrders.None;
        }
        #endregion

        #region Properties

        public string Heading { get; set; }
        public K2GridColumnType ColumnType { get; set; }
        public GridLength Width { get; set; }
        public bool IsMapping { get; set; }
        public Window ParentWindow { get; set; }
        public IntPtr ParentWindowHandle { get; set; }
        public object Context { get; set; }

        /// <summary>
        /// Direction the next click on this column's heading will sort in; it starts at None, which
        /// sorts ascending.
        /// </summary>
        internal K2GridOrders OrderType { get; set; }

        #endregion

        #region Columns

        public string RequiredPath { get; set; }
        public string Path { get; set; }
        public string MultiLinePath { get; set; }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// Payload of K2TextboxAddingFieldPart: the text box receiving the part, its row object and the
    /// part itself.
    /// </summary>
    public class K2GridDragDropEventArgs : EventArgs
    {
        public K2TextBox K2TextBox { get; set; }
        public object Item { get; set; }
        public K2FieldPart FieldPart { get; set; }
    }
}

#pragma warning restore 1591
