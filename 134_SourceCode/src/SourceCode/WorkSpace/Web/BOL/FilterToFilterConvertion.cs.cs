/*
 * Renders a filled DataTable as an HTML grid string by configuring a QuickTable control and
 * rendering it through an HtmlTextWriter over a StringWriter. Each builder copies the quick-search
 * settings, column map, paging, selection mode, row styles, sort and column list from its
 * arguments onto the control, then loads it, renders it and returns the markup. The variants
 * differ only in extras: row expansion and partial loading for the worklist, link columns with an
 * optional table ID and row-click script, or tooltip columns. Each returns an empty string when
 * the DataTable has no rows.
 */
using System.Data;
using System.Web.UI;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web.Utilities;


namespace SourceCode.WorkSpace.Web.BOL
{
    public static class FilterToFilterConvertion
    {
        #region BuildDataGrid Function
        /// <summary>
        /// Builds the plain grid. ATemmle supplies the column map and table name, and qry supplies
        /// page size, page index and sort order. The two trailing row arguments choose between
        /// loading every row and loading only the users under one expanded row.
        /// </summary>
        public static string BuildDataGrid(DataTable dt, CriteriaTable ATemmle, string QuickSearchColumn, string QuickSearchText
            , CriteriaFilter qry, int TotalPages, string ImagePath
            , FunctionColumn UseCheckedColumn, string CheckFunction, bool ShowSort
            , int parentRowID = 0, int currentRowCount = 0)
        {
            string newDataGrid = "";
            // With no rows nothing is rendered, qry is left unchanged and the empty string is
            // returned, so callers must treat "" as an empty grid.
            if (dt.Rows.Count > 0)
            {
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    using (HtmlTextWriter hw = new HtmlTextWriter(sw))
                    {
                        using (QuickTable tbl = new QuickTable())
                        {
                            tbl.QuickSearchString = QuickSearchText;
                            tbl.QuickSearchColumn = QuickSearchColumn;
                            tbl.TableMap = ATemmle;
                            tbl.DataTableRows = dt;
                            tbl.ShowSort = ShowSort;

                            tbl.PageSize = qry.PageSize;
                            // A page index of -1 is normalised to 0 and written back onto qry, so
                            // the caller's filter object also holds 0 after the call.
                            if (qry.PageIndex == -1)
                            {
                                qry.PageIndex = 0;
                            }
                            tbl.PageIndex = qry.PageIndex;
                            tbl.TotalPages = TotalPages;

                            //Show plus minus buttons on primary key rows for worklist.
                            if (ATemmle.TableName == "Worklist")
                            {
                                tbl.CanExpand = true;
                            }

                            // For None only the click script is set, and both column flags keep
                            // the control's defaults. Check and Radio each switch on exactly one
                            // of the two selection columns. Any other value sets nothing, not even
                            // the script.
                            switch (UseCheckedColumn)
                            {
                                case FunctionColumn.None:
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Check:
                                    tbl.UseCheckedColumn = true;
                                    tbl.UseRadioColumn = false;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Radio:
                                    tbl.UseCheckedColumn = false;
                                    tbl.UseRadioColumn = true;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                            }

                            // Every variant uses these two classes for odd and even rows and
                            // ms-vh2 for the header.
                            tbl.TableCellCSSClass = "tableOddRow";
                            tbl.TableAlternatingCSSClass = "tableEvenRow";

                            // Each iteration overwrites the same two properties, so only the last
                            // OrderBy in the collection decides the sort. An empty collection
                            // leaves the control's default sort.
                            foreach (OrderBy ordby in qry.OrderByCollection)
                            {
                                tbl.SortDirection = ordby.SortDirection;
                                tbl.SortBy = ordby.ColumnName;
                            }

                            // The list holds every column's Actual name followed by a comma, the
                            // last one included; for example, columns ProcInstID and Folio give
                            // "ProcInstID,Folio,".
                            string ColumnList = "";
                            foreach (CriteriaColumn c in ATemmle.Columns)
                            {
                                ColumnList = ColumnList + c.Actual + ",";
                            }
                            tbl.ImagePath = ImagePath;
                            tbl.ColumnList = ColumnList;
                            tbl.TableHeaderCSSClass = "ms-vh2";

                            // A nonzero row count switches to loading the users of the expanded
                            // row identified by parentRowID; the default of 0 loads the whole
                            // table.
                            if (currentRowCount != 0)
                            {
                                //load worklist users for expanded row.
                                tbl.LoadWorklistUsers(parentRowID, currentRowCount);
                            }
                            else
                            {
                                //load whole datatable.
                                tbl.LoadControl();
                            }

                            // The control must render before the StringWriter is read, and both
                            // steps must run inside the using blocks, because the control and both
                            // writers are disposed once those blocks end.
                            tbl.RenderControl(hw);
                            newDataGrid = sw.ToString();
                        }
                    }
                }
            }
            return newDataGrid;
        }

        /// <summary>
        /// Builds a grid with per-column links, handing LinkToColumn to the control unchanged.
        /// tableName overrides the control's ID only when it is nonempty, and rowClickFunction adds
        /// hover and click script to body cells only when it is nonempty. This variant never
        /// enables row expansion and always loads the whole table.
        /// </summary>
        public static string BuildDataGridwithLinks(DataTable dt, CriteriaTable ATemmle, string QuickSearchColumn, string QuickSearchText,
     CriteriaFilter qry, int TotalPages, string ImagePath,
     FunctionColumn UseCheckedColumn, string CheckFunction, Dictionary<string, string> LinkToColumn, bool ShowSort
     , string tableName
            , string rowClickFunction)
        {
            string newDataGrid = "";
            if (dt.Rows.Count > 0)
            {
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    using (HtmlTextWriter hw = new HtmlTextWriter(sw))
                    {
                        using (QuickTable tbl = new QuickTable())
                        {
                            tbl.QuickSearchString = QuickSearchText;
                            tbl.QuickSearchColumn = QuickSearchColumn;
                            tbl.TableMap = ATemmle;
                            tbl.DataTableRows = dt;
                            tbl.ShowSort = ShowSort;

                            tbl.LinkOnColumn = LinkToColumn;
                            tbl.PageSize = qry.PageSize;
                            // As in the plain grid, -1 becomes 0 on qry itself.
                            if (qry.PageIndex == -1)
                            {
                                qry.PageIndex = 0;
                            }

                            if (!string.IsNullOrEmpty(tableName))
                                tbl.TableID = tableName;

                            tbl.PageIndex = qry.PageIndex;
                            tbl.TotalPages = TotalPages;

                            switch (UseCheckedColumn)
                            {
                                case FunctionColumn.None:
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Check:
                                    tbl.UseCheckedColumn = true;
                                    tbl.UseRadioColumn = false;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Radio:
                                    tbl.UseCheckedColumn = false;
                                    tbl.UseRadioColumn = true;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                            }

                            tbl.TableCellCSSClass = "tableOddRow";
                            tbl.TableAlternatingCSSClass = "tableEvenRow";
                            
                            // The hover scripts are attached only together with a click handler,
                            // so without a handler rows get neither.
                            if (!string.IsNullOrEmpty(rowClickFunction))
                            {
                                tbl.TableCellMouseOverStyle = "javascript:ListMouseOver(this);";
                                tbl.TableCellMouseLeaveStyle = "javascript:ListMouseLeave(this);";
                                tbl.TableCellMouseClick = rowClickFunction;
                            }

                            foreach (OrderBy ordby in qry.OrderByCollection)
                            {
                                tbl.SortDirection = ordby.SortDirection;
                                tbl.SortBy = ordby.ColumnName;
                            }

                            string ColumnList = "";
                            foreach (CriteriaColumn c in ATemmle.Columns)
                            {
                                ColumnList = ColumnList + c.Actual + ",";
                            }
                            tbl.ImagePath = ImagePath;
                            tbl.ColumnList = ColumnList;
                            tbl.TableHeaderCSSClass = "ms-vh2";

                            tbl.LoadControl();

                            tbl.RenderControl(hw);
                            newDataGrid = sw.ToString();
                        }
                    }
                }
            }
            return newDataGrid;
        }

        /// <summary>
        /// Shorter overload that passes null for both the table name and the row-click function, so
        /// the control keeps its own ID and rows get no hover or click script.
        /// </summary>
        public static string BuildDataGridwithLinks(DataTable dt, CriteriaTable ATemmle, string QuickSearchColumn, string QuickSearchText,
        CriteriaFilter qry, int TotalPages, string ImagePath,
        FunctionColumn UseCheckedColumn, string CheckFunction, Dictionary<string, string> LinkToColumn, bool ShowSort)
        {
            return BuildDataGridwithLinks(dt, ATemmle, QuickSearchColumn, QuickSearchText,
        qry, TotalPages, ImagePath,
        UseCheckedColumn, CheckFunction, LinkToColumn, ShowSort , null , null);
        }

        /// <summary>
        /// Maps columns to tooltips through TooltipToColumn instead of links. Apart from that it
        /// configures, loads and renders like the link variant, with no table ID override and no
        /// row scripts.
        /// </summary>
        public static string BuildDataGridwithToolTips(DataTable dt, CriteriaTable ATemmle, string QuickSearchColumn, string QuickSearchText,
     CriteriaFilter qry, int TotalPages, string ImagePath,
     FunctionColumn UseCheckedColumn, string CheckFunction, Dictionary<string, string> TooltipToColumn, bool ShowSort)
        {
            string newDataGrid = "";
            if (dt.Rows.Count > 0)
            {
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    using (HtmlTextWriter hw = new HtmlTextWriter(sw))
                    {
                        using (QuickTable tbl = new QuickTable())
                        {
                            tbl.QuickSearchString = QuickSearchText;
                            tbl.QuickSearchColumn = QuickSearchColumn;
                            tbl.TableMap = ATemmle;
                            tbl.DataTableRows = dt;
                            tbl.ShowSort = ShowSort;

                            tbl.TooltipOnColumn = TooltipToColumn;
                            tbl.PageSize = qry.PageSize;
                            if (qry.PageIndex == -1)
                            {
                                qry.PageIndex = 0;
                            }
                            tbl.PageIndex = qry.PageIndex;
                            tbl.TotalPages = TotalPages;

                            switch (UseCheckedColumn)
                            {
                                case FunctionColumn.None:
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Check:
                                    tbl.UseCheckedColumn = true;
                                    tbl.UseRadioColumn = false;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                                case FunctionColumn.Radio:
                                    tbl.UseCheckedColumn = false;
                                    tbl.UseRadioColumn = true;
                                    tbl.TableCheckedOnClick = CheckFunction;
                                    break;
                            }

                            tbl.TableCellCSSClass = "tableOddRow";
                            tbl.TableAlternatingCSSClass = "tableEvenRow";

                            foreach (OrderBy ordby in qry.OrderByCollection)
                            {
                                tbl.SortDirection = ordby.SortDirection;
                                tbl.SortBy = ordby.ColumnName;
                            }

                            string ColumnList = "";
                            foreach (CriteriaColumn c in ATemmle.Columns)
                            {
                                ColumnList = ColumnList + c.Actual + ",";
                            }
                            tbl.ImagePath = ImagePath;
                            tbl.ColumnList = ColumnList;

                            tbl.TableHeaderCSSClass = "ms-vh2";

                            tbl.LoadControl();

                            tbl.RenderControl(hw);
                            newDataGrid = sw.ToString();
                        }
                    }
                }
            }
            return newDataGrid;
        }
        #endregion
    }
}
