/*
 * Shows one workflow server error log as a filtered, paged grid. On the first request the page
 * decodes the "xdata" query value, stores the log name, log ID and host name and port, writes an
 * HTML-encoded breadcrumb header and adds a Retry button. On every request, postbacks included,
 * Page_Load sets up the filter bar and calls AddFirstList. AddFirstList picks the saved default
 * filter or a new one, works out the sort column, fetches the first page of rows through
 * WorkflowManagement and renders them as grid HTML. Any error while building the grid redirects
 * the user to the generic error page.
 */
#region using
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using System.Web.UI;
#endregion

public partial class Management_Plugins_K2Server_Pages_ErrorLogs : System.Web.UI.Page
{
    #region Private Variables
    private long _gridCounter = 0;
    private string _errLogName;

    private string _currentProcess;
    private string _processFolder;
    private string _processName;

    private int _procSetId;
    private string _procId;

    private string _hostServerName;
    private string _hostServerPort;
    private string _errLogID;
    #endregion
    #region Access Methods
    /// <summary>
    /// Kept in view state because the query string is read only on the first request, and
    /// AddFirstList needs the ID on postbacks too. The setter also copies the ID into ErrorLogNo's
    /// Value.
    /// </summary>
    public string ErrLogID
    {
        get
        {
            // The getter reloads the field from view state on each call; if the key is absent it
            // returns whatever the field already holds.
            if (ViewState["ErrLogID"] != null) _errLogID = ViewState["ErrLogID"].ToString();
            return _errLogID;
        }
        set
        {
            ViewState["ErrLogID"] = value;
            _errLogID = value;
            ErrorLogNo.Value = _errLogID;
        }
    }
    public string ProcId
    {
        get
        {
            return _procId;
        }
        set
        {
            _procId = value;
        }
    }
    public string CurrentProcess
    {
        get
        {
            return _currentProcess;
        }
        set
        {
            _currentProcess = value;
        }
    }

    public int ProcSetId
    {
        get
        {
            return _procSetId;
        }
        set
        {
            _procSetId = value;
        }
    }
    public string ProcessName
    {
        get
        {
            return _processName;
        }
        set
        {
            _processName = value;
        }
    }
    public string ProcessFolder
    {
        get
        {
            return _processFolder;
        }
        set
        {
            _processFolder = value;
        }
    }
    public long Counter
    {
        get
        {
            return _gridCounter;
        }
        set
        {
            _gridCounter = value;
        }
    }
    /// <summary>
    /// Host name and port are kept in view state because AddFirstList uses them on every request,
    /// postbacks included, to create WorkflowManagement.
    /// </summary>
    public string HostServerPort
    {
        get
        {
            if (ViewState["HostServerPort"] != null) _hostServerPort = ViewState["HostServerPort"].ToString();
            return _hostServerPort;
        }
        set
        {
            ViewState["HostServerPort"] = value;
            _hostServerPort = value;
        }
    }
    public string HostServerName
    {
        get
        {
            if (ViewState["HostServerName"] != null) _hostServerName = ViewState["HostServerName"].ToString();
            return _hostServerName;
        }
        set
        {
            ViewState["HostServerName"] = value;
            _hostServerName = value;
        }
    }
    /// <summary>
    /// Unlike ErrLogID and the host values, this is held only in a field, so it is null on
    /// postbacks; the header that uses it is built only on the first request.
    /// </summary>
    public string ErrLogName
    {
        get
        {
            return _errLogName;
        }
        set
        {
            _errLogName = value;
        }
    }
    public string TypeID { get; set; }
    public string ObjectID { get; set; }

    #endregion
    #region Events Load
    /// <summary>
    /// Query values are read only on the first request and kept in view state; the filter bar and
    /// grid are rebuilt on every request, postbacks included.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (this.Page.IsPostBack == false)
        {
            // All page parameters arrive packed in the single xdata value. The assignments below
            // go through the property setters, so the ID and host values also land in view state.
            var tempDit = Management.DeserializeQueryString(Request.QueryString["xdata"]);

            ErrLogName = tempDit["ErrorLogName"];
            ErrLogID = tempDit["ErrLogID"];
            HostServerName = tempDit["HostServerName"];
            HostServerPort = tempDit["HostServerPort"];

            // Every value taken from the request is HTML-encoded before it goes into the label;
            // the resource strings are inserted unchanged.
            lblHeader.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcErrorLogs + " > " + HttpUtility.HtmlEncode(ErrLogName);

            // The Retry button is added with the "disabled" entry and calls the client-side
            // RetryError function.
            TopButtonBar1._ID.Add("btnRetry");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../Images/refresh_green2.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnRetry);
            TopButtonBar1.OnClick.Add("javascript:RetryError();");
            TopButtonBar1.IsSearch.Add(false);

        }


        // This block sits outside the postback check, so the filter bar is configured and the grid
        // rebuilt on every request.
        try
        {
            // The same UniqueID goes to the bar as UniquePage and into hdnUniquePage, so the
            // server control and the hidden field carry one identifier.
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;
            FilterCriteriaBar1.Table = ErrorLogAccess.WorkspaceTable;
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            FilterCriteriaBar1.HelpID = "35120";

            string filterResults = AddFirstList();
            if (filterResults != "")
            {
                FilterCriteriaBar1.FilterHTML = filterResults;
            }

        }
        catch (System.Exception ex)
        {
            // AddFirstList prefixes its errors with "Could not load the grid: ", so the message
            // sent here reads "Error: Could not load the grid: ...". It passes through
            // EncodeText.Encode64 before going into the ErrorMessage query value.
            Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
        }

    }

    #endregion
    #region Filter
    /// <summary>
    /// Fills the filter dropdown from the user's saved queries for this list and chooses the
    /// starting filter. It returns either the HTML for the first grid page or a message. Example:
    /// saved queries A (GUID 3) and B (GUID 7, default) give the items (None)/-1, A/3 and B/7, with
    /// B selected and B's criteria used for the query.
    /// </summary>
    private string AddFirstList()
    {
        // Stays -1 unless a default query is found. Only a positive GUID selects a saved filter
        // below, so anything else falls back to a new filter.
        int iFilterGuid = -1;

        string allListTypes = UserPreferences.GetUserPreferenceXML(ErrorLogAccess.ListName);
        CriteriaCollection temp = null;
        CriteriaFilter oFirstFilter = null;
        if (allListTypes != string.Empty)
        {
            // Try to deserialize and show them to the user
            temp = CriteriaCollection.DeserializeQueryCollection(allListTypes);
            // The bar is given the same saved XML that fills the dropdown.
            FilterCriteriaBar1.QueryXML = allListTypes;
        }
        else
        {
            // No saved queries for this list, start with an empty collection
            temp = new CriteriaCollection();
            FilterCriteriaBar1.QueryXML = temp.SerializeQueryCollection();

        }

        // The "(None)" entry with value -1 is always added first, ahead of the saved queries.
        FilterCriteriaBar1.AddFilterItem(new System.Web.UI.WebControls.ListItem("(None)", "-1"));

        foreach (CriteriaFilter oCF in temp)
        {
            System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem(oCF.QueryName, oCF.GUID.ToString());
            // If several saved queries are flagged default, each is marked selected, but only the
            // last one's GUID is kept for the query.
            if (oCF.DefaultFilter)
            {
                item.Selected = true;
                iFilterGuid = oCF.GUID;
            }
            FilterCriteriaBar1.AddFilterItem(item);
        }

        if (iFilterGuid > 0)
        {
            oFirstFilter = temp.FindQueryByGuid(iFilterGuid);
        }
        else
        {
            oFirstFilter = new CriteriaFilter();
            oFirstFilter.SetLists();
        }

        try
        {
            int PageSize = 0;
            // Every load starts at page index 0 with the user's page size, whatever page a saved
            // filter held before.
            PageSize = TopQueryBuilder.GetUserPageSize();

            oFirstFilter.PageSize = PageSize;
            oFirstFilter.PageIndex = 0;

            FilterCriteriaBar1.PageSize = PageSize;

            int intTotalPages = 0;
            string strOrder = string.Empty;
            string strOrderDirection = string.Empty;


            // With several OrderBy entries, the loop leaves the last entry's column and direction.
            // Only that pair reaches the bar and the server call.
            if (oFirstFilter.OrderByCollection.Count > 0)
            {
                foreach (OrderBy ob in oFirstFilter.OrderByCollection)
                {
                    strOrder = ob.ColumnName;
                    strOrderDirection = ob.SortDirection;
                }
            }

            else
            {
                // With no saved order, the first column flagged IsDefaultOrder is added to the
                // filter as ascending. If no column is flagged, both strings stay empty.
                foreach (CriteriaColumn col in ErrorLogAccess.WorkspaceTable.Columns)
                {
                    if (col.IsDefaultOrder == true)
                    {
                        oFirstFilter.ORDER_BY(col, "ASC");
                        strOrder = col.Name;
                        strOrderDirection = "ASC";
                        break;
                    }
                }
            }

            FilterCriteriaBar1.OrderBy = strOrder;
            FilterCriteriaBar1.SortDirection = strOrderDirection;

            DataTable oTable = null;

            // A new WorkflowManagement instance is created for this one call and disposed by the
            // using block. The total page count comes back through the out parameter.
            using (WorkflowManagement wm = new WorkflowManagement(HostServerName, HostServerPort))
            {
                // Convert.ToInt32 turns a null ErrLogID into 0; non-numeric text throws, which the
                // catch below rewraps.
                oTable = wm.GetErrorLogDataTable(Convert.ToInt32(ErrLogID), out intTotalPages, wm.CreateErrorLogCriteriaFilter(oFirstFilter, strOrder, strOrderDirection));
            }

            FilterCriteriaBar1.TotalPages = intTotalPages;

            string strRes = FilterToFilterConvertion.BuildDataGrid(oTable, ErrorLogAccess.WorkspaceTable,
                "", "", oFirstFilter, intTotalPages, "../../../../", FunctionColumn.Check, ErrorLogAccess.CheckFunction,
                true, 0, 0);

            oTable.Dispose();
            // An empty grid result is replaced by a message: Filter_Empty_Items when the filter
            // has regular criteria, otherwise Filter_No_Items.
            if (strRes == "" && oFirstFilter.RegularFilterCollection.Count > 0)
            {
                return "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
            }
            if (strRes == "")
            {
                return "<br />&nbsp; " + Resources.Management.Filter_No_Items;
            }
            else
            {
                return strRes;
            }
        }
        catch (System.Exception e)
        {
            // Any failure, including one from WorkflowManagement, is rethrown as a plain Exception
            // that keeps only the message. Page_Load catches it and redirects.
            throw new System.Exception("Could not load the grid: " + e.Message);
        }
    }

    private void dg_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
    {
        throw new System.Exception("The method or operation is not implemented.");
    }
    #endregion

    /// <summary>
    /// Turns off browser and server caching before the rest of the page lifecycle runs, so each
    /// visit fetches the error rows again.
    /// </summary>
    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
