/*
 * Builds the page that lists every process instance on one workflow server. Page_Load reads the
 * host name and port from the xdata query value, writes a breadcrumb, fills the top button bar and
 * then calls DefineFilterBar. DefineFilterBar configures the filter bar and asks AddFirstList for
 * the grid HTML. AddFirstList loads the user's saved filters, picks the default one, fixes page
 * size and sort order, fetches the first page through WorkflowManagement and renders it. A failure
 * while loading the grid comes out of AddFirstList as an exception, and DefineFilterBar turns it
 * into a redirect to the generic error page. OnPreInit turns off caching before any of this runs.
 */
#region using

using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Workflow.Client;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;
using System.Collections.Generic;
using Management = SourceCode.Workspace.Management.Management;
using System.Configuration;

#endregion using

public partial class Management_Plugins_K2Server_Pages_ProcInstancesAll : Page
{
    #region declarations

    /// <summary>
    /// Backs Counter and starts at 0 on each request, because nothing on this page keeps it between
    /// requests.
    /// </summary>
    private long _gridCounter = 0;

    private string _procId;
    private string _domain;
    private string _currentProcess;
    /// <summary>
    /// Backs ProcSetId. Page_Load sets it to 0, and AddFirstList skips the grid query only when it
    /// is -1.
    /// </summary>
    private int _procSetId;

    private string _processName;

    private string _processFolder;

    private string _connString;

    private string _serverPort;

    private string _serverName;

    private string _hostServerName;

    private string _hostServerPort;

    #endregion declarations

    #region Properties

    public string ProcId
    {
        get { return _procId; }
        set { _procId = value; }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string CurrentProcess
    {
        get { return _currentProcess; }
        set { _currentProcess = value; }
    }

    public int ProcSetId
    {
        get { return _procSetId; }
        set { _procSetId = value; }
    }

    public bool CanDisable
    {
        get
        {
            // A missing DisableDeleteLogs setting gives false. A value that is present goes
            // through bool.Parse, so it must read true or false in any letter case, or a
            // FormatException is thrown.
            return (ConfigurationManager.AppSettings["DisableDeleteLogs"] != null) ? bool.Parse(ConfigurationManager.AppSettings["DisableDeleteLogs"]) : false;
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
        get { return _processFolder; }
        set
        {
            _processFolder = value;
        }
    }

    public string ConnString
    {
        get { return _connString; }
        set { _connString = value; }
    }

    public string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }

    public string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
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

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }
    #endregion Properties

    #region Events

    protected void Page_Load(object sender, EventArgs e)
    {
        // DeserializeQueryString turns the xdata parameter into key/value pairs. The dictionary
        // indexer below throws KeyNotFoundException if HostServerName or HostServerPort is
        // missing.
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        ProcessFolder = string.Empty;
        ProcessName = string.Empty;
        // ProcSetId is 0 here, which is not -1, so AddFirstList always queries the server for the
        // grid on this page.
        ProcSetId = 0;
        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];
        ProcId = string.Empty;

        // A missing viewType is treated like Functional and puts host:port first. Any other value
        // puts the server label first and uses ServerName and ServerPort instead of the host
        // values. Only the host and port text is HTML-encoded; resource strings are inserted as
        // they are.
        if (Request.QueryString["viewType"] == "Functional" || Request.QueryString["viewType"] == null)
        {
            lblInstanceName.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcMngProcInstsAll;
        }
        else
        {
            lblInstanceName.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + Resources.Management.bcMngProcInstsAll;
        }

        // Each button appends exactly one entry to each of the six TopButtonBar1 lists, so the
        // lists stay the same length with one entry per button in the same order. Keep that
        // pattern when adding or removing a button. Start, Stop, Delete and Go to start with the
        // value "disabled".
        TopButtonBar1._ID.Add("btnStart"); TopButtonBar1.Disabled.Add("disabled"); TopButtonBar1.Image.Add("../Images/StartProcessInstance.gif"); TopButtonBar1.Label.Add(Resources.Management.btnStart); TopButtonBar1.OnClick.Add("javascript:StartProcInstance();"); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnStop"); TopButtonBar1.Disabled.Add("disabled"); TopButtonBar1.Image.Add("../Images/StopProcessInstance.gif"); TopButtonBar1.Label.Add(Resources.Management.btnStop); TopButtonBar1.OnClick.Add("javascript:StopProcInstance();"); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnDelete"); TopButtonBar1.Disabled.Add("disabled"); TopButtonBar1.Image.Add("../Images/DeleteProcessInstance.gif"); TopButtonBar1.Label.Add(Resources.Management.btnDelete); TopButtonBar1.OnClick.Add("javascript:DeleteProcInstance();"); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnGoto"); TopButtonBar1.Disabled.Add("disabled"); TopButtonBar1.Image.Add("../Images/GoToActivity.gif"); TopButtonBar1.Label.Add(Resources.Management.btnGoto); TopButtonBar1.OnClick.Add("javascript:ShowGotoActivity();"); TopButtonBar1.IsSearch.Add(false);

        // Select all and Clear all pass an empty Disabled value, so they are the only buttons
        // enabled at load. Their images use a path four folders up instead of the page-relative
        // ../Images.
        TopButtonBar1._ID.Add("btnSelectAll"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.Image.Add("../../../../Images/c.gif"); TopButtonBar1.Label.Add(Resources.Management.btnSelectAll); TopButtonBar1.OnClick.Add("javascript:SelectAllPInst();"); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnDeSelectAll"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.Image.Add("../../../../Images/uc.gif"); TopButtonBar1.Label.Add(Resources.Management.btnClearAll); TopButtonBar1.OnClick.Add("javascript:ClearAllPInst();"); TopButtonBar1.IsSearch.Add(false);

        // Must run after HostServerName and HostServerPort are set, because AddFirstList connects
        // with them.
        DefineFilterBar();
    }

    private void DefineFilterBar()
    {
        try
        {
            // The filter bar's UniqueID is copied into hdnUniquePage so the same identifier is
            // also posted as a hidden form value.
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;
            FilterCriteriaBar1.Table = ProcessInstanceAccess.WorkspaceTable;
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            FilterCriteriaBar1.HelpID = "35126"; //all process instances
            // As side effects, AddFirstList also sets QueryXML, PageSize, OrderBy, SortDirection
            // and TotalPages on the filter bar; this happens before ListName is assigned.
            string html = AddFirstList();
            FilterCriteriaBar1.ListName = ProcessInstanceAccess.AllListName;

            if (html != string.Empty)
            {
                FilterCriteriaBar1.FilterHTML = html;
            }
        }
        catch (Exception ex)
        {
            // Catches the wrapped grid error from AddFirstList as well as any failure while
            // configuring the bar. The message, prefixed with "Error: ", goes through
            // EncodeText.Encode64 before it is placed in the ErrorMessage query value.
            Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
        }
    }

    #endregion Events

    #region helper functions

    /// <summary>
    /// Returns the HTML shown in the filter bar: either the first page of the grid or a message
    /// when there is nothing to show. Along the way it fills the saved-filter drop-down, chooses
    /// the filter to apply, and records paging and sort state on FilterCriteriaBar1.
    /// </summary>
    private string AddFirstList()
    {
        int currentFilterGuid = -1;
        // An empty string means the user has no saved filter XML for the all-instances list. In
        // that case a new empty collection is serialized, so QueryXML is set on both paths.
        string userQueryString = UserPreferences.GetUserPreferenceXML(ProcessInstanceAccess.AllListName);
        CriteriaCollection cc = null;
        CriteriaFilter currentFilter = null;
        DataTable dt;
        string strHTML;

        if (userQueryString != string.Empty)
        {
            cc = CriteriaCollection.DeserializeQueryCollection(userQueryString);
            this.FilterCriteriaBar1.QueryXML = userQueryString;
        }
        else //New Query, as none exist
        {
            cc = new CriteriaCollection();
            this.FilterCriteriaBar1.QueryXML = cc.SerializeQueryCollection();
        }

        // The (None) entry with value -1 is always added first, ahead of the saved filters.
        FilterCriteriaBar1.AddFilterItem(new ListItem("(None)", "-1"));

        foreach (CriteriaFilter curFilter in cc)
        {
            ListItem li = new ListItem(curFilter.QueryName, curFilter.GUID.ToString());

            // If several saved filters are flagged as default, each one is marked Selected, but
            // currentFilterGuid keeps the GUID of the last one.
            if (curFilter.DefaultFilter == true)
            {
                li.Selected = true;
                currentFilterGuid = curFilter.GUID;
            }

            FilterCriteriaBar1.AddFilterItem(li);
        }

        // Only a positive GUID counts as a chosen default. For example, a default GUID of 5 looks
        // up that saved filter, while -1 (no default) or 0 falls back to a new filter prepared by
        // SetLists.
        if (currentFilterGuid >= 1)
        {
            currentFilter = cc.FindQueryByGuid(currentFilterGuid);
        }
        else
        {
            currentFilter = new CriteriaFilter();
            currentFilter.SetLists();
        }

        try
        {
            int pageSize;
            // The user's page size is applied to both the filter and the bar. PageIndex 0 means
            // this method always renders the first page.
            pageSize = TopQueryBuilder.GetUserPageSize();

            currentFilter.PageSize = pageSize;
            currentFilter.PageIndex = 0;
            FilterCriteriaBar1.PageSize = pageSize;

            int totalPages = 0;
            string orderBy = string.Empty;
            string sortDirection = string.Empty;

            if (currentFilter.OrderByCollection.Count > 0)
            {
                // Multiple sort columns are not supported -- we use the last one in the collection
                foreach (OrderBy ob in currentFilter.OrderByCollection)
                {
                    // For example, sort entries A then B leave B and its direction once the loop
                    // ends.
                    orderBy = ob.ColumnName;
                    sortDirection = ob.SortDirection;
                }
            }
            else
            {
                // With no saved sort, the first column of the table flagged IsDefaultOrder is
                // added to the filter in ascending order. If no column is flagged, orderBy and
                // sortDirection stay empty.
                foreach (CriteriaColumn cc2 in ProcessInstanceAccess.WorkspaceTable.Columns)
                {
                    if (cc2.IsDefaultOrder == true)
                    {
                        currentFilter.ORDER_BY(cc2, "ASC");
                        orderBy = cc2.Name;
                        sortDirection = "ASC";
                        break;
                    }
                }
            }

            FilterCriteriaBar1.OrderBy = orderBy;
            FilterCriteriaBar1.SortDirection = sortDirection;

            strHTML = "";
            // -1 is the only value that skips the query. It leaves strHTML empty, so one of the
            // two no-items messages is returned.
            if (ProcSetId != -1)
            {
                //Get procinstance dataset - All
                using (WorkflowManagement wfm = new WorkflowManagement(HostServerName, HostServerPort))
                {
                    // The filter is converted into a process-instance criteria filter using the
                    // chosen column and direction. totalPages is filled through the out parameter
                    // and copied to the bar after the connection is disposed.
                    dt = wfm.GetAllProcessInstanceDataTable(out totalPages, wfm.CreateProcessInstanceCriteriaFilter(currentFilter, orderBy, sortDirection));
                }
                FilterCriteriaBar1.TotalPages = totalPages;

                //prepare output for datagrid
                Dictionary<string, string> tooltipColumns = new Dictionary<string, string>();
                // A single mapping pairs the Status column with Error; it is passed to the grid
                // builder as its tooltip columns.
                tooltipColumns.Add("Status", "Error");

                strHTML = FilterToFilterConvertion.BuildDataGridwithToolTips(dt, ProcessInstanceAccess.WorkspaceTable, "", "", currentFilter, totalPages, "../../../../", FunctionColumn.Check, ProcessInstanceAccess.CheckFunction, tooltipColumns, true);
                // The table is disposed once its HTML has been built.
                dt.Dispose();
            }
            // An empty grid gets one of two messages: Filter_Empty_Items when the active filter
            // has regular criteria, otherwise Filter_No_Items.
            if (strHTML == "" && currentFilter.RegularFilterCollection.Count > 0)
                return "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
            else if (strHTML == "")
                return "<br />&nbsp; " + Resources.Management.Filter_No_Items;
            else
                return strHTML;
        }
        catch (Exception ex)
        {
            // Rethrown with a fixed prefix for DefineFilterBar to catch. Only the original message
            // text is carried over.
            throw new Exception("Could not load the grid: " + ex.Message);
        }
    }

    #endregion

    #region override

    protected override void OnPreInit(EventArgs e)
    {
        // Headers are set before base.OnPreInit so no response is cached by the client or the
        // server, and the grid is built fresh on each visit.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }

    #endregion
}
