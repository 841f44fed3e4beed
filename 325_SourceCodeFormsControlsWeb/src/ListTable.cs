/*
 * Builds a list-style table control from a grid layout. At run time CreateChildControls turns each
 * grid row into a table row and fills the cells with child controls through FillInControls. It
 * then moves the first row into a THead, empty rows and rows holding an aggregation control into a
 * TFoot, and the rest into a TBody. Five Configure methods then rework that three-section table in
 * a fixed order, and later steps read cell counts and class names left by earlier ones. In Design
 * and View state RenderControl skips the child tree and writes editor markup from RenderListTable,
 * or a plain grid from RenderDefault when no layout is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Client;
using ControlState = SourceCode.Forms.Controls.Web.Shared.ControlState;
using SourceCode.Forms.Controls.Web.Properties;
using Control = System.Web.UI.Control;
using Panel = System.Web.UI.WebControls.Panel;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Acts as a grid layout host: GridLayout carries the rows and cells it lays out, while Rows
    /// and Columns only size the placeholder grid drawn when no layout is set.
    /// </summary>
    public class ListTable : BaseControl, IGridLayoutControl
    {
        #region fields
        /// <summary>
        /// Row and column counts are read only by RenderDefault, which draws one more of each than
        /// the stored value.
        /// </summary>
        int _rows = 2;
        int _columns = 2;
        /// <summary>
        /// Set from outside through the GridLayout property; CreateChildControls reads it directly,
        /// while RenderControl falls back to RenderDefault when it is null.
        /// </summary>
        GridLayout _gridLayout = null;
        #endregion

        public ListTable() : base()
        {
			ControlHelper.HandleExtraPaths(this, null, null, null, null);
            Name = "ListTable";
            FriendlyName = "ListTable";
            StyleSheetName = "ListTable";
		}

        #region properties
        public int Rows
        {
            get { return _rows; }
            // Zero or negative values are ignored, so the last positive value (2 by default)
            // stays.
            set { if (value > 0) _rows = value; }
        }

        public int Columns
        {
            get { return _columns; }
            set { if (value > 0) _columns = value; }
        }

        public GridLayout GridLayout
        {
            get { return _gridLayout; }
            set { _gridLayout = value; }
        }
        #endregion

        /// <summary>
        /// Needs a non-null GridLayout with at least one row, because the first built row is moved
        /// into the header unconditionally.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            int extraRows = -1;
            int extraColumns = -1;

            // Temporary table: its rows are built here and later moved into headTable's sections,
            // leaving it empty.
            TableInternal mainTable = new TableInternal(GridLayout);
            mainTable.CellPadding = 1;
            mainTable.CellSpacing = 0;
            mainTable.Width = Unit.Percentage(100).ToString();
            mainTable.ControlID = ControlID;
            // One table row per grid row and one cell per grid cell, in the same order, so
            // FillInControls can later match them by index.
            foreach (GridRow row in GridLayout.Rows)
            {
                extraRows++;
                int colCount = -1;
                TableRowInternal tableRow = new TableRowInternal();
                ControlUtils.Instance.ApplyProperties(tableRow, row.Properties);
                tableRow.ControlID = row.Guid.ToString();
                bool firstRow = false;
                foreach (GridCell cell in row.Cells)
                {
                    colCount++;
                    TableCellInternal tableCell = new TableCellInternal();
                    // A cell with a matching column definition takes its size; cells past the
                    // defined columns share 100% evenly, rounded to whole percents.
                    if (GridLayout.Columns.Count > colCount)
                    {
                        firstRow = true;
                        tableCell.Width = Unit.Parse(GridLayout.Columns[colCount].Size, System.Globalization.CultureInfo.InvariantCulture).ToString();
                    }
                    else
                        tableCell.Width = Unit.Percentage(Math.Round(100.0 / row.Cells.Count, 0)).ToString();
                    tableCell.ControlID = cell.Guid.ToString();
                    tableRow.Cells.Add(tableCell);
                }

                // firstRow stays false only when no cell in the row had a column definition, so
                // every width came from the even split and rounding can leave the row short; the
                // last cell then takes the shortfall. Example: 3 cells round to 33% each,
                // totalling 99, so the last becomes 100 - 99 + 33 = 34%. With 6 cells, 17% each
                // totals 102, which is not below 100, so nothing changes.
                if (!firstRow)
                {
                    double tempCheck = Math.Round(100.0 / row.Cells.Count, 0) * row.Cells.Count;
                    if (tempCheck < 100)
                        tableRow.Cells[tableRow.Cells.Count - 1].Width = new Unit(100 - tempCheck + Math.Round(100.0 / row.Cells.Count, 0), UnitType.Percentage).ToString();
                }
                if (colCount > extraColumns)
                    extraColumns = colCount;
                mainTable.Rows.Add(tableRow);
            }

            // Runs before the rows are split into sections, so every cell then holds at least one
            // control, which CheckIfFooter and the Configure methods read as Controls[0].
            FillInControls(mainTable);

            TableInternal table = mainTable;

            //Added to support Capture Lists
            HtmlGenericControlInternal headTable = new HtmlGenericControlInternal();
            // Outer table that replaces mainTable in the output; its sections sit at child indexes
            // 0 (THead), 1 (TBody) and 2 (TFoot), and the Configure methods address them by
            // position, so the order of these Add calls must stay.
            headTable.TagName = "Table";
            headTable.Attributes.Add("class", "list-view");
            headTable.Attributes.Add("cellSpacing", "0");
            headTable.Attributes.Add("cellPadding", "0");
            headTable.Attributes.Add("width", "100%");
            headTable.ControlID = ControlID;
            
            HtmlGenericControlInternal headerSection = new HtmlGenericControlInternal();
            headerSection.ControlID = ControlID + "head";
            headerSection.TagName = "THead";
            headTable.Controls.Add(headerSection);

            HtmlGenericControlInternal bodySection = new HtmlGenericControlInternal();
            bodySection.TagName = "TBody";
            bodySection.ControlID = ControlID + "body";
            headTable.Controls.Add(bodySection);

            HtmlGenericControlInternal footerSection = new HtmlGenericControlInternal();
            footerSection.TagName = "TFoot";
            footerSection.ControlID = ControlID + "footer";
            headTable.Controls.Add(footerSection);

            this.Controls.Add(headTable);

            // The first grid row always becomes the header, whatever it contains. Adding a control
            // to a new parent takes it out of its old parent's collection, so each Add shrinks
            // table.Rows; the while loop relies on that to reach zero while always reading
            // Rows[0].
            headerSection.Controls.Add(table.Rows[0]);
            while (table.Rows.Count > 0)
            {
                // Rows keep grid order inside each section; an empty or aggregation row goes to
                // the footer even when body rows follow it.
                bool isFooter = CheckIfFooter(table.Rows[0]);
                if (!isFooter) 
                    bodySection.Controls.Add(table.Rows[0]); 
                else
                    footerSection.Controls.Add(table.Rows[0]);
            }

            // Order matters: ContentSection sets the row-border-left class that the aggregation
            // step moves onto its new first column, the paging row takes its span from the header
            // row as it is at that call, and the header step's spacer check looks for the
            // capture-list class given to hover cells.
            ConfigureContentSection(headTable);
            ConfigureFooterAggregationSection(headTable);
            ConfigureFooterPagingSection(headTable);
            ConfigureHeaderSection(headTable);
            ConfigureEndSection(headTable);
        }

        /// <summary>
        /// In Design and View state the output comes from controls built on the spot; they are
        /// never added to this control, so each gets Page set by hand before rendering. Other
        /// states render the children built in CreateChildControls.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (this.State == ControlState.Design || this.State == ControlState.View)
            {
                if (_gridLayout != null)
                {
                    PanelInternal mainPanel = RenderListTable();
                    mainPanel.Page = this.Page;
                    mainPanel.RenderControl(writer);
                }
                else
                {
                    TableInternal mainTable = RenderDefault();
                    mainTable.Page = this.Page;
                    mainTable.RenderControl(writer);
                }
            }
            else
                base.RenderControl(writer);
        }

        /// <summary>
        /// Drops every space-separated class starting with "align-" and keeps the rest, each
        /// followed by a space; for example "cell align-left wide" becomes "cell wide ".
        /// </summary>
        string ClearAlignmentClassFromCss(string css)
        {
            var cssItems = css.Split(new char[] { ' ' });
            var builder = new System.Text.StringBuilder();
            foreach (var item in cssItems)
            {
                if (item.StartsWith("align-"))
                    continue;

                builder.Append(item);
                builder.Append(" ");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds editor markup for the layout: a controlwrapper panel holding a resize panel
        /// holding the table, with layouttype attributes on panel, rows and cells. Unlike
        /// CreateChildControls it keeps all rows in one table, styles rows by their Template
        /// property and does not balance the even split, so 3 undefined cells get 100 / 3 = 33%
        /// each by integer division.
        /// </summary>
        PanelInternal RenderListTable()
        {
            int extraRows = -1;
            int extraColumns = -1;

            PanelInternal mainPanel = new PanelInternal();
            mainPanel.ControlID = ControlID;
            mainPanel.CssClass = "controlwrapper";
            mainPanel.Attributes.Add("layout", "Table");
            mainPanel.Attributes.Add("layouttype", "layoutcontainer");
            PanelInternal resizePanel = new PanelInternal();
            resizePanel.ControlID = "resize_" + ControlID;
            resizePanel.CssClass = "resizewrapper";
            mainPanel.Controls.Add(resizePanel);

            TableInternal mainTable = new TableInternal(_gridLayout);
            mainTable.CellPadding = 1;
            mainTable.CellSpacing = 0;
            mainTable.Width = Unit.Percentage(100).ToString();
            // A fresh GUID on each render, so this table's id differs from one render to the next.
            mainTable.ControlID = Guid.NewGuid().ToString();
            mainTable.CssClass = "editor-table";
            
            foreach (GridRow row in GridLayout.Rows)
            {
                extraRows++;
                int colCount = -1;
                TableRowInternal tableRow = new TableRowInternal();
                tableRow.ControlID = row.Guid.ToString();
                ControlUtils.Instance.ApplyProperties(tableRow, row.Properties);
                // A Template value other than the four listed leaves the row's class untouched
                // here.
                switch (row.Properties["Template"])
                {
                    case "Header":
                        tableRow.CssClass = "editor-row header list-view-item";
                        break;
                    case "Footer":
                        tableRow.CssClass = "editor-row footer list-view-item";
                        break;
                    case "Display":
                        tableRow.CssClass = "editor-row list-view-item";
                        break;
                    case "Edit":
                        tableRow.CssClass = "editor-row";
                        break;
                }
                tableRow.Attributes.Add("layouttype", "row");
                foreach (GridCell cell in row.Cells)
                {
                    colCount++;
                    TableCellInternal tableCell = new TableCellInternal();
                    ControlUtils.Instance.ApplyProperties(tableCell, cell.Properties);
                    // extraRows is 0 only for the first grid row, whose cells get the header and
                    // droptarget classes.
                    if (extraRows == 0)
                    {
                        tableCell.CssClass = "header editor-cell droptarget";
                    }
                    else
                    {
                        tableCell.CssClass = "editor-cell";
                    }
                    tableCell.Attributes.Add("layouttype", "cell");
                    // Alignment becomes an inline style only when it differs from the defaults,
                    // NotSet for vertical and Left for text.
                    if (cell.Style.VerticalAlign != null && cell.Style.VerticalAlign != SourceCode.Forms.Client.Styling.VerticalAlign.NotSet)
                        tableCell.Style.Add("vertical-align", cell.Style.VerticalAlign.ToString().ToLowerInvariant());
                    if (cell.Style.TextAlign != null && cell.Style.TextAlign != SourceCode.Forms.Client.Styling.TextAlign.Left)
                        tableCell.Style.Add("text-align", cell.Style.TextAlign.ToString().ToLowerInvariant());

                    if (GridLayout.Columns.Count > colCount)
                        tableCell.Width = Unit.Parse(GridLayout.Columns[colCount].Size, CultureInfo.InvariantCulture).ToString();
                    else
                        tableCell.Width = Unit.Percentage(100 / row.Cells.Count).ToString();
                    tableCell.ControlID = cell.Guid.ToString();
                    tableRow.Cells.Add(tableCell);
                }
                if (colCount > extraColumns)
                    extraColumns = colCount;
                mainTable.Rows.Add(tableRow);
            }
            
            // Cells are filled the same way as at run time, so each empty cell shows a
            // non-breaking space.
            FillInControls(mainTable);
            resizePanel.Controls.Add(mainTable);

            return mainPanel;
        }

        /// <summary>
        /// Maps the layout's text alignment onto the web control enum; null and any value other
        /// than Left, Center or Right give NotSet.
        /// </summary>
        private HorizontalAlign Parse(SourceCode.Forms.Client.Styling.TextAlign? alignment)
        {
            if (alignment == null)
            {
                return HorizontalAlign.NotSet;
            }

            switch (alignment.Value)
            {
                case SourceCode.Forms.Client.Styling.TextAlign.Left:
                    return HorizontalAlign.Left;
                case SourceCode.Forms.Client.Styling.TextAlign.Center:
                    return HorizontalAlign.Center;
                case SourceCode.Forms.Client.Styling.TextAlign.Right:
                    return HorizontalAlign.Right;                
            }

            return HorizontalAlign.NotSet;
        }

        /// <summary>
        /// Returns true as soon as a cell's first control is a flow layout whose first item's
        /// control type name contains "Aggregation". Otherwise it is true only when every cell
        /// holds just the "&amp;nbsp;" literal that FillInControls puts in empty cells; a row with
        /// no cells also counts. Each cell must have a first control, and such a flow layout must
        /// have at least one item.
        /// </summary>
        private bool CheckIfFooter(HtmlTableRow tableRow)
        {
            bool flag = true;
            for (int i = 0; i < tableRow.Cells.Count; i++)
            {
                if (tableRow.Cells[i].Controls[0] as IFlowLayoutControl != null)
                {
                    if((tableRow.Cells[i].Controls[0] as IFlowLayoutControl).FlowLayout.Items[0].Control.Type.Name.Contains("Aggregation"))
                    {
                        return true;
                    }
                }

                // One cell with real content clears flag, but the loop goes on so that a later
                // aggregation cell can still return true.
                if ((tableRow.Cells[i].Controls[0] as Literal == null) || ((tableRow.Cells[i].Controls[0] as Literal).Text != "&nbsp;"))
                {
                    flag = false;
                }
            }
            if (flag) return true;
            else return false;
        } 

        /// <summary>
        /// Works on the first THead row only when it is a TableRow. It pads the header with spacer
        /// cells on the left and right as needed, widens cells in the TBody and TFoot rows so they
        /// line up, then sets the header classes and wraps non-literal cell content in a Panel.
        /// </summary>
        private void ConfigureHeaderSection(HtmlGenericControlInternal table)
        {
            TableRow tableRow = table.Controls[0].Controls[0] as TableRow;
            if (tableRow != null)
            {
                // A single-cell header gets a leading spacer; in the other sections a multi-cell
                // row marks its first cell with colSpan 2, and a single-cell row spans the new
                // header width, for example 2 after one cell plus the spacer.
                if (tableRow.Cells.Count == 1)
                {
                    TableCell tableCell = new TableCell();
                    tableCell.Text = "&nbsp;";
                    tableRow.Cells.AddAt(0, tableCell);
                    int count1 = tableRow.Cells.Count;
                    // Starts at 1 to skip the THead; every row in TBody and TFoot is expected to
                    // be a TableRow.
                    for (int i = 1; i < table.Controls.Count; i++)
                    {
                        for (int j = 0; j < table.Controls[i].Controls.Count; j++)
                        {
                            TableRow tempRow = table.Controls[i].Controls[j] as TableRow;
                            if (tempRow.Cells.Count > 1)
                            {
                                tempRow.Cells[0].Attributes.Add("colSpan", "2");                             
                            }
                            else
                            {
                                tempRow.Cells[0].ColumnSpan = count1;                                
                            }    
                        }
                    }
                }

                // A trailing 5px spacer is added when the last header cell has content or is a
                // capture-list cell, such as the hover cell from ConfigureContentSection; the
                // other rows compensate at their last cell the same way.
                if ((tableRow.Cells[tableRow.Cells.Count - 1].Controls.Count != 0) || (tableRow.Cells[tableRow.Cells.Count - 1].CssClass.Contains("capture-list")))
                {
                    TableCell tableCell = new TableCell();
                    tableCell.Text = "&nbsp;";
                    tableCell.Width = Unit.Pixel(5);
                    tableRow.Cells.Add(tableCell);
                    int count2 = tableRow.Cells.Count;
                    for (int i = 1; i < table.Controls.Count; i++)
                    {
                        for (int j = 0; j < table.Controls[i].Controls.Count; j++)
                        {
                            TableRow tempRow = table.Controls[i].Controls[j] as TableRow;
                            if (tempRow.Cells.Count > 1)
                            {
                                tempRow.Cells[tempRow.Cells.Count - 1].Attributes.Add("colSpan", "2");
                            }
                            else
                            {
                                tempRow.Cells[0].ColumnSpan = count2;
                            }   
                        }
                    }
                }

                tableRow.CssClass = "list-view-header";
                tableRow.Cells[0].CssClass = "list-view-header-l";

                Literal literal = new Literal();
                literal.Text = "&nbsp;";
                // The first cell becomes a 5px left edge; a literal is appended even if the cell
                // already has content.
                tableRow.Cells[0].Width = Unit.Pixel(5);
                tableRow.Cells[0].Controls.Add(literal);
                tableRow.Cells[tableRow.Cells.Count - 1].CssClass = "list-view-header-r";
                for (int i = 0; i < tableRow.Cells.Count; i++)
                {
                    tableRow.Cells[i].CssClass += " list-view-cell";
                    // Cells whose first control is a literal stay as they are; others have all
                    // their controls moved into one Panel.
                    if (tableRow.Cells[i].Controls.Count > 0 && !(tableRow.Cells[i].Controls[0] is Literal))
                    {
                        Panel panel = new Panel();
                        // Walks backwards and inserts at 0: moving a control removes it from the
                        // cell, so indexes below j stay valid and the original order is kept.
                        // Controls A, B, C go in as [C], then [B, C], then [A, B, C].
                        for (int j = (tableRow.Cells[i].Controls.Count - 1); j >= 0; j--)
                        {
                            panel.Controls.AddAt(0,tableRow.Cells[i].Controls[j]);
                        }
                        tableRow.Cells[i].Controls.Clear();
                        tableRow.Cells[i].Controls.Add(panel);
                    }
                }
            }
        }

        /// <summary>
        /// Only acts when the TFoot already has rows. It reads six flags from the first footer
        /// row's flow layout controls, adds a new first column to every row of all three sections,
        /// then either turns the first footer row into a hidden aggregation row with sum, average,
        /// count, minimum, maximum and product panels, or just hides that row.
        /// </summary>
        private void ConfigureFooterAggregationSection(HtmlGenericControlInternal table)
        {
            HtmlGenericControlInternal footer = table.Controls[2] as HtmlGenericControlInternal;

            if (footer.Controls.Count > 0)
            {
                #region SumAverageCount
                bool doSummary = false;
                bool doAverage = false;
                bool doCount = false;
                bool doMinimum = false;
                bool doMaximum = false;
                bool doProduct = false;

                TableRow aggregationRow = footer.Controls[0] as TableRow;

                // A flag is set once any cell's first flow item control has the matching property
                // equal to "true" in any letter case; later cells can only turn flags on, never
                // off.
                for (int i = 0; i < footer.Controls[0].Controls.Count; i++)
                {
                    TableCellInternal cell = footer.Controls[0].Controls[i] as TableCellInternal;
                    if (cell != null && cell.Controls.Count > 0)
                    {
                        IFlowLayoutControl flowControl = cell.Controls[0] as IFlowLayoutControl;
                        if(flowControl != null)
                        {
                            // Copying the properties into a dictionary lets each key be tested
                            // with ContainsKey before it is read.
                            Dictionary<string, string> controlProperties = new Dictionary<string, string>();
                            foreach(string key in flowControl.FlowLayout.Items[0].Control.Properties)
                            {
                                controlProperties.Add(key, flowControl.FlowLayout.Items[0].Control.Properties[key]);                                
                            }

                            if (!doSummary)
                            {
                                if (controlProperties.ContainsKey("DoSummary") && (controlProperties["DoSummary"].ToLower() == "true"))
                                {
                                    doSummary = true;
                                }
                            }
                            if (!doAverage)
                            {
                                if (controlProperties.ContainsKey("DoAverage") && (controlProperties["DoAverage"].ToLower() == "true"))
                                {
                                    doAverage = true;
                                }
                            }
                            if (!doCount)
                            {
                                if (controlProperties.ContainsKey("DoCount") && (controlProperties["DoCount"].ToLower() == "true"))
                                {
                                    doCount = true;
                                }
                            }

                            if (!doMinimum)
                            {
                                if (controlProperties.ContainsKey("DoMinimum") && (controlProperties["DoMinimum"].ToLower() == "true"))
                                {
                                    doMinimum = true;
                                }
                            }                            
                            if (!doMaximum)
                            {
                                if (controlProperties.ContainsKey("DoMaximum") && (controlProperties["DoMaximum"].ToLower() == "true"))
                                {
                                    doMaximum = true;
                                }
                            }
                            if (!doProduct)
                            {
                                if (controlProperties.ContainsKey("DoProduct") && (controlProperties["DoProduct"].ToLower() == "true"))
                                {
                                    doProduct = true;
                                }
                            }
                        }
                    }
                    
                }

                // Covers the rows present now in THead, TBody and TFoot; the paging and end rows
                // come later and get no such column. Ids join section and row index, so section 2,
                // row 0 gives ControlID + "_aggregation_20".
                for (int i = 0; i < table.Controls.Count; i++)
                {
                    for (int j = 0; j < table.Controls[i].Controls.Count; j++)
                    {
                        TableRowInternal tableRow = table.Controls[i].Controls[j] as TableRowInternal;
                        if (tableRow != null)
                        {
                            TableCellInternal cellAggregation = new TableCellInternal();
                            cellAggregation.ControlID = this.ControlID + "_aggregation_" + i + j;

                            TableCellInternal lastCell = tableRow.Cells[tableRow.Cells.Count - 1] as TableCellInternal;                            
                            cellAggregation.CssClass += " left";

                            // A first cell without a class attribute has no border class to move.
                            // The left border class moves from the old first cell onto the new
                            // aggregation cell, so the border stays at the outer edge.
                            if (tableRow.Cells[0].Attributes["class"] != null && tableRow.Cells[0].Attributes["class"].Contains("row-border-left"))
                            {
                                tableRow.Cells[0].Attributes["class"] = tableRow.Cells[0].Attributes["class"].Replace("row-border-left", "");
                                cellAggregation.CssClass += " row-border-left ";                           
                            }
                            // Every row's former last cell also gets the right class.
                            lastCell.CssClass += " right";

                            // The new column is 50px wide when any aggregation is on, 10px
                            // otherwise.
                            if (doAverage || doCount || doMaximum || doMinimum || doProduct || doSummary)
                            {
                                cellAggregation.Width = Unit.Pixel(50).ToString();
                            }
                            else
                            {
                                cellAggregation.Width = Unit.Pixel(10).ToString();
                            }

                            // Inserted at 0, so the old first cell moves one place right; the
                            // aggregation panels below go into this new cell.
                            tableRow.Cells.Insert(0, cellAggregation);
                        }
                    }
                }

                if (doAverage || doCount || doMaximum || doMinimum || doProduct || doSummary)
                {
                    // The first footer row is the one whose flags were read; it is hidden here and
                    // given a fixed id.
                    TableRowInternal aggregationRow2 = footer.Controls[0] as TableRowInternal;
                   
                    aggregationRow2.ControlID = base.ControlID + "_footer_aggrRow";
                    aggregationRow2.Style.Add("display", "none");

                    Panel sumPanel = new Panel();
                    sumPanel.CssClass = "sum";
                    System.Web.UI.WebControls.Label sumHeader = new System.Web.UI.WebControls.Label();
                    sumHeader.Text = ListTableResources.SumHead;
                    sumPanel.Controls.Add(sumHeader);
                    aggregationRow2.Controls[0].Controls.Add(sumPanel);

                    Panel averagePanel = new Panel();
                    averagePanel.CssClass = "average";
                    System.Web.UI.WebControls.Label averageHeader = new System.Web.UI.WebControls.Label();
                    averageHeader.Text = ListTableResources.AverageHead;
                    averagePanel.Controls.Add(averageHeader);
                    aggregationRow2.Controls[0].Controls.Add(averagePanel);

                    Panel countPanel = new Panel();
                    countPanel.CssClass = "count";
                    System.Web.UI.WebControls.Label countHeader = new System.Web.UI.WebControls.Label();
                    countHeader.Text = ListTableResources.CountHead;
                    countPanel.Controls.Add(countHeader);
                    aggregationRow2.Controls[0].Controls.Add(countPanel);

                    Panel minPanel = new Panel();
                    minPanel.CssClass = "min aggregation-item";
                    System.Web.UI.WebControls.Label minHeader = new System.Web.UI.WebControls.Label();
                    minHeader.Text = ListTableResources.MinimumHead;
                    minPanel.Controls.Add(minHeader);
                    aggregationRow2.Controls[0].Controls.Add(minPanel);

                    Panel maxPanel = new Panel();
                    maxPanel.CssClass = "max";
                    System.Web.UI.WebControls.Label maxHeader = new System.Web.UI.WebControls.Label();
                    maxHeader.Text = ListTableResources.MaximumHead;
                    maxPanel.Controls.Add(maxHeader);
                    aggregationRow2.Controls[0].Controls.Add(maxPanel);

                    Panel productPanel = new Panel();
                    productPanel.CssClass = "product";
                    System.Web.UI.WebControls.Label productHeader = new System.Web.UI.WebControls.Label();
                    productHeader.Text = ListTableResources.ProductHead;
                    productPanel.Controls.Add(productHeader);
                    aggregationRow2.Controls[0].Controls.Add(productPanel);

                    // One suffix naming each disabled aggregation; with only DoSummary on it is "
                    // no-average no-count no-max no-min no-product".
                    StringBuilder stringBuilder = new StringBuilder();
                    if (!doAverage) stringBuilder.Append(" no-average");
                    if (!doCount) stringBuilder.Append(" no-count");
                    if (!doMaximum) stringBuilder.Append(" no-max");
                    if (!doMinimum) stringBuilder.Append(" no-min");
                    if (!doProduct) stringBuilder.Append(" no-product");
                    if (!doSummary) stringBuilder.Append(" no-sum");

                    // Every control in the row is expected to be a TableCellInternal and gets the
                    // same suffix plus the aggregation-item class.
                    for (int i = 0; i < aggregationRow2.Controls.Count; i++)
                    {
                        TableCellInternal tempCell = aggregationRow2.Controls[i] as TableCellInternal;
                        tempCell.CssClass = tempCell.CssClass + stringBuilder.ToString() + " aggregation-item";
                    }
                }
                else
                {
                    // With no flags on, the footer row is hidden, provided it is a TableRow.
                    if (aggregationRow != null)
                        aggregationRow.Style.Add("display", "none");
                }
                #endregion    
            }
        }
        
        /// <summary>
        /// Appends a hidden paging row to the TFoot whose single cell spans the first header row
        /// and holds a left, middle and right panel. The middle panel has first and back links,
        /// page text, a page number textbox, an "of" label, a total pages label, and next and last
        /// links, each with an id built from ControlID.
        /// </summary>
        private void ConfigureFooterPagingSection(HtmlGenericControlInternal table)
        {
            #region Footer - Paging
            HtmlGenericControlInternal footer = table.Controls[2] as HtmlGenericControlInternal;
            TableRowInternal pagingRow = new TableRowInternal();
            pagingRow.ControlID = base.ControlID + "_footer_pagingRow";
            pagingRow.Style.Add("display", "none");
            TableCellInternal pagingCell = new TableCellInternal();
            pagingCell.CssClass = "filterInsideDiv";
            pagingCell.ControlID = base.ControlID + "_footer_pagingCell";
            // The span counts header cells after the content and aggregation columns are added but
            // before ConfigureHeaderSection adds its spacers.
            pagingCell.ColSpan = table.Controls[0].Controls[0].Controls.Count;
            pagingRow.Controls.Add(pagingCell);
            footer.Controls.Add(pagingRow);

            Panel mainPagePanel = new Panel();
            mainPagePanel.CssClass = "paging-panel";
            pagingCell.Controls.Add(mainPagePanel);

            Panel leftPanel = new Panel();
            leftPanel.CssClass = "paging-panel-l";
            mainPagePanel.Controls.Add(leftPanel);

            Panel centerPanel = new Panel();
            centerPanel.CssClass = "paging-panel-m";
            mainPagePanel.Controls.Add(centerPanel);

            Panel rightPanel = new Panel();
            rightPanel.CssClass = "paging-panel-r";
            mainPagePanel.Controls.Add(rightPanel);

            HyperLinkInternal firstPage = new HyperLinkInternal();
            firstPage.ControlID = base.ControlID + "_footer_firstPage";
            // The link text is only non-breaking spaces, so the link takes up width but shows no
            // text.
            firstPage.Text = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
            firstPage.CssClass = "first-page paging-item";
            centerPanel.Controls.Add(firstPage);

            HyperLinkInternal backPage = new HyperLinkInternal();
            backPage.ControlID = base.ControlID + "_footer_backPage";
            backPage.Text = "&nbsp;&nbsp;&nbsp;";
            backPage.CssClass = "back-page paging-item";
            centerPanel.Controls.Add(backPage);

            System.Web.UI.WebControls.Label pageTextLabel = new System.Web.UI.WebControls.Label();
            pageTextLabel.Text = ListTableResources.PageText;
            pageTextLabel.CssClass = "paging-item";
            centerPanel.Controls.Add(pageTextLabel);

            System.Web.UI.WebControls.Label pageNumberPanel = new System.Web.UI.WebControls.Label();
            centerPanel.Controls.Add(pageNumberPanel);

            // This textbox gets its id through ID, while the other paging controls use ControlID.
            SourceCode.Forms.Web.Controls.Input.Textbox pageNumberTextbox = new SourceCode.Forms.Web.Controls.Input.Textbox();
            pageNumberTextbox.ID = base.ControlID + "_footer_pageNumber";
            pageNumberPanel.CssClass = "page-number";
            pageNumberPanel.Controls.Add(pageNumberTextbox);

            System.Web.UI.WebControls.Label pageOfLabel = new System.Web.UI.WebControls.Label();
            pageOfLabel.Text = ListTableResources.PageOfText;
            pageOfLabel.CssClass = "paging-item";
            centerPanel.Controls.Add(pageOfLabel);

            LabelInternal totalPagesLabel = new LabelInternal();
            totalPagesLabel.ControlID = base.ControlID + "_footer_totalPages";
            totalPagesLabel.CssClass = "paging-item";
            centerPanel.Controls.Add(totalPagesLabel);

            HyperLinkInternal nextPage = new HyperLinkInternal();
            nextPage.ControlID = base.ControlID + "_footer_nextPage";
            nextPage.Text = "&nbsp;&nbsp;&nbsp;";
            nextPage.CssClass = "next-page paging-item";
            centerPanel.Controls.Add(nextPage);

            HyperLinkInternal lastPage = new HyperLinkInternal();
            lastPage.ControlID = base.ControlID + "_footer_lastPage";
            lastPage.Text = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
            lastPage.CssClass = "last-page paging-item";
            centerPanel.Controls.Add(lastPage);          
            #endregion    
        }
        
        /// <summary>
        /// Appends a closing row to the TFoot whose single cell holds left, middle and right panels
        /// with a non-breaking space in the middle; it runs after ConfigureHeaderSection, so its
        /// span includes the header spacers.
        /// </summary>
        private void ConfigureEndSection(HtmlGenericControlInternal table)
        {
            #region bottom part
            HtmlGenericControlInternal footer = table.Controls[2] as HtmlGenericControlInternal; 
            TableRowInternal row = new TableRowInternal();
            row.ControlID = base.ControlID + "_footer_endRow";
            TableCellInternal cell = new TableCellInternal();
            cell.CssClass = "filterInsideDiv";
            cell.ControlID = base.ControlID + "_footer_endCell";
            cell.ColSpan = table.Controls[0].Controls[0].Controls.Count;
            row.Controls.Add(cell);
            footer.Controls.Add(row);

            Panel mainPanel = new Panel();
            mainPanel.CssClass = "list-table-b";
            cell.Controls.Add(mainPanel);

            Panel leftPanel = new Panel();
            leftPanel.CssClass = "list-table-bl";
            mainPanel.Controls.Add(leftPanel);

            Panel mainTablePanel = new Panel();
            mainTablePanel.CssClass = "list-table-bm";
            mainPanel.Controls.Add(mainTablePanel);

            Panel rightPanel = new Panel();
            rightPanel.CssClass = "list-table-br";
            mainPanel.Controls.Add(rightPanel);

            Literal literal = new Literal();
            literal.Text = "&nbsp;";
            mainTablePanel.Controls.Add(literal);
            #endregion
        }

        /// <summary>
        /// Only acts when the TBody has rows. It adds a trailing hover cell to every row of all
        /// three sections, sized from the row's last cell, then puts accept and reject anchors into
        /// the first body row's hover cell and marks that row's outer cells with border classes.
        /// </summary>
        private void ConfigureContentSection(HtmlGenericControlInternal table)
        {
            #region Content

            HtmlGenericControlInternal contents = table.Controls[1] as HtmlGenericControlInternal;

            if (contents.Controls.Count > 0)
            {
                for (int i = 0; i < table.Controls.Count; i++)
                {
                    for (int j = 0; j < table.Controls[i].Controls.Count; j++)
                    {
                        TableRowInternal tableRow = table.Controls[i].Controls[j] as TableRowInternal;
                        if (tableRow != null)
                        {
                            TableCellInternal cellAuthorHover = new TableCellInternal();
                            cellAuthorHover.ControlID = this.ControlID + "_" + i + j;

                            TableCellInternal lastCell = tableRow.Cells[tableRow.Cells.Count - 1] as TableCellInternal;
                            // Width strings are parsed back into Unit; an unset or zero width
                            // leaves the row's widths alone and the hover cell gets no width.
                            Unit unit = new Unit(tableRow.Cells[tableRow.Cells.Count - 1].Width);
                            if (unit.Value > 0)
                            {
                                // Pixel widths: the last cell gives up 40px to the hover cell, so
                                // 200px becomes 160px plus a 40px hover cell.
                                if (unit.Type == UnitType.Pixel)
                                {
                                    tableRow.Cells[tableRow.Cells.Count - 1].Width = Unit.Pixel((int)unit.Value - 40).ToString();

                                    cellAuthorHover.Width = Unit.Pixel(40).ToString();
                                }
                                else
                                {
                                    // Other units: the hover cell takes a third of the last cell's
                                    // value and every cell is scaled into what is left. Example:
                                    // cells of 50% and 50% give value 16.67; each becomes
                                    // round(83.33 * 50 / 100, 2) = 41.67, total 83.34, which is
                                    // not below 83.33, so no correction, and the hover cell gets
                                    // about 16.67%.
                                    double value = unit.Value / 3;
                                    double newWidth = 0;
                                    for (int k = 0; k < tableRow.Cells.Count; k++)
                                    {
                                        double selectionWidth = 100 - value;

                                        unit = new Unit(tableRow.Cells[k].Width);

                                        double result = Math.Round((selectionWidth * unit.Value / 100), 2);

                                        tableRow.Cells[k].Width = Unit.Percentage(result).ToString();
                                        newWidth = newWidth + result;
                                        // Only TBody cells (section 1) get the capture-list
                                        // content classes.
                                        if (i == 1) 
                                        {
                                            tableRow.Cells[k].Attributes["class"] += " capture-list content";
                                        }
                                    }

                                    // When rounding leaves the row short of 100 - value, the last
                                    // cell absorbs the gap, rounded to two places.
                                    if (newWidth < (100 - value))
                                    {
                                        tableRow.Cells[tableRow.Cells.Count - 1].Width = Unit.Percentage(Math.Round(100 - value - newWidth + new Unit(tableRow.Cells[tableRow.Cells.Count - 1].Width).Value, 2)).ToString();
                                    }

                                    cellAuthorHover.Width = Unit.Percentage(value).ToString();
                                }
                            }
                            // The hover cell copies the class of the row's former last cell with
                            // capture-list in front; ConfigureHeaderSection later looks for that
                            // class.
                            cellAuthorHover.CssClass = "capture-list " + lastCell.CssClass;
                            tableRow.Cells.Add(cellAuthorHover);
                        }
                    }
                }

                // The first body row gets the accept and reject anchors in its new last cell, the
                // hover cell; the row-border-left class set below is later moved by
                // ConfigureFooterAggregationSection onto the column it inserts.
                TableRowInternal boolInfo = table.Controls[1].Controls[0] as TableRowInternal;
                HtmlGenericControlInternal acceptButton = new HtmlGenericControlInternal();
                acceptButton.TagName = "a";
                acceptButton.ControlID = ControlID + "_acceptButton";
                acceptButton.Attributes.Add("class", "capture-list-yes");
                HtmlGenericControlInternal rejectButton = new HtmlGenericControlInternal();
                rejectButton.TagName = "a";
                rejectButton.Attributes.Add("class", "capture-list-no");
                rejectButton.ControlID = ControlID + "_rejectButton";
                boolInfo.Cells[boolInfo.Cells.Count - 1].Align = "right";              
                boolInfo.Cells[boolInfo.Cells.Count - 1].Controls.Add(acceptButton);
                boolInfo.Cells[boolInfo.Cells.Count - 1].Controls.Add(rejectButton);

                boolInfo.Cells[0].Attributes["class"] += " row-border-left ";
                boolInfo.Cells[boolInfo.Cells.Count - 1].Attributes["class"] += " row-border-right ";
            }

            #endregion
        }

        /// <summary>
        /// Placeholder grid for when no layout is set: the loops run up to and including _rows and
        /// _columns, so the defaults of 2 give 3 rows of 3 cells, each 100 / 3 = 33% wide by
        /// integer division. Every id is a new GUID and every cell holds a non-breaking space.
        /// </summary>
        private TableInternal RenderDefault()
        {
            TableInternal mainTable = new TableInternal(GridLayout);
            mainTable.CellPadding = 0;
            mainTable.CellSpacing = 0;
            mainTable.CssClass = "editor-table";
            mainTable.ControlID = Guid.NewGuid().ToString();
            for (int r = 0; r <= _rows; r++)
            {
                TableRowInternal row = new TableRowInternal();
                row.ControlID = Guid.NewGuid().ToString();
                row.CssClass = "editor-row";
                row.Attributes.Add("layouttype", "row");

                for (int c = 0; c <= _columns; c++)
                {
                    TableCellInternal cell = new TableCellInternal();
                    cell.CssClass = "editor-cell droptarget";
                    cell.Attributes.Add("layouttype", "cell");
                    cell.Width = Unit.Percentage(100 / (_columns + 1)).ToString();
                    cell.ControlID = Guid.NewGuid().ToString();
                    Literal literal = new Literal();
                    literal.Text = "&nbsp;";
                    cell.Controls.Add(literal);

                    row.Cells.Add(cell);
                }
                mainTable.Rows.Add(row);
            }
            return mainTable;
        }

        /// <summary>
        /// Walks the layout rows and cells with counters i and j and fills the table cell at the
        /// same position, so mainTable must have been built from _gridLayout in the same order, as
        /// both callers do.
        /// </summary>
        private void FillInControls(TableInternal mainTable)
        {
            int i = 0;
            int j = 0;
            foreach (var gridRow in _gridLayout.Rows)
            {
                j = 0;
                foreach (var gridCell in gridRow.Cells)
                {
                    if (gridCell.Layout != null)
                    {
                        // The child control is created from the layout's type name, gets this
                        // control's FilePath and State, and receives the layout through the
                        // interface matching its LayoutType; for any other LayoutType it is added
                        // without a layout.
                        IControl control = ControlUtils.Instance.RetrieveControl(gridCell.Layout.Type.FullName, null);
                        control.FilePath = FilePath;
                        switch (gridCell.Layout.LayoutType)
                        {
                            case LayoutType.FlowLayout:
                                (control as IFlowLayoutControl).FlowLayout = (gridCell.Layout as FlowLayout);
                                break;
                            case LayoutType.GridLayout:
                                (control as IGridLayoutControl).GridLayout = (gridCell.Layout as GridLayout);
                                break;
                            case LayoutType.SectionLayout:
                                (control as ISectionLayoutControl).SectionLayout = (gridCell.Layout as SectionLayout);
                                break;
                        }
                        control.State = this.State;
                        mainTable.Rows[i].Cells[j].Controls.Add(control as Control);
                    }
                    j++;
                }
                i++;
            }
            // A second pass gives every still-empty cell a non-breaking space, so each cell ends
            // with at least one control.
            foreach (HtmlTableRow row in mainTable.Rows)
            {
                foreach (HtmlTableCell cell in row.Cells)
                {
                    if (cell.Controls.Count == 0)
                    {
                        Literal literal = new Literal();
                        literal.Text = "&nbsp;";
                        cell.Controls.Add(literal);
                    }
                }
            }
        }
    }
}
