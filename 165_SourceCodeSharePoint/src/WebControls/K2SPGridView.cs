using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using SourceCode.SharePoint.WebPartPages;

namespace SourceCode.SharePoint.WebControls
{
    /// <summary>
    /// An SPGridView that adds multi-column sorting with order markers, an externally supplied page
    /// count, and a RequiresDataSource event that is raised while control state loads.
    /// </summary>
    public class K2SPGridView : SPGridView
    {
        private int _pageCount;
        private int _pageIndex;

        public K2SPGridView()
        {
            // Binding to a null source at construction starts the grid with no rows. Any exception
            // thrown here is swallowed.
            try
            {
                CellPadding = 3;
                GridLines = GridLines.Horizontal;
                DataSource = null;
                DataBind();
            }
            catch (Exception)
            {
            }
        }

        public override int PageCount
        {
            get
            {
                // The value from SetTotalPageCount is used unless it is int.MinValue, which falls
                // back to the base count. It is 0 until it has been set.
                return (_pageCount > int.MinValue) ? _pageCount : base.PageCount;
            }
        }
        /// <summary>
        /// The page index is held only in a field, not in view or control state, so it must be set
        /// again on each request.
        /// </summary>
        public override int PageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                _pageIndex = value;
            }
        }
        /// <summary>
        /// Gets or sets the allow multi column sorting.
        /// </summary>
        /// <value>The allow multi column sorting.</value>
        [Description("Whether Sorting On more than one column is enabled"), Category("Behavior"), DefaultValue("false")]
        public bool AllowMultiColumnSorting
        {
            get
            {
                object value = ViewState["EnableMultiColumnSorting"];
                if (value == null)
                {
                    return false;
                }
                else
                {
                    return (bool)value;
                }
            }
            set
            {
                // Turning on multi-column sorting also forces AllowSorting on. Setting it to false
                // does not turn sorting off.
                this.AllowSorting = true;
                ViewState["EnableMultiColumnSorting"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the sort imager for Asc
        /// </summary>
        [Category("Misc"), Editor("System.Web.UI.Design.UrlEditor", typeof(UITypeEditor)), Description("Image to display for Ascending Sort"), DefaultValue("")]
        public string SortAscImageUrl
        {
            get
            {
                object value = ViewState["SortImageAsc"];
                if (value == null)
                {
                    return "";
                }
                else
                {
                    return value.ToString();
                }
            }
            set
            {
                ViewState["SortImageAsc"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the sort imager for desc.
        /// </summary>
        [Category("Misc"), Editor("System.Web.UI.Design.UrlEditor", typeof(UITypeEditor)), Description("Image to display for Descending Sort"), DefaultValue("")]
        public string SortDescImageUrl
        {
            get
            {
                object value = ViewState["SortImageDesc"];
                if (value == null)
                {
                    return "";
                }
                else
                {
                    return value.ToString();
                }
            }
            set
            {
                ViewState["SortImageDesc"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the Sort Expression
        /// </summary>
        public new String SortExpression
        {
            get
            {
                String sortExpression = String.Empty;
                // Until a value is stored here, the base grid's sort expression is reported.
                if (ViewState["SortExpression"] == null)
                {
                    sortExpression = base.SortExpression;
                }
                else
                {
                    sortExpression = ViewState["SortExpression"].ToString();
                }
                return sortExpression;
            }
            set
            {
                ViewState["SortExpression"] = value;
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            if (!Page.ClientScript.IsClientScriptBlockRegistered("SetChildGridVisibility"))
            {
                // The check asks ClientScript but registration goes through ScriptManager, so the
                // key test and the registration use different registries.
                ScriptManager.RegisterStartupScript(
                  Page,
                  Page.GetType(),
                  "SetChildGridVisibility",
                  SourceCode.SharePoint.WebPartPages.Properties.Resources.scriptSetChildGridVisibility,
                  true);
            }
            base.OnPreRender(e);
        }
        public void SetTotalPageCount(int value)
        {
            _pageCount = value;
        }
        protected override void LoadControlState(object savedState)
        {
            // Data is requested right after control state is restored on postback, so handlers see
            // the restored state and can bind before events run.
            base.LoadControlState(savedState);

            // Invoke the RequiresDataSource event so the initial data can be retrieved
            InvokeRequiresDataSource();
        }
        /// <summary>
        /// Event to fire when the grid needs its data source.
        /// </summary>
        public event EventHandler RequiresDataSource;

        protected void InvokeRequiresDataSource()
        {
            if (RequiresDataSource != null)
            {
                RequiresDataSource(this, new EventArgs());
            }
        }
        public void AddColumnsToGrid(ArrayList columns)
        {
            // Columns are added in the order ColumnComparer gives when sorting ascending.
            columns.Sort(new ColumnComparer(SortDirection.Ascending));

            foreach (SourceCode.SharePoint.WebPartPages.Column col in columns)
            {
                DataControlField dcf = null;
                switch (col.Type)
                {
                    case ColumnType.BoundField:
                        dcf = col.GetBoundField();
                        break;

                    case ColumnType.SPMenuField:
                        dcf = ((SourceCode.SharePoint.WebPartPages.MenuColumn)col).GetBoundField();
                        break;

                    case ColumnType.HyperLinkField:
                        dcf = ((SourceCode.SharePoint.WebPartPages.HyperLinkColumn)col).GetBoundField();
                        // Hyperlink columns are fixed at a tenth of the grid's width.
                        dcf.ItemStyle.Width = new Unit("10%");
                        break;

                    case ColumnType.SPUserHyperlinkField:
                        dcf = ((SourceCode.SharePoint.WebPartPages.SPUserHyperLinkColumn)col).GetBoundField();
                        break;

                    case ColumnType.ButtonField:
                        dcf = ((SourceCode.SharePoint.WebPartPages.ButtonColumn)col).GetBoundField();
                        break;

                    case ColumnType.CheckBoxField:
                        CheckBoxColumn chkBoxCol = (CheckBoxColumn)col;
                        CheckBoxField chkField = chkBoxCol.GetBoundField();
                        // Checkbox columns are added hidden. Expansion columns are added visible.
                        chkField.Visible = false;
                        dcf = chkField;

                        break;

                    case ColumnType.ExpansionField:
                        ExpansionColumn expansionCol = (ExpansionColumn)col;

                        ExpansionTemplateField expField = expansionCol.GetBoundField();
                        expField.Visible = true;
                        dcf = expField;
                        break;
                }
                // A column type not listed above leaves dcf null, and a null is then added.
                Columns.Add(dcf);
            }
        }
        /// <summary>
        /// Handles the Sorting event of the K2SPGridView control.
        /// </summary>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.GridViewSortEventArgs"/> instance containing the event data.</param>
        protected override void OnSorting(GridViewSortEventArgs e)
        {
            // With multi-column sorting, the clicked column is merged into the stored expression
            // before the base grid sorts.
            if (this.AllowMultiColumnSorting)
            {
                e.SortExpression = GetSortExpression(e);
            }
            base.OnSorting(e);
        }
        /// <summary>
        /// When a HeaderRow row is created, the images indicating whether Sort is 
        /// Ascending / Descending. Find and display the index of the sort column too
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRowCreated(GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                // Sort markers are added only to the header row, and only when a sort expression
                // exists.
                if (this.SortExpression != String.Empty)
                {
                    DisplaySortOrderImages(this.SortExpression, e.Row);
                }
            }
            base.OnRowCreated(e);
        }
        protected string GetSortExpression(GridViewSortEventArgs e)
        {
            //If the Control allows Sorting on multiple columns, GridView should return all the columns
            //sorted. If the column is newly clicked we need to append it to the Sort Epxression.
            //If it is already there, modify it to Asc/Desc/Remove if that happens to be a third click.

            string[] sortColumns = null;
            string sortExpression = this.SortExpression;
            if (sortExpression != String.Empty)
            {
                // Each column entry has the form "Name ASC " with a trailing space.
                // ModifySortExpression compares whole entries, so the spacing must match exactly.
                sortColumns = sortExpression.Split(",".ToCharArray());
            }

            // The column counts as present only when a whole entry matches it with a direction.
            if (sortColumns != null && (Array.IndexOf(sortColumns, e.SortExpression + " ASC ") >= 0 || Array.IndexOf(sortColumns, e.SortExpression + " DESC ") >= 0))
            {
                sortExpression = ModifySortExpression(sortColumns, e.SortExpression);
            }
            else
            {
                // For a new column with "Name ASC " already stored, the result is "Name ASC ,Date
                // ASC ". A leading comma from an empty start is trimmed below.
                sortExpression = sortExpression + "," + e.SortExpression + " ASC ";
            }
            return sortExpression.TrimStart(",".ToCharArray()).TrimEnd(",".ToCharArray());
        }
        protected string ModifySortExpression(string[] sortColumns, string sortExpression)
        {
            String ascSort = sortExpression + " ASC ";
            String descSort = sortExpression + " DESC ";

            //Loop through the whole array and replace the order for that column. Clear the 
            //alternate sorting if found. Three clicks on a column remove the sort from that column.
            for (int i = 0; i < sortColumns.Length; i++)
            {
                // Each click cycles the column: ASC becomes DESC, and DESC is removed. Entries in
                // any other form are left unchanged.
                if (ascSort.Equals(sortColumns[i]))
                {
                    sortColumns[i] = descSort;
                }
                else if (descSort.Equals(sortColumns[i]))
                {
                    // Array.Clear leaves a null, which String.Join writes as empty. The ",,"
                    // collapse removes the gap, and a trailing comma is trimmed by the caller. For
                    // example, "Name ASC ,Date DESC " becomes "Name ASC ".
                    Array.Clear(sortColumns, i, 1);
                }
            }
            return String.Join(",", sortColumns).Replace(",,", ",").TrimStart(",".ToCharArray());
        }
        protected void SearchSortExpression(string[] sortColumns, string sortColumn, out string sortOrder, out int sortOrderNo)
        {
            sortOrder = "";
            sortOrderNo = -1;
            for (int i = 0; i < sortColumns.Length; i++)
            {
                // The entry must hold the whole column name, alone or before its direction, and
                // the last matching entry wins. The order number is the one-based position in the
                // expression.
                if ((sortColumns[i].Trim() + " ").StartsWith(sortColumn + " "))
                {
                    sortOrderNo = i + 1;
                    sortOrder = sortColumns[i].Trim().Substring(sortColumn.Length).Trim();
                }
            }
        }
        protected void DisplaySortOrderImages(string sortExpression, GridViewRow dgItem)
        {
            //For each sortColumned string, Check if the column is Asc / Desc.
            //If Asc(endsWiith) is found then
            //  Get the SortOrder from the expression by finding the index of the comma

            string[] sortColumns = sortExpression.Split(",".ToCharArray());

            //Now loop through the headers and find if the header is a sortable column
            for (int i = 0; i < dgItem.Cells.Count; i++)
            {
                // Only header cells whose first control is a LinkButton are sortable headers.
                // Their CommandArgument is the column's sort expression.
                if (dgItem.Cells[i].Controls.Count > 0)
                {
                    if (dgItem.Cells[i].Controls[0] is LinkButton)
                    {
                        //Get the commandArgument Corresponding to the Index in the SortExpression
                        //No need to get the rest of the expression.
                        string column = ((LinkButton)dgItem.Cells[i].Controls[0]).CommandArgument;
                        string sortOrder;
                        int sortOrderNo;
                        SearchSortExpression(sortColumns, column, out sortOrder, out sortOrderNo);

                        if (sortOrderNo > 0)
                        {
                            string ImageUrl = (sortOrder.Equals("ASC", StringComparison.InvariantCultureIgnoreCase)) ? this.SortAscImageUrl : this.SortDescImageUrl;
                            // A blank spacer image separates the header text from the marker.
                            Image pad = new Image();
                            pad.ImageUrl = "/_layouts/images/blank.gif";
                            dgItem.Cells[i].Controls.Add(pad);

                            //If A Corresponding Sort Image is specified, Display that.
                            if (ImageUrl != string.Empty)
                            {
                                Image img = new Image();
                                img.ImageUrl = ImageUrl;
                                img.CssClass = "ms-descriptiontext";
                                dgItem.Cells[i].Controls.Add(img);
                            }
                            else //Otherwise Display the Images specified by SPGridView.
                            {
                                Label lbl = new Label();
                                // The label text is chosen by direction only, and it is not styled
                                // here.
                                lbl.Text = (sortOrder.Equals("ASC", StringComparison.InvariantCultureIgnoreCase)) ? "5" : "6";
                                dgItem.Cells[i].Controls.Add(lbl);

                                //If Enabled, Show the SortOrder for Page
                                if (this.AllowMultiColumnSorting)
                                {
                                    Literal literalControl = new Literal();
                                    literalControl.Text = " " + sortOrderNo;
                                    dgItem.Cells[i].Controls.Add(literalControl);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
