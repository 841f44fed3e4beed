/*
 * Builds each GridView row's selector cell: a one-row, two-cell table with a checkbox in the first
 * cell and a K2FilterMenu in the second. Property values set before InstantiateIn are copied into
 * each new menu, and HiddenMenuItems and DisabledMenuItems are also pushed into the current menu
 * when they change. During row data binding, the checkbox gets a "tokenvalues" attribute built
 * from the row's columns as TokenNameAndValueFields directs. If the DataField column is a string
 * with a value, the menu gets its HTML-encoded, highlighted text. One template instance serves
 * every row, so box and menuTable are reassigned to whichever row's controls were created or bound
 * last.
 */
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.SharePoint.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    class K2MenuSelectorTemplate : ITemplate
    {
        /// <summary>
        /// Points to the menu most recently created or data-bound, not to one fixed control.
        /// </summary>
        K2FilterMenu menuTable;
        HtmlInputCheckBox box;
        Table tbl;
        string _menuTemplateId;
        MenuTemplate _menuTemplate;
        string _tokenNameAndValueFields;
        string _hiddenMenuItems;
        string _disabledMenuItems;
        private string dataField;
        private string _sortExpression;
        private bool autoPostBack;
        private string _searchText = string.Empty;

        private bool readOnly=true;

        public K2MenuSelectorTemplate()
            :base()
        {
        }

        #region Properties

        public string MenuTemplateId
        {
            get
            {
                return _menuTemplateId;
            }
            set
            {
                _menuTemplateId = value;
            }
        }

        public MenuTemplate MenuTemplate
        {
            get
            {
                return _menuTemplate;
            }
            set
            {
                _menuTemplate = value;
            }
        }

        public string TokenNameAndValueFields
        {
            get
            {
                return _tokenNameAndValueFields;
            }
            set
            {
                _tokenNameAndValueFields = value;
            }
        }

        public string HiddenMenuItems
        {
            get
            {
                return _hiddenMenuItems;
            }
            set
            {
                _hiddenMenuItems = value;
                // This forwards only after InstantiateIn has created a menu. Earlier values are
                // applied when the menu is created.
                if (this.menuTable != null)
                {
                    this.menuTable.HiddenMenuItems = value;
                }
            }
        }

        public string DisabledMenuItems
        {
            get
            {
                return _disabledMenuItems;
            }
            set
            {
                _disabledMenuItems = value;
                if (this.menuTable != null)
                {
                    this.menuTable.DisabledMenuItems = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Called once per row container, and each call creates new controls. The DataBinding
        /// handlers attached here run later, when the grid binds that row.
        /// </summary>
        void ITemplate.InstantiateIn(Control container)
        {            
            this.tbl = new Table();
            this.tbl.CellPadding = 0;
            this.tbl.CellSpacing = 0;
            this.tbl.Width = new Unit(100, UnitType.Percentage);
            this.tbl.Rows.Add(new TableRow());
            this.tbl.Rows[0].Cells.Add(new TableCell());
            this.tbl.Rows[0].Cells.Add(new TableCell());

            this.menuTable = new K2FilterMenu();
            this.menuTable.TokenValues = _tokenNameAndValueFields;
            this.menuTable.TemplateId = this._menuTemplateId;
            // The menu's row-specific template id and text are filled in only when this handler
            // runs at data-binding time.
            this.menuTable.DataBinding += new EventHandler( this.lilTable_DataBinding );
            if ( _hiddenMenuItems != null )
            {
                this.menuTable.HiddenMenuItems = this._hiddenMenuItems;
            }

            if (_disabledMenuItems != null)
            {
                this.menuTable.DisabledMenuItems = this._disabledMenuItems;
            }

            this.box = new HtmlInputCheckBox();            
            // Every row uses the same ID; ASP.NET keeps them distinct through each row's naming
            // container.
            this.box.ID = "Selector";
            this.box.DataBinding += new EventHandler(box_DataBinding);            
            this.tbl.Rows[0].Cells[0].Controls.Add(this.box);

            this.tbl.Rows[0].Cells[1].Controls.Add( this.menuTable );                                    

            container.Controls.Add( this.tbl );
        }

        public string DataField
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }

        public string SortExpression
        {
            get
            {
                return this._sortExpression;
            }
            set
            {
                this._sortExpression = value;
            }
        }

        public bool AutoPostBack
        {
            get
            {
                return autoPostBack;
            }
            set 
            {
                autoPostBack = value;
            }
        }

        /// <summary>
        /// Builds name/value pairs from the row. For example, "Id=ID,Name=Title" on a row with ID 5
        /// and Title Foo gives "Id☺5☻Name☺Foo": ☺ joins a name to its value and ☻ separates pairs.
        /// Each entry needs text on both sides of '=', and the column after '=' must exist in the
        /// row.
        /// </summary>
        private string GetTokenNames(DataRowView DRV)
        { 
            string returnValue = string.Empty;
            // Returns an empty string when the setting is empty or holds neither a comma nor an
            // '='. A single "name=field" pair with no comma produces one pair.
            if ((!string.IsNullOrEmpty(_tokenNameAndValueFields) )&& (_tokenNameAndValueFields.Contains(",") || _tokenNameAndValueFields.Contains("=")))
            {
                string[] tokens = _tokenNameAndValueFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Marks the first pair, so the ☻ separator goes only between pairs and never at
                // the start.
                bool flag = true;
                foreach (string t in tokens)
                {
                    string[] s = t.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (flag)
                    {
                        // Indexing DRV by the column name gives that row's cell value.
                        returnValue =returnValue + s[0]+"☺" + DRV[s[1]].ToString();
                        flag = false;
                    }
                    else
                    {
                        returnValue = returnValue + "☻" + s[0] + "☺" + DRV[s[1]].ToString(); 
                    }
                }
            
            }
            return returnValue;
        }

        private void box_DataBinding(object sender, EventArgs e)
        {
            this.box = (HtmlInputCheckBox)sender;
            // Only checkboxes whose naming container is a GridViewRow get the attribute. In any
            // other container the attribute is left off.
            if ( this.box.NamingContainer is GridViewRow )
            {
                GridViewRow gridViewRow = (GridViewRow)this.box.NamingContainer;                
                this.box.Attributes.Add("tokenvalues", this.GetTokenNames((DataRowView)gridViewRow.DataItem));
            }
        }

        private void lilTable_DataBinding( object sender, EventArgs e )
        {
            // Both casts assume the menu sits in a GridViewRow whose DataItem is a DataRowView.
            this.menuTable = (K2FilterMenu)sender;            
            GridViewRow gridViewRow = (GridViewRow)this.menuTable.NamingContainer;

            // Reapplies the template id at bind time, so a MenuTemplateId set after instantiation
            // still reaches each row's menu.
            if ( !string.IsNullOrEmpty( this._menuTemplateId ) )
            {
                this.menuTable.TemplateId = this._menuTemplateId;
            }

            DataRowView rowView = (DataRowView)gridViewRow.DataItem;
            string value = rowView[this.dataField].ToString();
            // The type comes from the underlying table's column definition, not from the cell
            // value, so a null cell in a string column is still treated as a string.
            Type columnType = rowView.DataView.Table.Columns[this.dataField].DataType;
            // Empty values and non-string columns leave the menu's innerHTML untouched.
            if (value.Length > 0)
            {
                string typeName = columnType.ToString();
                if (typeName == "System.String" && value != string.Empty)
                {
                    // The search text and the value are both HTML-encoded before they go to
                    // Highlight, so markup in the data shows as text. A blank image follows the
                    // highlighted text.
                    this.menuTable.innerHTML = Utilities.Utility.Highlight("", HttpUtility.HtmlEncode(_searchText), HttpUtility.HtmlEncode(value))
                                  + "<img src=\"/_layouts/images/blank.gif\" border=\"0\" alt=\"Use SHIFT+ENTER to open the menu (new window).\" />";
                }
            }
        }

        /// <summary>
        /// Write-only; the stored text takes effect at the next row data binding.
        /// </summary>
        public string SearchText
        {
            set
            {
                _searchText = value;
            }
        }
    }
}
