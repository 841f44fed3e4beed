/*
 * Extends the SharePoint grid with custom paging, sorting, quick search and per-column header
 * filters, all of which write into one lazily created CriteriaFilter. The PageSize and PageIndex
 * setters mirror into that filter and the pager control. Sort adds an ORDER BY, Search and the
 * header dropdowns add WHERE clauses, and the dropdowns raise Filtering so a handler can rebind.
 * OnInit puts pagers at top and bottom, InitializePager builds the custom pager in the top row,
 * and OnPreRender registers client scripts for expanding child rows and, with advanced filtering
 * on, opening modal dialogs.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Services;
using SM = SourceCode.Workflow.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.SharePoint.Utilities;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.UI.Template;
using SourceCode.SharePoint.Filter;

namespace SourceCode.SharePoint.WebControls
{
    /// <summary>
    /// Carries filter text to Filtering handlers. From the header dropdowns it holds the text of
    /// the last column whose filter was applied, or an empty string if none was. From the
    /// image-button handler it stays null.
    /// </summary>
    public class FilterCommandEventArgs : EventArgs
    {
        public FilterCommandEventArgs()
        {
        }

        public FilterCommandEventArgs(String filterExpression)
        {
            this.filterExpression = filterExpression;
        }

        public string FilterExpression
        {
            get
            {
                return filterExpression;
            }
            set
            {
                filterExpression = value;
            }
        }

        private string filterExpression;
    }

    public class K2GridView : SPGridView
    {
        private TextBox m_txtPageNo;
        /// <summary>
        /// Created on first read of Pager and null until then; every use in this class goes through
        /// that property.
        /// </summary>
        protected K2GridViewPager _k2Pager1;
        /// <summary>
        /// Both flags are set only through write-only properties. _allowAdvancedFilter gates the
        /// modal-dialog script in OnPreRender, and _allowQuickSearch lets an empty grid's top pager
        /// row show.
        /// </summary>
        private bool _allowAdvancedFilter;
        private bool _allowQuickSearch;
        /// <summary>
        /// Backing field for Filter, created on first read.
        /// </summary>
        private CriteriaFilter _filter;

        /// <summary>
        /// Keyed by column index, these cache the filter TextBox and DropDownList built for each
        /// column. A header rebuilt on a later pass reuses the same instances, with their posted
        /// values and event wiring, instead of creating new ones. GetFilterCommand reads them back
        /// by the same index.
        /// </summary>
        private System.Collections.Hashtable m_txtFilter = new System.Collections.Hashtable();
        private System.Collections.Hashtable m_ddlFilter = new System.Collections.Hashtable();

        /// <summary>
        /// Last quick-search text: Search stores it and SearchAllColumns reads it back.
        /// </summary>
        private String _searchExpression = String.Empty;

        /// <summary>
        /// Selects which K2TemplateField property FindTemplateField compares against.
        /// </summary>
        private enum FieldType
        {
            SortExpression,
            FilterExpression,
            DataField
        }

        /// <summary>
        /// Raised through OnFilterCommand after the grid is marked for rebinding, with the grid as
        /// sender.
        /// </summary>
        public event FilterCommandEventHandler Filtering;

        public K2GridView()
        {
        }

        private void imageFilterConfig_Click(object sender, ImageClickEventArgs e)
        {
        }

        public bool EnableCallBackAction 
        {
            get;
            set;
        }

        private string SortedColumn = string.Empty;

        /// <summary>
        /// Defaults to 1, so until a count is supplied the grid treats the result as a single page.
        /// </summary>
        private int _totalPageCount = 1;
        /// <summary>
        /// Setting it also pushes the count to the pager control, creating the pager if needed.
        /// </summary>
        public int TotalPages
        {
            get
            {
                return _totalPageCount;
            }
            set
            {
                _totalPageCount = value;
                Pager.TotalPages = value;
            }
        }

        public bool AllowAdvancedFilter
        {
            set
            {
                _allowAdvancedFilter = value;
            }
        }

        public bool AllowQuickSearch
        {
            set
            {
                _allowQuickSearch = value;
            }
        }

        /// <summary>
        /// Returns the first control in the cell at the given row and column. rowIndex indexes the
        /// Rows collection, which holds data rows only, so header and pager rows are not counted.
        /// </summary>
        public Control GetCellControl(int rowIndex, int columnIndex)
        {
            DataControlFieldCell cell = this.Rows[rowIndex].Controls[columnIndex] as DataControlFieldCell;
            return cell.Controls[0];
        }
        
        /// <summary>
        /// Created on first read, so TotalPages and PageIndex can be pushed to it before
        /// InitializeBottomPager places it in the layout.
        /// </summary>
        internal K2GridViewPager Pager 
        {
            get
            {
                if (_k2Pager1 == null)
                    _k2Pager1 = new K2GridViewPager();
                return _k2Pager1;
            }
        }

        /// <summary>
        /// Switches to custom paging so the data source needs only the current page. VirtualCount
        /// is pages times page size, and CurrentPageIndex turns the filter's row offset back into a
        /// page number. For example, TotalPages 5, PageSize 10 and Filter.PageIndex 20 give
        /// VirtualCount 50 and current page 2.
        /// </summary>
        protected override void InitializePager(GridViewRow row, int columnSpan,
            PagedDataSource pagedDataSource)
        {
            pagedDataSource.AllowPaging = true;
            pagedDataSource.AllowCustomPaging = true;
            pagedDataSource.VirtualCount = _totalPageCount * this.Filter.PageSize;
            pagedDataSource.CurrentPageIndex = this.Filter.PageIndex / (this.Filter.PageSize);            

            // Pager content is built only for a top position. OnInit sets TopAndBottom, so this
            // branch runs unless the position is changed after init.
            if (this.PagerSettings.Position == PagerPosition.Top ||
                this.PagerSettings.Position == PagerPosition.TopAndBottom)
            {
                // When the grid's first child control has no children yet, no pager content is
                // built. The row is only made visible, and only if quick search is allowed.
                if (this.Controls[0].Controls.Count == 0)
                {
                    if (_allowQuickSearch)
                    {
                        row.Visible = true;
                    }
                }
                else
                {
                    // Without this hack, DataPager shows 2 (equals total number of rows)
                    // when resultset only has 1 page
                    // because DataPager shows virtual count instead of actual number of
                    // visible pages.
                    if (TotalPages <= 1)
                    {
                        pagedDataSource.VirtualCount += 1;
                    }

                    base.InitializePager(row, columnSpan, pagedDataSource);

                    // The custom pager is added to this same row only when there is more than one
                    // page.
                    if (TotalPages > 1)
                        InitializeBottomPager(row, columnSpan, pagedDataSource);
                }
            }
        }

        /// <summary>
        /// Stretches the row's first cell to full width and appends a full-width, single-cell table
        /// holding the custom pager, centered. An ID is required because the pager receives the
        /// grid's ID as GridViewId.
        /// </summary>
        protected virtual void InitializeBottomPager(GridViewRow row, int columnSpan,
            PagedDataSource pagedDataSource)
        {            
            TableCell tc = row.Cells[0];
            tc.Style.Add(HtmlTextWriterStyle.Width, "100%");

            if (this.AllowPaging)
            {
                if (this.ID == null)
                {
                    // Thrown only when paging is on, since the pager cannot be linked to a grid
                    // without an ID.
                    throw new Exception(this.ToString() + " ID property can not be NULL.");
                }
                Pager.GridViewId = this.ID;
                
                Table tbl = new Table();
                tbl.Width = new Unit(100, UnitType.Percentage);
                tbl.CellPadding = 0;
                tbl.CellSpacing = 0;

                TableRow tr = new TableRow();

                TableCell tc1 = new TableCell();
                tc1.Controls.Add(Pager);
                tr.Cells.Add(tc1);

                tc1.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                tbl.Rows.Add(tr);

                Pager.ID = "K2SPGridViewPager1";
                tc.Controls.Add(tbl);
            }
        }

        /// <summary>
        /// Marks the grid for rebinding and raises Filtering with FilterExpression left null.
        /// </summary>
        private void imageButt_Click(object sender, ImageClickEventArgs e)
        {
            this.RequiresDataBinding = true;
            FilterCommandEventArgs args = new FilterCommandEventArgs();
            OnFilterCommand(args);
        }

        /// <summary>
        /// Stores the text and hands it to every quick-searchable template column as its
        /// SearchValue, including hidden ones. It then ORs one WHERE clause per visible searchable
        /// column into the filter. For example, "abc" gives string columns a Like clause on "abc"
        /// and numeric columns none, because it fails to parse.
        /// </summary>
        public void Search(string value)
        {
            _searchExpression = value;
            foreach (DataControlField field in this.Columns)
            {
                if (field is K2TemplateField)
                {
                    if (((K2TemplateField)field).AllowQuickSearch)
                        ((K2TemplateField)field).SearchValue = _searchExpression;
                }
            }

            SearchAllColumns(RegularFilter.FilterCondition.OR, true);
        }

        /// <summary>
        /// Adds clauses under the "QuickSearch" section, choosing the value type by the column's
        /// kind. Kinds are checked in the order date, lookup, numeric, string, so a column flagged
        /// as several takes the first match. Columns that match no kind, or whose value cannot be
        /// converted, add nothing.
        /// </summary>
        private void SearchAllColumns(RegularFilter.FilterCondition Condition, bool useValidDate)
        {
            string value = _searchExpression;
            string section = "QuickSearch";
            foreach (DataControlField field in this.Columns)
            {
                if (field is K2TemplateField)
                {
                    K2TemplateField tf = (K2TemplateField)field;
                    if (tf.Visible)
                    {
                        if (tf.AllowQuickSearch)
                        {
                            DateTime dateValue = DateTime.MinValue;
                            int numValue = -1;
                            if (tf.IsDateTime)
                            {
                                // On a failed parse dateValue stays DateTime.MinValue. With
                                // useValidDate that skips the clause; without it, MinValue itself
                                // is searched.
                                DateTime.TryParse(value, out dateValue);
                                if (useValidDate)
                                {
                                    if (dateValue > DateTime.MinValue)
                                    {
                                        this.Filter.AddWhere(section, tf as K2TemplateField,
                                      Comparison.Like, dateValue, Condition);
                                    }
                                }
                                else this.Filter.AddWhere(section, tf as K2TemplateField,
                                      Comparison.Like, dateValue, Condition);
                            }
                            else if (tf.IsLookupField)//lookup
                            {
                                // LookUpValueResolver names an enum type. The search text is
                                // matched case-insensitively as a substring of its member names,
                                // and the first hit is converted to its integer value. For
                                // example, "app" against members Pending and Approved gives
                                // Approved's number. With no hit, val stays an empty string.
                                if (!String.IsNullOrEmpty(tf.LookUpValueResolver))
                                {
                                    string stringValue = string.Empty;
                                    string[] texts =
                                        Enum.GetNames(Type.GetType(tf.LookUpValueResolver));
                                    object val = String.Empty;
                                    foreach (string text in texts)
                                    {
                                        if (text.ToUpper().Contains(value.ToUpper()))
                                        {
                                            val = Utility.ChangeType(text, Type.GetType(tf.LookUpValueResolver), typeof(int));
                                            break;
                                        }
                                    }
                                    stringValue = val.ToString();
                                    if (Utility.IsStringNumeric(stringValue))
                                    {
                                        int.TryParse(stringValue, out numValue);
                                        this.Filter.AddWhere(section, tf as K2TemplateField,
                                            Comparison.Like, numValue, Condition);
                                    }
                                }
                            }
                            else if (tf.IsNumeric)//numeric value
                            {
                                // Both checks must pass, and int.TryParse also rejects values
                                // beyond Int32 range, such as "99999999999".
                                if (Utility.IsStringNumeric(value.Trim()) && int.TryParse(value.Trim(), out numValue))
                                {
                                    this.Filter.AddWhere(section, tf as K2TemplateField,
                                      Comparison.Like, numValue, Condition);
                                }
                            }
                            else if (tf.IsString)
                            {
                                this.Filter.AddWhere(section, tf as K2TemplateField,
                                  Comparison.Like, value, Condition);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first K2TemplateField whose selected property equals
        /// fieldName by ordinal, case-sensitive comparison, or null if none does. Non-template
        /// columns are skipped.
        /// </summary>
        private K2TemplateField FindTemplateField(string fieldName, FieldType byFieldType)
        {
            K2TemplateField templateField = null;
            foreach (DataControlField field in this.Columns)
            {
                if (field is K2TemplateField)
                {
                    if (byFieldType == FieldType.DataField)
                    {
                        if (((K2TemplateField)field).DataField == fieldName)
                        {
                            templateField = (K2TemplateField)field;
                            break;
                        }
                    }
                    else if (byFieldType == FieldType.SortExpression)
                    {
                        if (((K2TemplateField)field).SortExpression == fieldName)
                        {
                            templateField = (K2TemplateField)field;
                            break;
                        }
                    }
                    else if (byFieldType == FieldType.FilterExpression)
                    {
                        if (((K2TemplateField)field).FilterExpression == fieldName)
                        {
                            templateField = (K2TemplateField)field;
                            break;
                        }
                    }
                }
            }
            return templateField;
        }

        /// <summary>
        /// Instead of sorting rows, records the order in the filter and updates the header
        /// template's sort display. An expression matching no column does nothing. The base Sort is
        /// not called, so the base Sorting event is not raised here. sortDirection.ToString()
        /// passes "Ascending" or "Descending".
        /// </summary>
        public override void Sort(string sortExpression, SortDirection sortDirection)
        {
            K2TemplateField tField =
                FindTemplateField(sortExpression, FieldType.SortExpression);

            if (tField != null)
            {
                if (tField.HeaderTemplate is K2HeaderTemplate)
                {
                    ((K2HeaderTemplate)tField.HeaderTemplate).SortHeader(sortDirection);
                }
                this.Filter.ORDER_BY(tField, sortDirection.ToString());
            }
        }

        /// <summary>
        /// Lazily created and replaceable. Assigning a new instance drops the clauses, page size
        /// and offset written to the old one.
        /// </summary>
        public CriteriaFilter Filter
        {
            get
            {
                if (_filter == null)
                    _filter = new CriteriaFilter();
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }

        public string QueryName
        {
            set
            {
                this.Filter.QueryName = value;
            }
        }

        /// <summary>
        /// Keeps the filter's page size equal to the grid's, which InitializePager needs for
        /// VirtualCount and the page conversion.
        /// </summary>
        public override int PageSize
        {
            get
            {
                return base.PageSize;
            }
            set
            {
                this.Filter.PageSize = value;
                base.PageSize = value;
            }
        }

        /// <summary>
        /// The filter stores a row offset, not a page number: page 3 with PageSize 10 stores 30.
        /// Set PageSize first, since the offset uses the size current at that moment.
        /// </summary>
        public override int PageIndex
        {
            get
            {
                return base.PageIndex;
            }
            set
            {
                this.Filter.PageIndex = value * this.PageSize;
                Pager.PageIndex = value;                                
                base.PageIndex = value;
            }
        }

        protected virtual void InitializeHeaderRow(GridViewRow row, DataControlField[] fields)
        {
        }

        /// <summary>
        /// The base runs first so the header cells exist before InitializeHeaderRow, an empty hook
        /// here, sees them.
        /// </summary>
        protected override void InitializeRow(GridViewRow row, DataControlField[] fields)
        {
            base.InitializeRow(row, fields);

            if (row.RowType == DataControlRowType.Header)
            {
                InitializeHeaderRow(row, fields);
            }
        }

        /// <summary>
        /// Adds a filter box and comparison list to the header of each quick-searchable
        /// K2TemplateField. headerRow.Cells and fields are indexed by position in Columns, so those
        /// must line up one to one.
        /// </summary>
        protected virtual void AddFilters(GridViewRow headerRow, DataControlField[] fields)
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                DataControlField tmp = this.Columns[i];
                if (tmp is K2TemplateField)
                {
                    bool showFilter = ((K2TemplateField)this.Columns[i]).AllowQuickSearch;
                    if (showFilter)
                        AddFilter(i, headerRow.Cells[i], fields[i]);
                }
            }
        }

        /// <summary>
        /// Appends a line break, a text box and a comparison dropdown to the header cell. If the
        /// cell has no controls, its Text is first moved into a literal, because a cell with child
        /// controls renders them instead of Text.
        /// </summary>
        protected virtual void AddFilter(int columnIndex, TableCell headerCell, DataControlField field)
        {
            if (headerCell.Controls.Count == 0)
            {
                LiteralControl ltrl = new LiteralControl(headerCell.Text);
                headerCell.Controls.Add(ltrl);
            }

            LiteralControl brControl = new LiteralControl("</br>");
            headerCell.Controls.Add(brControl);

            TextBox txt = null;

            // New controls get IDs built from the grid's ID and the column index; for example,
            // grid "Tasks" column 2 gives "Tasks_txtFilter2".
            if (m_txtFilter.Contains(columnIndex))
            {
                txt = (TextBox)m_txtFilter[columnIndex];
            }
            else
            {
                txt = new TextBox();
                txt.ID = this.ID + "_txtFilter" + columnIndex.ToString();

                // Width is the column's item width less 40px, falling back to the header width; a
                // width of 150 gives "110px". With neither set, the box keeps its default width.
                if (field.ItemStyle.Width.Value != 0)
                {
                    txt.Style.Add(HtmlTextWriterStyle.Width,
                         Convert.ToString(field.ItemStyle.Width.Value - 40) + "px");
                }
                else if (field.HeaderStyle.Width.Value != 0)
                {
                    txt.Style.Add(HtmlTextWriterStyle.Width,
                        Convert.ToString(field.HeaderStyle.Width.Value - 40) + "px");
                }

                txt.Style.Add(HtmlTextWriterStyle.Height, "10px");
                txt.Style.Add(HtmlTextWriterStyle.FontSize, "9px");
                m_txtFilter[columnIndex] = txt;
            }

            DropDownList ddlComparisons = null;
            if (m_ddlFilter.Contains(columnIndex))
            {
                ddlComparisons = (DropDownList)m_ddlFilter[columnIndex];
            }
            else
            {
                ddlComparisons = new DropDownList();
                ddlComparisons.ID = this.ID + "_ddlFilter" + columnIndex.ToString();
                // The blank first entry is the default, and GetFilterCommand skips a column while
                // it is selected.
                ddlComparisons.Items.Add(" ");
                ddlComparisons.Items.Add("Like");
                ddlComparisons.Items.Add("=");
                ddlComparisons.Items.Add("<");
                ddlComparisons.Items.Add(">");
                ddlComparisons.Items.Add("<=");
                ddlComparisons.Items.Add(">=");
                // Changing the comparison posts back at once and runs HandleFilterCommand; typing
                // in the text box alone does not post back.
                ddlComparisons.AutoPostBack = true;
                ddlComparisons.SelectedIndexChanged +=
                    new EventHandler(HandleFilterCommand);
                ddlComparisons.Style.Add(HtmlTextWriterStyle.Width, "35px");
                ddlComparisons.Height = new Unit("15px");
                ddlComparisons.Style.Add(HtmlTextWriterStyle.FontSize, "9px");
                m_ddlFilter[columnIndex] = ddlComparisons;
            }

            headerCell.Controls.Add(txt);
            headerCell.Controls.Add(ddlComparisons);
        }

        /// <summary>
        /// Marks the grid for rebinding, applies every filled filter to Filter, and raises
        /// Filtering with the resulting text.
        /// </summary>
        private void HandleFilterCommand(object sender, EventArgs e)
        {
            this.RequiresDataBinding = true;
            FilterCommandEventArgs args = new FilterCommandEventArgs();
            args.FilterExpression = GetFilterCommand();
            OnFilterCommand(args);
        }

        protected virtual void OnFilterCommand(FilterCommandEventArgs e)
        {
            if (Filtering != null)
            {
                Filtering(this, e);
            }
        }

        /// <summary>
        /// For each quick-searchable column with a comparison chosen and non-empty text, adds a
        /// WHERE clause to Filter. The returned string is only the last such column's text; boxes
        /// "a" in column 1 and "b" in column 3 return "b". It reads the cached controls by index,
        /// so AddFilter must have run for those columns.
        /// </summary>
        protected virtual string GetFilterCommand()
        {
            string command = "";
            for (int i = 0; i < this.Columns.Count; i++)
            {
                if (this.Columns[i] is K2TemplateField)
                {
                    bool showFilter = ((K2TemplateField)this.Columns[i]).AllowQuickSearch;
                    if (showFilter)
                    {
                        DataControlFieldHeaderCell tc =
                            (DataControlFieldHeaderCell)(this.HeaderRow.Cells[i]);
                        TextBox txt = (TextBox)m_txtFilter[i];
                        DropDownList ddlComparison = (DropDownList)m_ddlFilter[i];

                        if (!String.IsNullOrEmpty(ddlComparison.SelectedValue.Trim()))
                        {
                            K2TemplateField tf = (K2TemplateField)this.Columns[i];
                            if (!String.IsNullOrEmpty(txt.Text))
                            {
                                Filter.AddWhere(tf,
                                    Utility.GetComparisons(ddlComparison.SelectedValue), txt.Text);
                                command = txt.Text;
                            }
                        }
                    }
                }
            }

            return command;
        }

        public override object DataSource
        {
            get
            {
                return base.DataSource;
            }
            set
            {
                base.DataSource = value;
            }
        }

        /// <summary>
        /// ExpandNode swaps the image between the two paths and flips its Expand attribute. It then
        /// takes the part of the Grid ID before "ExpandNode" and looks up IDs ending
        /// "ExpandNode_&lt;ParentNumber&gt;_1", "_2", and so on until one is missing. For example,
        /// "g_ExpandNode_3" with ParentNumber 3 checks "g_ExpandNode_3_1", then "g_ExpandNode_3_2".
        /// Each Child element with the same ParentNumber is shown if hidden, taking on the parent's
        /// CSS class, or hidden if shown. The script is registered once per page under its name.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (!Page.ClientScript.IsClientScriptBlockRegistered("SetChildGridVisibility"))
            {
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(),
                    "SetChildGridVisibility",
                    @"function ExpandNode(Grid, Image, ContractedImagePath, ExpandedImagePath)
                {
                    var TheParent = document.getElementById(Grid);
                    var TheImage = document.getElementById(Image);
                    if (TheParent != null)
                    {
                        if (TheImage.attributes[""Expand""].value == ""true"")
                        {
                            TheImage.src = ContractedImagePath;                         
                            TheImage.attributes[""Expand""].value = ""false"";
                        }
                        else
                        {
                            TheImage.src = ExpandedImagePath;
                            TheImage.attributes[""Expand""].value = ""true"";
                        }                        

                        var ParentNumber = parseInt(TheParent.attributes[""ParentNumber""].value);
                        var ParentIdText = Grid.split(""_"");

                        var RowID = """";
                        var StopReading = false;
                        for (var i = 0; i < ParentIdText.length; i++) 
                        {
                            
                            if (ParentIdText[i] == ""ExpandNode"")
                            {
                                break;   
                            }
                            else
                            {
                                RowID += ParentIdText[i] + ""_"";
                            }
                        }
                        
                        var ChildNumber = 1;
                        var ChildV = document.getElementById(RowID + ""ExpandNode_"" + 
                                    ParentNumber + ""_"" + ChildNumber);
                        
                        while (ChildV != null)
                        {
                            if (ChildV.attributes[""NodeType""] != null)
                            {
                                var InnerNumber = parseInt(ChildV.attributes[""ParentNumber""].value);
                                //var test = ""other"";
                                if (InnerNumber == ParentNumber)
                                {
                                    if(ChildV.style.display == ""none"")
                                    {
                                        if (ChildV.attributes[""NodeType""].value == ""Child"")
                                        {
                                            ChildV.style.display = """";
                                            if (ChildV.className != """" && TheParent.className != """")
                                            {
                                                ChildV.className = ChildV.className + "" "" + TheParent.className; 
                                            }
                                            else if (TheParent.className != """")
                                            {
                                                ChildV.className = TheParent.className;
                                            }
                                            else
                                            {
                                                ChildV.className = """";
                                            }                                           
                                        }
                                    }
                                    else
                                    {
                                        if (ChildV.attributes[""NodeType""].value == ""Child"")
                                        {
                                            ChildV.style.display = ""none"";
                                        }
                                    }
                                }
                            }

                            ChildNumber++;
                            ChildV = document.getElementById(RowID + ""ExpandNode_"" + ParentNumber +
                                        ""_"" + ChildNumber);

                        }
                    }                   
                }
                ", true);
            }

            // PerformPopAction opens Target through WebModal. WebModal appends __LoadIFrame and
            // __Scrolling to the URL, after "?" or "&" depending on whether the URL already has a
            // query string, and returns the dialog's WebModalData.
            if (_allowAdvancedFilter)
            {
                string customFilterScript = @"          

                function PerformPopAction(ActionName, Target, ClientID, Anchor, Title, Props, Height, Width)
                {	        
                    var data = WebModal(Title, Target, Height, Width, false, Props);	        
                }
        
                function WebModal (Title, Url, WindowHeight, WindowWidth, Scrolling, Properties ) 
                {	
	                var o = new Object;
	                o.Title = Title;
	                o.Properties = Properties;   	
            	  

	                var queryStringPrefix;
	                if (Url.indexOf('?')==-1)
		                queryStringPrefix = '?';
	                else
		                queryStringPrefix = '&';
                		
	                var returnValue = window.showModalDialog(Url + queryStringPrefix + '__LoadIFrame=True&__Scrolling=' + 
	                Scrolling, o, 'dialogHeight:' + WindowHeight + '; dialogWidth:' + WindowWidth + '; status:off; center:on; help:off');
                		
                    return returnValue.WebModalData;

                }";

                if (!Page.ClientScript.IsClientScriptBlockRegistered("FilterConfig"))
                {
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "FilterConfig", customFilterScript, true);                                          
                }
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Set before base init so the pager rows exist at both ends; InitializePager builds
        /// content only for a top position.
        /// </summary>
        protected override void OnInit(EventArgs args)
        {
            this.PagerSettings.Position = PagerPosition.TopAndBottom;
            base.OnInit(args);
        }
    }
}
