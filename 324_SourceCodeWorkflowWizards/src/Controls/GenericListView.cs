using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Data;

namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// Rudimentary "datagrid".
    /// </summary>
    public partial class GenericListView : ListView
    {
        #region Variables

        /// <summary>
        /// A DataSet with exactly one table, "data". Every member here uses Tables[0], and the XAML
        /// binds ItemsSource to Tables[0] through DataContext.
        /// </summary>
        private DataSet _dataSet;

        #endregion

        public GenericListView()
            : base()
        {
            InitializeComponent();

            //set default view..
            this.View = new GridView();

            //initalize dataset that will hold our data..
            InitializeDataSet();
        }

        #region Methods

        /// <summary>
        /// Adds a new column to the view with width of 80 and datatype of "string".
        /// </summary>
        /// <param name="name">Column name.</param>
        public void AddColumn(string name)
        {
            AddColumn(name, 80);
        }

        /// <summary>
        /// Adds a new column to the view with datatype of "string".
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="width">Column width.</param>
        public void AddColumn(string name, double width)
        {
            AddColumn(name, width, typeof(string), true);
        }

        /// <summary>
        /// Adds a new column to the view with the specified datatype.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="width">Column width.</param>
        /// <param name="dataType">Datatype of column.</param>
        public void AddColumn(string name, double width, Type dataType)
        {
            AddColumn(name, width, dataType, true);
        }

        /// <summary>
        /// Adds a new column to the view with the specified datatype.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="width">Column width.</param>
        /// <param name="dataType">Datatype of column.</param>
        /// <param name="bind">Should the new column be bound to the datatable</param>
        public void AddColumn(string name, double width, Type dataType, bool bind)
        {
            // A duplicate name is silently ignored, so the table and the grid do not get a second
            // column with the same name.
            if (!this._dataSet.Tables[0].Columns.Contains(name))
            {
                //add column to table
                this._dataSet.Tables[0].Columns.Add(name, dataType);

                //add column to list view..
                GridViewColumn column = new GridViewColumn();
                column.Header = name;

                if (bind)
                {
                    // When bind is false the column shows a header but no cell values; the table
                    // still gets the column.
                    column.DisplayMemberBinding = new Binding(name);
                }

                column.Width = width;

                (this.View as GridView).Columns.Add(column);
            }
        }

        /// <summary>
        /// Adds column to datatable.
        /// </summary>
        /// <param name="name">Column name</param>
        public void AddColumnToTable(string name)
        {
            AddColumnToTable(name, typeof(string));
        }

        /// <summary>
        /// Adds column to datatable with specified datatype.
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="dataType">Datatype of column</param>
        public void AddColumnToTable(string name, Type dataType)
        {
            // Unlike AddColumn, this adds no visible grid column and does not check for
            // duplicates. DataTable throws if the name already exists.
            this._dataSet.Tables[0].Columns.Add(name, dataType);
        }

        /// <summary>
        /// Removes specified column from the table.
        /// </summary>
        /// <param name="name"></param>
        public void RemoveColumn(string name)
        {
            if (this._dataSet.Tables[0].Columns.Contains(name))
            {
                // The table column and the first GridView column with the same header are
                // removed.
                this._dataSet.Tables[0].Columns.Remove(name);

                GridView view = this.View as GridView;
                GridViewColumn column = view.Columns.FirstOrDefault(c => object.Equals(c.Header, name));
                if (column != null)
                {
                    view.Columns.Remove(column);
                }
            }
        }

        /// <summary>
        /// Removes all columns from the table.
        /// </summary>
        public void RemoveAllColumns()
        {
            // Clears the table columns and the GridView columns.
            this._dataSet.Tables[0].Columns.Clear();
            (this.View as GridView).Columns.Clear();
        }

        /// <summary>
        /// Sets the column width of the specified column.
        /// </summary>
        /// <param name="name">Column Name</param>
        /// <param name="width">Column Width</param>
        public void SetColumnWidth(string name, double width)
        {
            GridView view = this.View as GridView;

            for (int i = 0; i < view.Columns.Count; i++)
            {
                // Matches on the header text, which AddColumn sets to the column name. Only the
                // first match is resized, and an unknown name does nothing.
                if (view.Columns[i].Header.ToString() == name)
                {
                    view.Columns[i].Width = width;
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a new row to datatable. Row is added in order of params.
        /// </summary>
        /// <param name="data">data object depicting the content of a row.</param>
        public void AddRow(params object[] data)
        {
            // Values go in by position. For example, AddRow("a", "b") fills columns 0 and 1, and
            // later columns stay DBNull. Passing more values than there are columns throws from
            // the DataRow indexer.
            DataRow row = this._dataSet.Tables[0].NewRow();

            for (int i = 0; i < data.Length; i++)
            {
                row[i] = data[i];
            }

            this._dataSet.Tables[0].Rows.Add(row);
        }

        /// <summary>
        /// Clears row within the table.
        /// </summary>
        public void RemoveAllRows()
        {
            // DataSet.Clear removes every row but keeps the columns and the table.
            this._dataSet.Clear();
        }

        /// <summary>
        /// Returns whether the DataTable contains the specified column.
        /// </summary>
        /// <param name="name">Name of column.</param>
        /// <returns>true if contains, false if otherwise.</returns>
        public bool ContainsColumn(string name)
        {
            return this._dataSet.Tables[0].Columns.Contains(name);
        }

        #endregion

        #region Util Methods

        private void InitializeDataSet()
        {
            this._dataSet = new DataSet();
            this._dataSet.Tables.Add("data");
            this.DataContext = this._dataSet;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Accessor to the DataSet that contains the data.
        /// </summary>
        public DataSet Data
        {
            get {
                return _dataSet;
            }
        }

        /// <summary>
        /// Accessor to the Table that contains the data.
        /// </summary>
        public DataTable Table
        {
            get {
                return _dataSet.Tables[0];
            }
        }

        /// <summary>
        /// returns the row data by the specified index.
        /// </summary>
        public object this[int index]
        {
            // Returns the DataRow itself, not a copy; the index must lie within Rows.Count.
            get { return _dataSet.Tables[0].Rows[index]; }
        }

        /// <summary>
        /// Returns column by the specified name.
        /// </summary>
        public object this[string name]
        {
            get
            {
                for (int i = 0; i < _dataSet.Tables[0].Columns.Count; i++)
                {
                    // The name match is case-sensitive; null means no column has that name.
                    if (_dataSet.Tables[0].Columns[i].ColumnName.Equals(name))
                    {
                        return _dataSet.Tables[0].Columns[i];
                    }
                }

                return null;
            }
        }

        #endregion

    }
}
