/*
 * Builds a filter, sort and paging toolbar around a grid of HTML results. The host sets Table,
 * FilterHTML, TotalPages and the other properties before this control's Page_Load runs. That
 * handler then fills the column, sort-column and sort-order lists on the first request, writes the
 * criteria panel from DoPanel into lblCriteriaItems, and wires the client-side handlers, which are
 * keyed by this control's UniqueID. It then shows the grid through FormFirstGridView. OrderBy,
 * SortDirection, ListName, Table and PageSize are copied into hidden fields so they reach the
 * browser with the page. ShowFilter chooses between the quick-search layout and the full criteria
 * panel.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web.Filtering;
using System.Collections.Generic;
using System.Text;
using System.IO;

/// <summary>
/// This will create Filter Criteria Toolbar.
/// </summary>

public partial class Management_Controls_FilterCriteriaBar : System.Web.UI.UserControl
{
    /// <summary>
    /// Prefix for every element id and friendlyname that DoPanel writes, e.g. "Users" gives
    /// "Users_ddlFilterField" and "Users_txtFilterValue", so two bars on one page need different
    /// values.
    /// </summary>
    private string _uniquePage = "";
    /// <summary>
    /// Only used by FormFirstGridView, which copies it into hdnPageSize; 0 unless the host sets
    /// PageSize.
    /// </summary>
    private int _pageSize = 0;
    private string _orderBy = "";
    /// <summary>
    /// Starts as "ASC"; only the SortDirection setter pushes a value into hdnSortDirection, so the
    /// hidden field keeps its markup value until that setter is called.
    /// </summary>
    private string _sortDirection = "ASC";
    /// <summary>
    /// List of Name for all left side Button 
    /// </summary>
    private List<string> _label;
    /// <summary>
    /// List of Id for all left side Button 
    /// </summary>
    private List<string> _id;
    /// <summary>
    /// List of onclick event for all left side Button 
    /// </summary>
    private List<string> _onclick;
    /// <summary>
    /// List of Disabled with onclick event for all left side Button 
    /// </summary>
    private List<string> _disabled;
    /// <summary>
    /// Decide if Button or QueryField
    /// </summary>
    private List<bool> _isSearch;
    /// <summary>
    /// Decides whether the expanded button should be visible or not
    /// </summary>
    private bool _showExpand;
    /// <summary>
    /// Path of Images 
    /// </summary>
    private string _imagePath;
    /// <summary>
    /// Stays null until ListName or Table is set; Table only falls back to its TableName while this
    /// is null or empty.
    /// </summary>
    private string listName = null;
    /// <summary>
    /// When null, Page_Load skips the column lists and criteria panel and hides the navigation bar.
    /// </summary>
    private CriteriaTable _table = null;
    /// <summary>
    /// help id for the page which loaded the filtercriteria bar
    /// </summary>
    private string _helpID = "0";
    /// <summary>
    /// Boolean to show the filter or hide it
    /// </summary>
    private bool _showFilter = false;
    /// <summary>
    /// HTML of the contect (Grid) to be filtered
    /// </summary>
    private string _filterHTML = "";
    /// <summary>
    /// Page count that Page_Load passes to FormFirstGridView; it drives the "Page 1 of N" text and
    /// the arrow classes.
    /// </summary>
    private int _totalPages = 0;

    /// <summary>
    /// Gets and sets whether the filter is shown
    /// </summary>
    public bool ShowFilter
    {
        get { return _showFilter; }
        set { _showFilter = value; }
    }


    /// <summary>
    /// Gets and sets the help ID for the filter criteria bar
    /// </summary>
    public string HelpID
    {
        get { return _helpID; }
        set { _helpID = value; }
    }


    /// <summary>
    /// Gets and sets the visibility of the expand button
    /// </summary>
    public bool ShowExpand
    {
        get { return false;  }
        set { _showExpand = value; }
    }

    /// <summary>
    /// Gets and sets the button or Query Search box. true = Search Search box
    /// </summary>
    public List<bool> IsSearch
    {
        get { return _isSearch; }
        set { _isSearch = value; }
    }

    /// <summary>
    /// Gets and sets the disabled button, it will not fire off onclick event.
    /// </summary>
    public List<string> Disabled
    {
        get { return _disabled; }
        set { _disabled = value; }
    }

    /// <summary>
    /// Sets the DivHeight
    /// </summary>
    public string DivHeight
    {
        // Write-only; the value is added as a CSS height on lblGidView, e.g. "300px".
        set { lblGidView.Style.Add(HtmlTextWriterStyle.Height, value); }
    }

    /// <summary>
    /// Gets and sets the OnClick Javascript function for each left button
    /// </summary>
    public List<string> OnClick
    {
        get { return _onclick; }
        set { _onclick = value; }
    }
    /// <summary>
    /// Gets and Sets the ID for each left button
    /// </summary>
    public List<string> _ID
    {
        get { return _id; }
        set { _id = value; }
    }
    /// <summary>
    ///  Gets and sets the Label for each left button
    /// </summary>
    public List<string> Label
    {
        get { return _label; }
        set { _label = value; }
    }

    /// <summary>
    /// Gets and sets the path for the images
    /// </summary>
    public string ImagePath
    {
        get { return _imagePath; }
        set { _imagePath = value; }
    }

    public string OrderBy
    {
        get { return _orderBy; }
        // Also writes the hidden field, so the designer control hdnOrderBy must already exist when
        // this is set.
        set { _orderBy = value; hdnOrderBy.Value = _orderBy; }
    }

    /// <summary>
    /// CSS class names chosen by FormFirstGridView: the "_active" pair when there is more than one
    /// page, otherwise the "_disabled" pair.
    /// </summary>
    private string buttonRepeat;
    private string rightButtonArrow;

    public string ButtonRepeat
    {
        get { return buttonRepeat; }
        set { buttonRepeat = value; }
    }

    public string RightButtonArrow
    {
        get { return rightButtonArrow; }
        set { rightButtonArrow = value; }
    }

    public string SortDirection
    {
        get { return _sortDirection; }
        set { _sortDirection = value; hdnSortDirection.Value = _sortDirection; }
    }

    public string UniquePage
    {
        get { return _uniquePage; }
        set { _uniquePage = value; }
    }

    public int PageSize
    {
        get { return _pageSize; }
        set { _pageSize = value; }
    }

    public string ListName
    {
        get { return listName; }
        // Trims before storing and mirrors the result into hdnListName; a null value throws on
        // Trim.
        set { listName = value.Trim(); this.hdnListName.Value = listName; }
    }

    public SourceCode.WorkSpace.Web.Filtering.CriteriaTable Table
    {
        get { return _table; }
        // An explicit ListName wins only if it was set before Table; otherwise the table's name is
        // used. A null value throws when no list name is set yet, because TableName is read from
        // it.
        set {
            _table = value;
            if (listName == null || listName == "")
            {
                listName = _table.TableName;
                hdnListName.Value = listName;
            }
        }
    }

    /// <summary>
    /// Adds straight to ddlFilter's items; these persist through view state, so adding them on
    /// every postback would repeat them.
    /// </summary>
    public void AddFilterItem(ListItem FilterItem)
    {
        this.ddlFilter.Items.Add(FilterItem);
    }

    public void AddColumnItem(ListItem ColumnItem)
    {
        this.ddlColumns.Items.Add(ColumnItem);
    }

    public string FilterHTML
    {
        get { return _filterHTML; }
        set { _filterHTML = value; }
    }

    public int TotalPages
    {
        get { return _totalPages; }
        set { _totalPages = value; }
    }

    public string QueryXML
    {
        // Write-only; the trimmed XML goes into the XMLCollection hidden field. A null value
        // throws on Trim.
        set { XMLCollection.Value = value.Trim(); }
    }

    #region Overides
    /// <summary>
    /// Overiding On Init to setup right side buttons
    /// </summary>
    /// <param name="e">EventArgs e</param>
    protected override void OnInit(EventArgs e)
    {
        // Replaces the lists and ImagePath here, so anything assigned before initialisation is
        // lost; hosts must set them later, e.g. in their own Page_Load.
        this._ID = new List<string>();
        this.Label = new List<string>();
        this.OnClick = new List<string>();
        this.Disabled = new List<string>();
        this.IsSearch = new List<bool>();
        this.ImagePath = "../../../../";
    }

    /// <summary>
    /// The parameter shadows the TotalPages property. An empty TableString shows a line break and
    /// hides the navigation bar. Otherwise it shows the table and a page label that never drops
    /// below one page. Page_Load never passes an empty string, so the hide branch is reached only
    /// by outside callers.
    /// </summary>
    public void FormFirstGridView(int TotalPages, string TableString)
    {

        this.hdnPageSize.Value = this.PageSize.ToString();
        if (TableString == string.Empty)
        {
            lblGidView.InnerHtml = @"<br />";
            HideNavBar();
        }
        else
        {
            lblGidView.InnerHtml = TableString;



            // TotalPages 3 gives "Page 1 of 3"; 0 or a negative value gives the fixed "Page 1 of
            // 1" text.
            if (TotalPages > 0)
                this.tdPageNumber.InnerHtml = "Page 1 of " + TotalPages.ToString();
            else
                this.tdPageNumber.InnerHtml = "Page 1 of  1";

            // Forward paging is only offered when there is a second page: 2 or more selects the
            // active classes, 1 or less the disabled ones.
            if (TotalPages > 1)
            {
                ButtonRepeat = "buttonRepeat_active";
                RightButtonArrow = "rightButtonArrow_active";
            }
            else
            {
                ButtonRepeat = "buttonRepeat_disabled";
                RightButtonArrow = "rightButtonArrow_disabled";
            }
        }
    }

    public void ShowNavBar()
    {
        // An empty display value removes the inline hiding, so the element falls back to its
        // stylesheet or default display.
        this.NavigationDiv.Style.Add("display", "");
    }
    public void HideNavBar()
    {
        this.NavigationDiv.Style.Add("display", "none");

    }
    #endregion

    #region Page Events

    /// <summary>
    /// Three steps run in order: build the lists and criteria panel from Table, wire the client
    /// script for the chosen ShowFilter mode, then render the grid text. Properties set by the host
    /// after this runs do not affect this request's output.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (_table != null)
        {

            // The lists keep their items in view state, so they are filled only on the first load.
            if (!IsPostBack)
            {
                // "All" has the same text and value and is always the first quick-search choice.
                this.AddColumnItem(new ListItem("All"));



                // Only columns that are both visible and filterable are listed. Quick-search
                // columns go into ddlColumns with the Actual value, while every such column goes
                // into ddlSortColumn with its Name.
                foreach (CriteriaColumn OnCol in _table.Columns)
                {
                    if (OnCol.IsVisible && OnCol.CanFilter)
                    {
                        // Display text comes from the Management resources by the column's
                        // ResourceName; a missing key gives null text.
                        string Text = Resources.Management.ResourceManager.GetString(OnCol.ResourceName);
                        if (OnCol.CanQuickSearch)
                        {
                            this.AddColumnItem(new ListItem(Text, OnCol.Actual));
                        }
                        ddlSortColumn.Items.Add(new ListItem(Text, OnCol.Name));
                    }
                }

                // One item per SortDirection name: "Ascending" maps to "ASC" and every other name
                // to "DESC". The Trim removes the leading space, so the values are exactly "ASC"
                // and "DESC".
                foreach (string Name in Enum.GetNames(typeof(SourceCode.WorkSpace.Web.Filtering.SortDirection)))
                {
                    string Value = " ASC".ToString().Trim();
                    if (Name != "Ascending")
                        Value = " DESC".ToString().Trim();

                    ListItem Dli = new ListItem(Name, Value);
                    ddlSortOrder.Items.Add(Dli);
                }
            }


            // DoPanel writes through the HtmlTextWriter into this StringWriter. The HTML is read
            // from the StringWriter, not from DoPanel's return value, and it is read before the
            // writers are disposed.
            using (StringWriter Stringwriter = new StringWriter())
            {
                HtmlTextWriter myWriter = new HtmlTextWriter(Stringwriter);
                DoPanel(ref myWriter, _table);
                // The panel is rebuilt on every request, postbacks included, because it is raw
                // HTML and is not kept in view state.
                this.lblCriteriaItems.InnerHtml = Stringwriter.ToString();
                myWriter.Dispose();
            }
        }
        else
        {
            // With no Table there are no criteria to show, so the page label and arrows are
            // hidden.
            HideNavBar();
        }

        // Quick-search layout: changing ddlFilter calls SearchFilterField_Changed, the expand and
        // refresh icons are hidden and their cell styles cleared, and a startup script hides the
        // criteria table.
        if (_showFilter == false)
        {
            ddlFilter.Attributes.Add("onchange", "SearchFilterField_Changed(value,'" + this.UniqueID + "')");
            imgFilterExpand.Visible = false;
            imgRefreshFilterSearch.Visible = false;

            dtRefershFilterSerach.Style.Clear();
            tdFilterExpand.Style.Clear();

            // The script key "startHideTableScript" is registered once per page type, so a second
            // bar on the same page does not add it again.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "startHideTableScript", "HideFilterTable('tblFilter','lblGidView')", true);
        }
        else
        {
            // Full-filter layout: ddlFilter, the search button and the refresh cell all call
            // btnFilterSearch_Click with this control's UniqueID. The extra true argument is
            // passed only from the dropdown.
            ddlFilter.Attributes.Add("onchange", "btnFilterSearch_Click('" + this.UniqueID + "', true)");
            btnFilterSearch.Attributes.Add("onclick", "btnFilterSearch_Click('" + this.UniqueID + "')");
            
            // Adds the handler, or overwrites an existing one, so the cell ends up with exactly
            // this script whatever the markup held.
            if (tdFilterExpand.Attributes["onclick"] == null)
                tdFilterExpand.Attributes.Add("onclick", "HideFilterTableAndExpand('tblFilter','lblGidView')");
            else
                tdFilterExpand.Attributes["onclick"] = "HideFilterTableAndExpand('tblFilter','lblGidView')";
            
            if (dtRefershFilterSerach.Attributes["onclick"] == null)
                dtRefershFilterSerach.Attributes.Add("onclick", "btnFilterSearch_Click('" + this.UniqueID + "')");
            else
                dtRefershFilterSerach.Attributes["onclick"] = "btnFilterSearch_Click('" + this.UniqueID + "')";

            // The quick-search column list is not used in this mode, and a startup script hides
            // the rest of the quick filter on the client.
            ddlColumns.Visible = false;
            Spacer06.Visible = false;

            ScriptManager.RegisterStartupScript(this, this.GetType(), "startHideQuickFilterScript", "HideQuickFilter()", true);
        }

        // Passes the image root to the browser, since the client script builds image paths from
        // it.
        hdnImagePath.Value = ImagePath;


        // An empty FilterHTML is replaced by a fixed "No items were retrieved" table, so
        // FormFirstGridView always receives text here and the navigation bar is not hidden by it.
        if (this.FilterHTML != "")
        {
            this.FormFirstGridView(this.TotalPages, this.FilterHTML);         
        }
        else
        {
            this.FormFirstGridView(this.TotalPages, "<br / ><table width=\"400px\"><tr><td align=\"center\">No items were retrieved using the current filter.</td></tr></table>");
        }
    }

    #endregion

    /// <summary>
    /// Writes the criteria editor as HTML rows: field name, compare operator, a set of alternative
    /// value inputs, and a logical operator. The result goes to the caller's writer. The returned
    /// value is the writer's ToString, not the HTML, which is why Page_Load reads its StringWriter.
    /// </summary>
    public string DoPanel(ref HtmlTextWriter writer, CriteriaTable table)
    {

        // The template is run through a string format, so {1} becomes "Field Name"; the
        // _uniquePage argument in slot {0} is not used by this template. Any literal brace added
        // to these templates must be doubled.
        writer.Write(@"<table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                <tr height=""25px"">
                                    <td valign=""top"">{1}:</td>      
                                    <td></td>                              
                                    <td valign=""top"">", _uniquePage, "Field Name");

        // Rendered right after the field dropdown with the fixed id "HiddenGUID", so the id is not
        // prefixed by _uniquePage.
        HiddenField HiddenGUID = new HiddenField();
        HiddenGUID.ID = "HiddenGUID";

        // Built in code and rendered directly, not added to the control tree, so it gets no
        // postback state and its id is used exactly as given.
        DropDownList ddlFilterField = new DropDownList();
        ddlFilterField.Width = Unit.Pixel(170);
        ddlFilterField.ID = _uniquePage + "_ddlFilterField";

        ddlFilterField.Attributes.Add("friendlyname", _uniquePage + "_ddlFilterField");
        ddlFilterField.Attributes.Add("onchange", "FilterField_Changed()");
        ddlFilterField.CssClass = "ms-input";

        // Lists the same visible, filterable columns as the sort list. Each item carries its
        // column's metadata as attributes.
        foreach (CriteriaColumn OnCol in table.Columns)
        {
            if (OnCol.IsVisible == true && OnCol.CanFilter == true)
            {
                string ColumnDisplayName = Resources.Management.ResourceManager.GetString(OnCol.ResourceName);
                ListItem Dli = new ListItem(ColumnDisplayName, OnCol.Name);

                SourceCode.WorkSpace.Web.Filtering.Operators Ocol = OnCol.Operators;
                // Operator names are joined with commas and the trailing comma trimmed, e.g.
                // Equals and Contains give "Equals,Contains"; a column with no operators gets an
                // empty attribute.
                string Operators = "";
                foreach (SourceCode.WorkSpace.Web.Filtering.Operator Operator in Ocol)
                {
                    Operators = Operators + Operator.Name + ",";
                }
                Dli.Attributes.Add("Operators", Operators.TrimEnd(new char[] { ',' }));

                SourceCode.WorkSpace.Web.Filtering.Operators UIType = OnCol.Operators;
                string UITypes = "";
                foreach (SourceCode.WorkSpace.Web.Filtering.Operator Operator in UIType)
                {
                    // Operators whose UIType is null add nothing, so this list can be shorter than
                    // the Operators list. The UIType attribute is left off entirely when every
                    // UIType is null.
                    UITypes += Operator.UIType != null ? Operator.UIType + "," : "";
                }
                if (UITypes != "")
                {
                    Dli.Attributes.Add("UIType", UITypes.TrimEnd(new char[] { ',' }));
                }

                // Lookup value names are joined the same way into a comma list; an empty list
                // still adds an empty LookUpValues attribute.
                SourceCode.WorkSpace.Web.Filtering.LookUpValues Ocol2 = OnCol.LookUpValues;
                string LookUpValues = "";
                foreach (SourceCode.WorkSpace.Web.Filtering.LookUpValue LookUpValue in Ocol2)
                {
                    LookUpValues = LookUpValues + LookUpValue.Name + ",";
                }
                Dli.Attributes.Add("LookUpValues", LookUpValues.TrimEnd(new char[] { ',' }));
                // Type carries the column's DataType name as text, e.g. its enum member name.
                Dli.Attributes.Add("Type", OnCol.DataType.ToString());
                ddlFilterField.Items.Add(Dli);
            }
        }

        // Rendering order matters: the dropdown and hidden field must be written between the two
        // template strings, so they land inside the open table cell.
        ddlFilterField.RenderControl(writer);
        HiddenGUID.RenderControl(writer);
        writer.Write(@"</td>
                                </tr>
                                <tr height=""25px"">
                                    <td valign=""top"">{0}:</td>        
                                    <td></td>                                    
                                    <td valign=""top"">", "Compare Operator");

        // The compare dropdown is rendered with no items.
        DropDownList ddlFilterCompare = new DropDownList();
        ddlFilterCompare.ID = _uniquePage + "_ddlFilterCompare";
        ddlFilterCompare.Attributes.Add("friendlyname", _uniquePage + "_ddlFilterField");
        ddlFilterCompare.Attributes.Add("onchange", "FilterCompare_Changed()");
        ddlFilterCompare.Width = Unit.Pixel(170);
        ddlFilterCompare.CssClass = "ms-input";
        ddlFilterCompare.RenderControl(writer);

        // Slots used: {0} id prefix, {1} calendar image folder (ImagePath + "Images/calendar/"),
        // {2} "Value", {3} "Specific", {4} "Logical Operator", {5} "And", {6} "Relative Date", {7}
        // ImagePath. With "../../../../" the date icons point to
        // "../../../../Images/calendar/images.gif". Only the text box block starts visible; every
        // other value block starts with display none.
        writer.Write(@"</td>
                                </tr>
                                <tr height=""25px"">
                                    <td id=""{0}_lblFilterValue"" valign=""top"">{2}:</td>
                                    <td valign=""top""> <img src=""{7}Images/required.gif"" style=""width: 5px; height: 19px; vertical-align: top;"" alt="""" id=""imgRequiredField"" />   </td>        
                                    <td valign=""top"">                                           
                                        <div id=""{0}_FirstTextBox""> 
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                             <tr>
                                               
                                                <td>                                     
                                                    <input id=""{0}_txtFilterValue"" class=""ms-input""  friendlyname=""{0}_txtFilterValue"" maxlength=""50"" style=""width:164px""/>                                                    
                                                </td>


                                            </tr>
                                            </table>
                                        </div>
                                        <div id=""{0}_FirstDropDown"" style=""display:none;""> 
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                             <tr>                                                
                                                <td>                                                     
                                                    <Select id=""{0}_ddlFilterValue"" class=""ms-input"" friendlyname=""{0}_ddlFilterValue"" style=""width:170px""></Select>
                                                </td>
                                            </tr>
                                            </table>
                                        </div>
                                        <div id=""{0}_caldOptional"" style=""display:none; margin-bottom: 3px"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <INPUT id=""{0}_SpecificDateValue"" onclick=""SpecificDateValue_Click('{1}')"" type=""radio"" CHECKED name=""{0}_DateValue""/><LABEL for=""{0}_SpecificDateValue"">{3}</LABEL>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td id=""{0}_tdSpecificDate"">
                                                        <input type=""text"" id=""{0}_caldOptionalValue"" disabled=""disabled"" class=""ms-input"" dateformat=""yyyy/mm/dd"" style=""background:whitesmoke; width:139px;""/>
                                                        <img id=""{0}_child_caldOptionalValue"" src=""{1}images.gif"" onclick=""displaycalendar()"" style=""text-align:left;vertical-align:inherit;""/>                                                                                                              
                                                        <input type=""hidden"" id=""hid_{0}_caldOptionalValue""/>
                                                    </td>
                                                </tr>                                                
                                                <tr>
                                                    <td>
                                                        <input id=""{0}_RelativeDateValue"" onclick=""RelativeDateValue_Click('{1}')"" type=""radio"" name=""{0}_DateValue""/>
                                                        <label for=""{0}_RelativeDateValue"">{6}</label>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td id=""{0}_tdRelativeDate"" disabled =""disabled"">
                                                        <Select id=""{0}_ddlDateFilterValue"" class=""ms-input"" friendlyname=""{0}_ddlDateFilterValue"" style=""width:170px""></Select>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                        <Div id=""{0}_caldSingle"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>           
                                                        <input type=""text"" id=""{0}_caldSingleValue"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width:139px;""/>
                                                        <img id=""{0}_child_caldSingleValue"" src=""{1}images.gif"" onclick=""displaycalendar()"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldSingleValue""/>
                                                    </td>
                                                </tr>
                                            </table>                                                
                                        </Div>
                                        <Div id=""{0}_IntSingle"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">    
                                                 <tr>    
                                                    <td width=""6px"">                                                       
                                                    </td>                                                
                                                    <td>                                                        
                                                         {5}                                           
                                                    </td>
                                                </tr>                                           
                                                <tr>    
                                                    <td width=""6px"">
                                                         <img src=""{7}Images/required.gif"" style=""width: 5px; height: 18px; vertical-align: top;"" alt="""" id=""imgLimitReq2"" />
                                                        
                                                    </td>                                                
                                                    <td>                                                        
                                                        <input id=""{0}_txtFilterValue2"" style=""width:158px"" class=""ms-input""  friendlyname=""{0}_txtFilterValue2"" maxlength=""50""/>                                                        
                                                    </td>
                                                </tr>
                                            </table>                                                
                                        </Div>
                                        <Div id=""{0}_caldBetween"" style=""display:none"">
                                           <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween1"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width:139px;""/>
                                                        <img id=""{0}_child_caldBetween1"" src=""{1}images.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldBetween1""/>
                                                    </td>
                                                </tr>
                                                <tr>
                                                     <td>{5}</td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween2"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width:139px;""/>
                                                        <img id=""{0}_child_caldBetween2"" src=""{1}images.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldBetween2""/>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                    </td>
                                </tr>
                                <tr height=""25px"">
                     <td id =""{0}_tdFilterLogical"">{4}:</td>           
                    <td></td>                         
         <td>", _uniquePage, ImagePath + @"Images/calendar/", "Value", "Specific",
     "Logical Operator", "And", "Relative Date", ImagePath);

        // Its items are the names of ControlFilterCondition, with each name used as both the text
        // and the value.
        DropDownList ddlFilterLogical = new DropDownList();
        ddlFilterLogical.ID = _uniquePage + "_ddlFilterLogical";
        ddlFilterLogical.Attributes.Add("friendlyname", _uniquePage + "_ddlFilterLogical");
        ddlFilterLogical.CssClass = "ms-input";
        ddlFilterLogical.Width = Unit.Pixel(170);

        foreach (string ControlFilterConditionName in Enum.GetNames(typeof(SourceCode.WorkSpace.Web.Filtering.RegularFilter.ControlFilterCondition)))
        {
            ListItem Item = new ListItem(ControlFilterConditionName);
            ddlFilterLogical.Items.Add(Item);
        }
        ddlFilterLogical.RenderControl(writer);

        // Closes the cell, row and outer table that the first template opened.
        writer.Write(@"</td></tr></table>");

        return writer.ToString();
    }
}
