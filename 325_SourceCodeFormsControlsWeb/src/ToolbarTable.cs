/*
 * Lays out toolbar items in a table whose rows and cells come from an assigned GridLayout, or,
 * when there is none, in a placeholder grid sized by Rows and Columns. RenderControl sets an
 * "InTable" flag in the current request's items, calls the base rendering, writes a freshly built
 * table in View or Preview state, and then removes the flag. CreateChildControls and RenderTable
 * take their row and cell ids from the GridLayout's GUIDs. Both hand the table to FillInControls,
 * which places a control in each cell that has a nested layout and pads empty cells with a
 * non-breaking space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Utilities;
using Control = System.Web.UI.Control;
using Unit = System.Web.UI.WebControls.Unit;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Summary description for ToobarTable.
    /// </summary>
    public class ToolbarTable : BaseControl, IGridLayoutControl, INamingContainer
    {
        /// <summary>
        /// Static and internal, so the request item store can be replaced by another
        /// IHttpContextItems implementation; all instances share it.
        /// </summary>
        internal static IHttpContextItems _httpContextItem = new HttpContextItems();
        /// <summary>
        /// Both default to 2 and are used only by RenderDefault, which runs when no GridLayout is
        /// set.
        /// </summary>
        private int _rows = 2;
        private int _columns = 2;
        GridLayout _gridLayout = null;

        public ToolbarTable()
        {
            base.Name = "ToolbarTable";
            base.FriendlyName = "ToolbarTable";
            base.StyleSheetName = "ToolbarTable";
        }

        public int Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                // Zero or negative values are ignored and the previous value is kept.
                if (value > 0)
                    _rows = value;
            }
        }
        
        public int Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                if (value > 0)
                    _columns = value;
            }
        }

        #region TableLayout Related Methods
        /// <summary>
        /// overriden main rendering method.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The flag is set before the base rendering and removed only at the end, so it sits in
            // the request items for everything rendered in between.
            RegisterInsideToolbarTable();

            base.RenderControl(writer);
            if (State == ControlState.View || State == ControlState.Preview)
            {
                // RenderTable needs the grid layout; without one, the default editor grid is
                // written instead.
                if (_gridLayout != null)
                {
                    PanelInternal panel = RenderTable();
                    // The panel is built fresh, outside the control tree, so it is given the page
                    // explicitly before rendering.
                    panel.Page = Page; 
                    panel.RenderControl(writer);
                }
                else
                {
                    TableInternal table = RenderDefault();
                    table.RenderControl(writer);
                }
            }

            DeregisterInsideToolbarTable();
        }

        /// <summary>
        /// Requires GridLayout to be set, because its rows are iterated directly; the table uses
        /// this control's id and the GUIDs of the rows and cells, and copies only the cell
        /// alignment styles.
        /// </summary>
        protected override void CreateChildControls()
        {
            int currRow = -1;
            int maxCol = -1;
            TableInternal table = new TableInternal();
            table.ControlID = this.ControlID;

            foreach (GridRow gridRow in this._gridLayout.Rows)
            {
                currRow++;
                int currCell = -1;
                TableRowInternal row = new TableRowInternal();
                row.ControlID = gridRow.Guid.ToString();
                foreach (GridCell cell in gridRow.Cells)
                {
                    currCell++;
                    TableCellInternal td = new TableCellInternal();
                    td.ControlID = cell.Guid.ToString();
                    // A set alignment has its enum name lowercased for the CSS value; null or
                    // NotSet adds no style.
                    if (cell.Style.VerticalAlign != null && cell.Style.VerticalAlign != SourceCode.Forms.Client.Styling.VerticalAlign.NotSet)
                        td.Style.Add("vertical-align", cell.Style.VerticalAlign.ToString().ToLowerInvariant());
                    if (cell.Style.TextAlign != null && cell.Style.TextAlign != SourceCode.Forms.Client.Styling.TextAlign.NotSet)
                        td.Style.Add("text-align", cell.Style.TextAlign.ToString().ToLowerInvariant());

                    row.Cells.Add(td);
                }
                if (currCell > maxCol)
                    maxCol = currCell;

                table.Rows.Add(row);
            }

            FillInControls(table);
            this.Controls.Add(table);
            base.CreateChildControls();
        }

        /// <summary>
        /// Builds a placeholder grid with random GUID ids; both loops run up to and including their
        /// bound, so the defaults of 2 rows and 2 columns give 3 rows of 3 cells.
        /// </summary>
        private TableInternal RenderDefault()
        {
            TableInternal table = new TableInternal();
            table.CssClass = "editor-table";
            table.ControlID = Guid.NewGuid().ToString();
            for (int i = 0; i <= _rows; i++)
            {
                //make a new row
                TableRowInternal row = new TableRowInternal();
                row.ControlID = Guid.NewGuid().ToString();
                row.CssClass = "editor-row";
                row.Attributes.Add("layouttype", "row");
                for (int j = 0; j <= _columns; j++)
                {
                    //make a new cell
                    TableCellInternal cell = new TableCellInternal();
                    cell.CssClass = "editor-cell droptarget";
                    cell.Attributes.Add("layouttype", "cell");
                    // Integer division sets the width: with 2 columns, 100 / 3 gives 33, written
                    // as "33%".
                    cell.Width = Unit.Percentage(100 / (_columns + 1)).ToString();

                    cell.ControlID = Guid.NewGuid().ToString();

                    Literal literal = new Literal();
                    literal.Text = "&nbsp;";
                    cell.Controls.Add(literal);
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Walks rows and cells as CreateChildControls does, but wraps the table in a panel that
        /// carries this control's id and the layout attributes, while the table itself gets a
        /// random GUID id and the editor classes.
        /// </summary>
        private PanelInternal RenderTable()
        {
            int currRow = -1;
            int maxCol = -1;
            PanelInternal outerPanel = new PanelInternal();
            outerPanel.ControlID = this.ControlID;
            outerPanel.Attributes.Add("layout", "Table");
            outerPanel.Attributes.Add("layouttype", "layoutcontainer");

            TableInternal table = new TableInternal();
            table.ControlID = Guid.NewGuid().ToString();
            table.CssClass = "editor-table";

            foreach (GridRow gridRow in this._gridLayout.Rows)
            {
                currRow++;
                int currCell = -1;
                TableRowInternal row = new TableRowInternal();
                row.ControlID = gridRow.Guid.ToString();
                // Properties are applied first, so the CssClass assigned afterwards replaces any
                // class the properties set.
                ControlUtils.Instance.ApplyProperties(row, gridRow.Properties);
                row.CssClass = "editor-row";
                row.Attributes.Add("layouttype", "row");
                foreach (GridCell cell in gridRow.Cells)
                {
                    currCell++;
                    TableCellInternal td = new TableCellInternal();
                    ControlUtils.Instance.ApplyProperties(td, cell.Properties);
                    td.CssClass = "editor-cell droptarget toolbar";
                    td.Attributes.Add("layouttype", "cell");
                    if (cell.Style.VerticalAlign != null && cell.Style.VerticalAlign != SourceCode.Forms.Client.Styling.VerticalAlign.NotSet)
                        td.Style.Add("vertical-align", cell.Style.VerticalAlign.ToString().ToLowerInvariant());
                    if (cell.Style.TextAlign != null && cell.Style.TextAlign != SourceCode.Forms.Client.Styling.TextAlign.NotSet)
                        td.Style.Add("text-align", cell.Style.TextAlign.ToString().ToLowerInvariant());
                    td.ControlID = cell.Guid.ToString();
                    row.Cells.Add(td);
                }
                if (currCell > maxCol)
                    maxCol = currCell;
                table.Rows.Add(row);
            }

            FillInControls(table);
            outerPanel.Controls.Add(table);

            return outerPanel;
        }

        /// <summary>
        /// renders all editors into the proper spots in the layout.
        /// </summary>
        private void FillInControls(TableInternal mainTable)
        {
            // r and c track positions in the GridLayout; this relies on mainTable having been
            // built from the same rows and cells in the same order, so the indices match.
            int r = 0, c = 0;

            foreach (GridRow gridRow in this._gridLayout.Rows)
            {
                c = 0;
                foreach (GridCell cell in gridRow.Cells)
                {
                    // Only cells with a nested layout get a control, resolved from the layout's
                    // full type name, and it inherits the parent-enabled flag, file path and
                    // state.
                    if (cell.Layout != null)
                    {
                        IControl menuItem = ControlUtils.Instance.RetrieveControl(cell.Layout.Type.FullName);
                        menuItem.IsParentEnabled = base.IsParentEnabled;
                        menuItem.FilePath = this.FilePath;

                        // The control is cast to the interface that matches its layout type and
                        // given the layout; any other layout type leaves it without one.
                        switch (cell.Layout.LayoutType)
                        {
                            case LayoutType.Flow:
                                ((IFlowLayoutControl)menuItem).FlowLayout = cell.Layout as FlowLayout;
                                break;
                            case LayoutType.Grid:
                                ((IGridLayoutControl)menuItem).GridLayout = cell.Layout as GridLayout;
                                break;
                            case LayoutType.Section:
                                ((ISectionLayoutControl)menuItem).SectionLayout = cell.Layout as SectionLayout;
                                break;
                        }
                        menuItem.State = this.State;
                        mainTable.Rows[r].Cells[c].Controls.Add(menuItem as Control);
                    }
                    // c advances for every cell, including cells without a layout, so it stays
                    // aligned with the table.
                    c++;
                }
                r++;
            }

            // A second pass puts a non-breaking space in every cell that is still empty.
            foreach (TableRowInternal tr in mainTable.Rows)
            {
                foreach (TableCellInternal td in tr.Cells)
                {
                    if (td.Controls.Count == 0)
                    {
                        Literal literal = new Literal();
                        literal.Text = "&nbsp;";
                        td.Controls.Add(literal);
                    }
                }
            }
        }

        private void RegisterInsideToolbarTable()
        {
            IHttpContextItems x = _httpContextItem;

            // The key is added only when absent, because IDictionary.Add throws on a duplicate
            // key.
            if (!x.Items.Contains("InTable"))
            {
                x.Items.Add("InTable", true);
            }
        }

        private void DeregisterInsideToolbarTable()
        {
            IHttpContextItems x = _httpContextItem;
            if (x.Items.Contains("InTable"))
            {
                x.Items.Remove("InTable");
            }

        }

        #endregion


        #region IGridLayoutControl Members

        /// <summary>
        /// Hidden from the property browser; assigning null makes RenderControl fall back to the
        /// default grid.
        /// </summary>
        [Browsable(false)]
        public GridLayout GridLayout
        {
            get
            {
                return this._gridLayout;
            }
            set
            {
                this._gridLayout = value;
            }
        }

        #endregion
    }
}
