/*
 * Presents one row of a method-mapping screen: it shows a SmartObject method's display name beside
 * a list of five fixed methods and records which one the user picks. The constructor builds the
 * list as a DataTable inside a private DataSet, binds it and applies the caller's selected value.
 * SetDefault can later pick a method by its type key, and IsValid reports whether anything is
 * selected. The DataSet is held until Dispose clears and releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Wizards
{
    /// <summary>
    /// Interaction logic for MapAssocMethod.xaml
    /// </summary>
    public partial class MapAssocMethod : Canvas, IDisposable
    {
        /// <summary>
        /// Row index from the caller, returned unchanged by RowNumber.
        /// </summary>
        private Int32 _rowNumber;

        private DataSet _set;

        private Boolean _isDisposed;

        public MapAssocMethod(Int32 rowNumber, SmartMethodDefinition soMethod, String selectedValue)
        {
            _rowNumber = rowNumber;

            // Must run before any of the named controls below are used, since it creates them from
            // the markup.
            InitializeComponent();

            this.soMethodName.Text = soMethod.Metadata.DisplayName;
            this._set = new DataSet();
            DataTable methodlist = new DataTable("methodlist");
            methodlist.Columns.Add("name");
            methodlist.Columns.Add("displayname");
            methodlist.Columns.Add("type");
            _set.Tables.Add(methodlist);
            // The rows are added before binding, so the list already holds all five entries when
            // the caller's selected value is applied.
            InitializeTable(methodlist);

            this.methodsList.DataContext = methodlist;
            this.methodsList.SelectedValue = selectedValue;

            this.SmartObjectMethodName.Text = Associations.Resources.Resource.SmartObjectMethodName;
            this.MethodName.Text = Associations.Resources.Resource.SvcMethodName;
        }

        internal Int32 RowNumber
        {
            get { return _rowNumber; }
        }

        private void InitializeTable(DataTable table)
        {
            //count 1
            DataRow createMethod = table.NewRow();
            // Each row pairs a name with a type key that SetDefault searches. Save is keyed as
            // update, Load as read and GetList as list, and only GetList has a display name that
            // differs from its name.
            createMethod["name"] = "Create";
            createMethod["displayname"] = "Create";
            createMethod["type"] = "create";
            table.Rows.Add(createMethod);
            //count 2
            createMethod = table.NewRow();
            createMethod["name"] = "Save";
            createMethod["displayname"] = "Save";
            createMethod["type"] = "update";
            table.Rows.Add(createMethod);
            //count 3
            createMethod = table.NewRow();
            createMethod["name"] = "Load";
            createMethod["displayname"] = "Load";
            createMethod["type"] = "read";
            table.Rows.Add(createMethod);
            //count 4
            createMethod = table.NewRow();
            createMethod["name"] = "Delete";
            createMethod["displayname"] = "Delete";
            createMethod["type"] = "delete";
            table.Rows.Add(createMethod);
            //count 5
            createMethod = table.NewRow();
            createMethod["name"] = "GetList";
            createMethod["displayname"] = "Get List";
            createMethod["type"] = "list";
            table.Rows.Add(createMethod);
        }

        internal void SetDefault(string type)
        {
            // Single quotes are doubled so the value stays a literal inside the filter expression,
            // and null becomes an empty string. For example, type read gives the filter type
            // ='read', which matches the Load row, so Load becomes the selection. An unknown or
            // null type matches nothing and leaves the current selection as it was.
            DataRow[] _results = _set.Tables["methodlist"].Select("type ='" + (type ?? String.Empty).Replace("'", "''") + "'");
            if (_results.Length > 0)
            {
                this.methodsList.SelectedValue = _results[0]["name"];
            }
        }

        internal Boolean IsValid()
        {
            // SelectedIndex is -1 when nothing is selected, so any selected row counts as valid.
            if (this.methodsList.SelectedIndex > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
		/// Destructor
		/// </summary>
		~MapAssocMethod()
        {
            // On the finalizer path only the reference to the DataSet is dropped; the set is
            // neither cleared nor disposed, since other managed objects may already have been
            // finalized.
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Cleans up the allocations made in this instance
        /// </summary>
        public void Dispose()
        {
            if (this._isDisposed) return;
            this.Dispose(true);
            GC.SuppressFinalize(this);
            // do not re-order
            this._isDisposed = true;
        }

        /// <summary>
        /// Cleans up the allocations
        /// </summary>
        /// <param name="disposing">A boolean indicating whether this method is called
        /// from the Dispose or Finalize methods</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Each table's rows are emptied and then the set is disposed. The field is nulled on
            // both paths, so a repeated call skips this block.
            if (disposing && this._set != null)
            {
                for (Int32 i = 0; i < this._set.Tables.Count; i++)
                {
                    this._set.Tables[i].Rows.Clear();
                }

                this._set.Dispose();
            }

            this._set = null;
        }

        /// <summary>
        /// Returns whether to this instance is disposed or not
        /// </summary>
        public Boolean IsDisposed
        {
            get { return this._isDisposed; }
        }
    }
}
