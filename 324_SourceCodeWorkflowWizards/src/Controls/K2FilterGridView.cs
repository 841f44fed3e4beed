using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Data;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Controls;

namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// This is a ListView control comprised of a GridView that supports column sortting, filtering, and highlighting
    /// </summary>
    public class K2FilterGridView : ListView
    {
        #region Variables

        /// <summary>
        /// gridView is the View for the whole life of the control; DoSearch reads its columns to
        /// build the filter.
        /// </summary>
        private GridView gridView;
        private System.Data.DataTable dt;
        private FilterType _columnFilterType = FilterType.ContainsAny;
        /// <summary>
        /// Starts at the enum default, Ascending, so the first header click sorts Descending.
        /// </summary>
        private ListSortDirection sortDirection;

        #endregion

        public K2FilterGridView() 
        {
            gridView = new GridView();
            this.View = gridView;

            dt = new DataTable();
            // A Binding with no path binds ItemsSource to DataContext itself. DataBind puts dt
            // there, and the sort and filter code relies on the resulting
            // BindingListCollectionView.
            Binding binding = new Binding();
            this.SetBinding(K2FilterGridView.ItemsSourceProperty, binding);
        }

        #region Methods.

        /// <summary>
        /// Clears the datatable of rows
        /// </summary>
        public void ClearRows()
        {
            dt.Rows.Clear();
        }

        /// <summary>
        /// Clears the datatable of columns.
        /// </summary>
        public void ClearColumns()
        {
            // Clears both the table columns and the visible columns, so the two stay in step.
            dt.Columns.Clear();
            (this.View as GridView).Columns.Clear();
        }

        /// <summary>
        /// Returns a new row dependent to the specified schema.
        /// </summary>
        /// <returns></returns>
        public DataRow NewRow()
        {
            return dt.NewRow();
        }

        /// <summary>
        /// Adds a new row to the datatable. The data row can be retrieved by the NewRow method.
        /// </summary>
        /// <param name="row"></param>
        public void AddRow(DataRow row)
        {
            // The row must come from NewRow on this table; DataTable rejects a row that belongs to
            // another table.
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Adds a new column to the datatable with the specified datatype.
        /// </summary>
        /// <param name="dataField">The datafield being associated to the column</param>
        /// <param name="dataType">The type of data that the column will contain</param>
        public void AddDataTableColumn(string dataField, Type dataType)
        {
            dt.Columns.Add(dataField, dataType);
        }

        /// <summary>
        /// Adds a new column to the datatable.
        /// </summary>
        /// <param name="dataField">the datafield being associated to the column</param>
        public void AddDataTableColumn(string dataField)
        {
            AddDataTableColumn(dataField, typeof(string));
        }

        /// <summary>
        /// Adds a new column to the gridview with the specified parameters. The column will be visible to the user.
        /// This method should have been called after AddDataTableColumn method was called.
        /// </summary>
        /// <param name="title">The column's title</param>
        /// <param name="dataField">The column's data field</param>
        /// <param name="width">The width of the column</param>
        /// <param name="control">The cell renderer control of this column</param>
        public void AddColumn(string title, string dataField, double width, ControlType control)
        {
            AddColumn(title, dataField, width, control, false);
        }

        /// <summary>
        /// Adds a new column to the gridview with the specified parameters. The column will be visible to the user.
        /// This method should have been called after AddDataTableColumn method was called.
        /// </summary>
        /// <param name="title">The column's title</param>
        /// <param name="dataField">The column's data field</param>
        /// <param name="width">The width of the column</param>
        /// <param name="control">The cell renderer control of this column</param>
        /// <param name="addFilterHeader">Whether to add the filter header</param>
        public void AddColumn(string title, string dataField, double width, ControlType control, bool addFilterHeader)
        {
            // These AddColumn overloads add the table column themselves, typed from the control.
            // If AddDataTableColumn already added the same dataField, DataTable throws on the
            // duplicate.
            Type type = ResolveType(control);
            dt.Columns.Add(dataField, type);
            
            //add display column
            gridView.Columns.Add(AddK2Column(title, dataField, addFilterHeader, width, control));
        }

        /// <summary>
        /// Adds a new column to the gridview with the specified parameters. The column will be visible to the user. This method is to be used 
        /// when you need the column to be extendable with predefined actions.
        /// This method should have been called after AddDataTableColumn method was called.
        /// </summary>
        /// <param name="title">The column's title</param>
        /// <param name="dataField">The column's data field</param>
        /// <param name="width">The width of the column</param>
        /// <param name="control">The cell renderer control of this column</param>
        /// <param name="addFilterHeader">Whether to add the filter header</param>
        /// <param name="actions">The K2 menu items containing the callback function</param>
        public void AddColumn(string title, string dataField, double width, ControlType control, bool addFilterHeader, List<K2MenuItem> actions)
        {
            Type type = ResolveType(control);
            dt.Columns.Add(dataField, type);

            //add display column
            gridView.Columns.Add(AddK2Column(title, dataField, addFilterHeader, width, control, actions));
        }

        /// <summary>
        /// Sets the ItemsSource property of the gridview that is binded to the DataTable
        /// </summary>
        public void DataBind()
        {
            //data bind
            this.DataContext = dt;
        }

        /// <summary>
        /// Searches the items of the columun depending on the SearchObject
        /// </summary>
        /// <param name="searchColumn">The dataField of the column to search</param>
        /// <param name="searchObject">The object to search</param>
        public void Search(string searchColumn, object searchObject)
        {
            // A search made in code applies the filter but never highlights.
            DoSearch(new SearchEventArgs(searchColumn, searchObject), false);
        }

        #endregion

        #region Util Methods

        /// <summary>
        /// Resolves the datatype of the column based on the ControlType
        /// </summary>
        /// <param name="control"></param>
        private Type ResolveType(ControlType control)
        {
            Type type = typeof(string);

            // CheckBox and ReadOnlyCheckBox hold Boolean, DataFieldComboBox holds K2Field, and
            // every other control type holds string.
            switch (control)
            {
                case ControlType.CheckBox:
                case ControlType.ReadOnlyCheckBox:
                    type = typeof(Boolean);
                    break;
                case ControlType.DataFieldComboBox:
                    type = typeof(K2Field);
                    break;
            }

            return type;
        }

        /// <summary>
        /// Adds a new column with the K2 function to sort and search.
        /// </summary>
        /// <param name="title">The column's title</param>
        /// <param name="dataField">The column's data field</param>
        /// <param name="addFilterHeader">Whether to add the filter header</param>
        /// <param name="width">The width of the column</param>
        private K2GridViewColumn AddK2Column(string title, string dataField, bool addFilterHeader, double width, ControlType controlType)
        {
            K2GridViewColumn col = new K2GridViewColumn();
            col.CellTemplate = GetCellTemplate(dataField, controlType);

            // Without a filter header the column has no K2ColumnHeader, so it offers no sorting or
            // searching.
            if (addFilterHeader)
                col.HeaderTemplate = GetHeaderTemplate(title, dataField);

            col.DisplayType = controlType;
            col.Width = width;
            col.Header = title;
            col.DataField = dataField;

            return col;
        }

        /// <summary>
        /// Adds a new column with the K2 function to sort and search, and allows custom actions.
        /// </summary>
        /// <param name="title">The column's title</param>
        /// <param name="dataField">The column's data field</param>
        /// <param name="addFilterHeader">Whether to add the filter header</param>
        /// <param name="width">The width of the column</param>
        private K2GridViewColumn AddK2Column(string title, string dataField, bool addFilterHeader, double width, ControlType controlType, List<K2MenuItem> actions)
        {
            K2GridViewColumn col = new K2GridViewColumn();
            col.CellTemplate = GetCellTemplate(dataField, controlType);

            if(addFilterHeader)
                col.HeaderTemplate = GetHeaderTemplate(title, dataField, actions);

            col.DisplayType = controlType;
            col.Width = width;
            col.Header = title;
            col.DataField = dataField;

            return col;
        }

        /// <summary>
        /// The DataTemplate used on loading the GridView column cells
        /// </summary>
        private DataTemplate GetCellTemplate(string dataField, ControlType controlType)
        {
            // Any control type not listed below is shown as a TextBlock bound to Text.
            DependencyProperty dependencyProperty = System.Windows.Controls.TextBlock.TextProperty;
            Type type = typeof(TextBlock);

            switch (controlType)
            {
                case ControlType.CheckBox:
                    type = typeof(System.Windows.Controls.CheckBox);
                    dependencyProperty = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
                    break;
                case ControlType.Label:
                    type = typeof(TextBlock);
                    dependencyProperty = System.Windows.Controls.TextBlock.TextProperty;
                    break;
                case ControlType.DataFieldComboBox:
                    type = typeof(FieldPartRenderer);
                    dependencyProperty = FieldPartRenderer.K2FieldProperty;
                    break;
                case ControlType.ReadOnlyCheckBox:
                    type = typeof(ReadOnlyCheckBox);
                    dependencyProperty = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
                    break;
            }

            FrameworkElementFactory elementFactory = new FrameworkElementFactory(type);
            // Each cell binds the chosen property to dataField on the row, so dataField must match
            // a table column name.
            elementFactory.SetValue(dependencyProperty, new Binding(dataField));
            DataTemplate template = new DataTemplate(type);
            template.VisualTree = elementFactory;
            return template;
        }

        /// <summary>
        /// The DataTemplate used on loading GridViewColumnHeader cells.
        /// </summary>
        private DataTemplate GetHeaderTemplate(string title, string dataField)
        {
            DataTemplate template = new DataTemplate();
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(K2ColumnHeader));
            factory.SetValue(K2ColumnHeader.HeaderProperty, title);
            factory.SetValue(K2ColumnHeader.DataFieldProperty, dataField);
            // Header_Loaded runs each time a header element loads; it detaches its handlers before
            // attaching them, so each is attached once.
            factory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(Header_Loaded));
            template.VisualTree = factory;
            return template;
        }

        /// <summary>
        /// The DataTemplate used on loading GridViewColumnHeader cells.
        /// </summary>
        private DataTemplate GetHeaderTemplate(string title, string dataField, List<K2MenuItem> actions)
        {
            DataTemplate template = new DataTemplate();
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(K2ColumnHeader));
            factory.SetValue(K2ColumnHeader.HeaderProperty, title);
            factory.SetValue(K2ColumnHeader.DataFieldProperty, dataField);            
            factory.SetValue(K2ColumnHeader.CustomActionsProperty, actions);
            factory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(Header_Loaded));
            template.VisualTree = factory;
            return template;
        }


        /// <summary>
        /// Hooks the sort and search event from the column header
        /// </summary>
        private void Header_Loaded(object sender, RoutedEventArgs e)
        {
            K2ColumnHeader header = (K2ColumnHeader)sender;
            header.OnSearching -= new SearchEventHandler(header_OnSearching);
            header.OnSorting -= new SortEventHandler(header_OnSorting);
            header.Click -= new RoutedEventHandler(header_Click);
            header.OnSearching += new SearchEventHandler(header_OnSearching);
            header.OnSorting += new SortEventHandler(header_OnSorting);
            header.Click += new RoutedEventHandler(header_Click);          
        }

        /// <summary>
        /// Whether the user shift clicked the header
        /// </summary>
        private void header_Click(object sender, RoutedEventArgs e)
        {
            K2ColumnHeader header = (K2ColumnHeader)sender;
            
            // The cast requires ItemsSource to be a DataTable (through its DataView). It throws
            // before DataBind has run.
            BindingListCollectionView view = (BindingListCollectionView)CollectionViewSource.GetDefaultView(this.ItemsSource);

            // Each click flips the shared direction, so clicking a different column continues the
            // alternation instead of starting from Ascending.
            if(sortDirection == ListSortDirection.Descending)
                sortDirection = ListSortDirection.Ascending;
            else
                sortDirection = ListSortDirection.Descending;

            SortDescription sort = new SortDescription(header.DataField, sortDirection);
            // Clearing first keeps the sort to a single column.
            view.SortDescriptions.Clear(); 
            view.SortDescriptions.Add(sort);
            view.Refresh();



        }

        /// <summary>
        /// The call back 
        /// </summary>
        private void header_OnSorting(object sender, SortEventArgs args)
        {
            BindingListCollectionView view = (BindingListCollectionView)CollectionViewSource.GetDefaultView(this.ItemsSource);

            // Stores the direction from the header so that the next click toggles from it.
            sortDirection = args.SortDirection;

            SortDescription sort = new SortDescription(args.DataField, args.SortDirection);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(sort);
            view.Refresh();
        }

        private void header_OnSearching(object sender, SearchEventArgs args)
        {
            DoSearch(args, true);
        }

        /// <summary>
        /// Performs the searching and highlighting of the searched value
        /// </summary>
        private void DoSearch(SearchEventArgs args, bool doHighlight)
        {
            try
            {
                BindingListCollectionView view = (BindingListCollectionView)CollectionViewSource.GetDefaultView(this.ItemsSource);
                StringBuilder builder = new StringBuilder();
                int counter = 0;

                // Only Label and CheckBox columns take part in the filter. Other columns are
                // skipped, so any filter they had is dropped from the combined filter.
                foreach (object o in gridView.Columns)
                {
                    if (o is K2GridViewColumn)
                    {
                        K2GridViewColumn col = o as K2GridViewColumn;

                        if (col.DisplayType == ControlType.Label)
                        {
                            DoStringSearch(col, builder, args, ref counter);
                        }
                        else if(col.DisplayType == ControlType.CheckBox)
                        {
                            DoBooleanSearch(col, builder, args, ref counter);
                        }
                    }
                }

                // This is DataView RowFilter syntax, and it combines the filters of all columns.
                // For example: "Name LIKE '%ab%' AND Active = True". An empty string removes the
                // filter.
                view.CustomFilter = builder.ToString();

                // Highlighting is skipped for a null or empty value; the filter has already been
                // applied above.
                if (doHighlight && args.SearchValue != null && args.SearchValue.ToString() != string.Empty)
                {
                    //this event is called BEFORE the rows are redraw by the custom filter. This causes the highlight to not work. to prevent this, we call the highlight
                    //function when the application is on Idle due to ui rendering.
                    this.Dispatcher.BeginInvoke(new Action(() => FindGridViewRowPresenter(this, args.SearchValue.ToString()))
                                        , System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Performs a boolean search if the column being searched is a checkbox
        /// </summary>
        /// <param name="column"></param>
        /// <param name="builder"></param>
        /// <param name="args"></param>
        /// <param name="counter"></param>
        private void DoBooleanSearch(K2GridViewColumn column, StringBuilder builder, SearchEventArgs args, ref int counter)
        {
            if (!string.IsNullOrEmpty(column.DataField))
            {
                if (column.DataField == args.DataField)
                {
                    // Puts " AND " only between terms, never at the start.
                    if (counter > 0 && builder.ToString() != string.Empty)
                                builder.Append(" AND ");

                    // Boolean.Parse accepts only "true" or "false" (any case) and throws
                    // otherwise. For example, "true" gives "Active = True".
                    column.FilterString = args.DataField + " = " + Boolean.Parse(args.SearchValue.ToString());

                    builder.Append(column.FilterString);
                    counter++;
                }
                else
                {
                    // Other columns keep their last FilterString, so searches on several columns
                    // add up.
                    if (!string.IsNullOrEmpty(column.FilterString))
                    {
                        if (counter > 0 && builder.ToString() != string.Empty)
                            builder.Append(" AND ");
                     

                        builder.Append(column.FilterString);
                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Performs a string search if the column being searched is string based
        /// </summary>
        /// <param name="column"></param>
        /// <param name="builder"></param>
        /// <param name="args"></param>
        /// <param name="counter"></param>
        private void DoStringSearch(K2GridViewColumn column, StringBuilder builder, SearchEventArgs args, ref int counter)
        {
            if (!string.IsNullOrEmpty(column.DataField))
            {
                if (column.DataField == args.DataField)
                {
                    if (counter > 0 && builder.ToString() != string.Empty)
                        builder.Append(" AND ");

                    string like = string.Empty;
                    string endLike = string.Empty;
                    FilterType filtertype = FilterType.ContainsAny;

                    // A one-character search matches only at the start. For example, "a" gives
                    // "Name LIKE 'a%'", while "ab" gives "Name LIKE '%ab%'".
                    if (args.SearchValue.ToString().Length == 1)
                        filtertype = FilterType.StartsWith;

                    switch (filtertype)
                    {
                        case FilterType.ContainsAny:
                            like = " LIKE '%";
                            endLike = "%'";
                            break;
                        case FilterType.EndIn:
                            like = " LIKE '%";
                            endLike = "'";
                            break;
                        case FilterType.StartsWith:
                            like = " LIKE '";
                            endLike = "%'";
                            break;
                    }

                    // The stored FilterString is reused in later searches on other columns.
                    column.FilterString = args.DataField + like + EscapeLikeValue(args.SearchValue.ToString()) + endLike;

                    builder.Append(column.FilterString);
                    counter++;
                }
                else
                {
                    if (!string.IsNullOrEmpty(column.FilterString))
                    {
                        if (counter > 0 && builder.ToString() != string.Empty)
                            builder.Append(" AND ");
                     

                        builder.Append(column.FilterString);
                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Escapes quotes and wildcard characters so the value is matched literally within a LIKE filter
        /// </summary>
        /// <param name="value">The search value</param>
        private static string EscapeLikeValue(string value)
        {
            // For example, "O'Neil" becomes "O''Neil" and "50%" becomes "50[%]", so the quote ends
            // nothing and % matches literally.
            StringBuilder escaped = new StringBuilder();

            foreach (char c in value)
            {
                if (c == '\'')
                    escaped.Append("''");
                else if (c == '[' || c == ']' || c == '*' || c == '%')
                    escaped.Append('[').Append(c).Append(']');
                else
                    escaped.Append(c);
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Finds the GridViewRowPresenter of every row
        /// </summary>
        /// <param name="obj">The object to find</param>
        /// <param name="searchText">The search value</param>
        private void FindGridViewRowPresenter(DependencyObject obj, string searchText)
        {
            // Walks the whole visual tree below obj. Each GridViewRowPresenter it finds is
            // highlighted, and the walk then continues into its children as well.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var click = obj as GridViewRowPresenter;

                if (click != null)
                {
                    HighlightText(click as object, searchText);
                }

                FindGridViewRowPresenter(VisualTreeHelper.GetChild(obj, i), searchText);
            }
        }

        /// <summary>
        /// Highlight the text of the specifed UI object
        /// </summary>
        /// <param name="itx">The object to highlight</param>
        /// <param name="searchText">The search value</param>
        public static void HighlightText(object itx, string searchText)
        {
            // FieldPartRenderer subtrees are left alone. A TextBlock is rebuilt into runs, and any
            // other element is searched recursively for TextBlocks.
            if ((itx != null))
            {
                if (itx is FieldPartRenderer)
                    return;
                else if (itx is TextBlock)
                {
                    // The capturing group makes Split keep the matches. For example, "Hello" with
                    // "l" gives "He", "l", "", "l", "o". Matching ignores case.
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("(" + System.Text.RegularExpressions.Regex.Escape(searchText ?? string.Empty) + ")", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    TextBlock txbk = itx as TextBlock;

                    // An empty search replaces any earlier highlight runs with the plain text.
                    if (searchText.Length == 0)
                    {
                        string str = txbk.Text;
                        txbk.Inlines.Clear();
                        txbk.Inlines.Add(str);
                        return;
                    }

                    string[] split = reg.Split(txbk.Text);

                    /************************************************************************/
                    /* When searching for the string in the grid, we want to highlight it,
                     * but we have to remember to clear all Inlines within the textblock,
                     * or risk repeating text.
                     */
                    /************************************************************************/
                    txbk.Inlines.Clear();
                    foreach (string s in split)
                    {
                        // Each piece is tested again, so only the captured matches get the yellow
                        // background.
                        if (reg.Match(s).Success)
                        {
                            Run runx = new Run(s);
                            runx.Background = System.Windows.Media.Brushes.Yellow;
                            txbk.Inlines.Add(runx);
                        }
                        else
                        {
                            txbk.Inlines.Add(s);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itx as DependencyObject); i++)
                    {
                        HighlightText(VisualTreeHelper.GetChild(itx as DependencyObject, i), searchText);
                    }
                }
            }

        }
        #endregion
    }
}
