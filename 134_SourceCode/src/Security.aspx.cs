/*
 * Shows the server rights grid for a workflow server. Page_Load runs on every request: it reads
 * the host from the xdata query value, writes a breadcrumb, adds Add and Save buttons and
 * configures FilterCriteriaBar1. It then asks AddFirstList for the grid HTML and redirects to the
 * generic error page if that fails. AddFirstList loads the user's saved filters, chooses the
 * default one, fixes page size and sort order, then fetches and renders the first page of security
 * data through WorkflowManagement. Most properties keep their values in ViewState so they survive
 * postbacks, while the host name and port are read from the query string each time.
 */
#region using

using System;
using System.Data;
using System.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using System.Web.UI.WebControls;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using System.Collections.Generic;
using Management=SourceCode.Workspace.Management.Management;

#endregion using

public partial class Management_Plugins_K2Server_Pages_Security : System.Web.UI.Page
{
    #region declaration

    private long _gridCounter = 0;

    private string _currentProcess;
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _processFolder;
    private string _processName;
    private int _procSetId;
    private string _domain;

    private string _hostServerName;

    private string _hostServerPort;

    #endregion declaration

    #region Properties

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

    /// <summary>
    /// Like the other ViewState-backed properties, the getter reloads the field from ViewState
    /// whenever a value is stored there, and the setter writes both. The stored value therefore
    /// wins over the field across postbacks. Here it is read back with Int32.Parse on its string
    /// form.
    /// </summary>
    public int ProcSetId
    {
        get 
        {
            if (ViewState["ProcSetId"] != null)
            {
                _procSetId = Int32.Parse(ViewState["ProcSetId"].ToString());
            }
            return _procSetId;
        }
        set
        {
            ViewState["ProcSetId"] = value;
            _procSetId = value;
        }
    }

    public string ProcessName
    {
        get
        {
            if (ViewState["ProcessName"] != null)
            {
                _processName = ViewState["ProcessName"].ToString();
            }
            return _processName;
        }
        set
        {
            ViewState["ProcessName"] = value;
            _processName = value;
        }
    }

    public string ProcessFolder
    {
        get 
        {
            if (ViewState["ProcessFolder"] != null)
            {
                _processFolder = ViewState["ProcessFolder"].ToString();
            }
            return _processFolder;
        }
        set
        {
            ViewState["ProcessFolder"] = value;
            _processFolder = value;
        }
    }

    public string ConnString
    {
        get 
        {
            if (ViewState["ConnString"] != null)
            {
                _connString = ViewState["ConnString"].ToString();
            }
            return _connString;
        }
        set
        {
            ViewState["ConnString"] = value;
            _connString = value;
        }
    }

    public string ServerPort
    {
        get 
        {
            if (ViewState["ServerPort"] != null)
            {
                _serverPort = ViewState["ServerPort"].ToString();
            }
            return _serverPort;
        }
        set
        {
            ViewState["ServerPort"] = value;
            _serverPort = value;
        }
    }

    public string ServerName
    {
        get 
        {
            if (ViewState["ServerName"] != null)
            {
                _serverName = ViewState["ServerName"].ToString();
            }
            return _serverName;
        }
        set
        {
            ViewState["ServerName"] = value;
            _serverName = value;
        }
    }

    /// <summary>
    /// Stored under the UserCounter key rather than a key named after the property. The value is
    /// parsed back as a 64-bit integer, and 0 is returned until something is stored.
    /// </summary>
    public long Counter
    {
        get
        {
            if (ViewState["UserCounter"] != null)
            {
                _gridCounter = (long)Int64.Parse(ViewState["UserCounter"].ToString());
            }
            return _gridCounter;
        }
        set
        {
            ViewState["UserCounter"] = value;
            _gridCounter = value;
        }
    }

    /// <summary>
    /// Not kept in ViewState; Page_Load sets it from xdata on every request.
    /// </summary>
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
        // Runs on postbacks too, so xdata must be present on every request. A missing
        // HostServerName or HostServerPort key throws KeyNotFoundException from the dictionary
        // indexer.
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];

        // Only an explicit Functional viewType puts host:port first. Otherwise the breadcrumb uses
        // ServerName and ServerPort, which come from ViewState when a value is stored there.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblProcName.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + GetGlobalResourceObject("Management", "bcServerRights");
        }
        else
        {
            lblProcName.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + HttpUtility.HtmlEncode(String.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "bcServerRights");
        }

        // Both buttons start enabled, and each adds one entry to every TopButtonBar1 list in the
        // same order.
        TopButtonBar1._ID.Add("btnAddSec");     TopButtonBar1.Disabled.Add(""); TopButtonBar1.Image.Add("../../../../Images/add.gif");    TopButtonBar1.Label.Add(Resources.Management.btnAdd);   TopButtonBar1.OnClick.Add("javascript:showSecurityUsersPopup();");     TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnSaveSec");    TopButtonBar1.Disabled.Add(""); TopButtonBar1.Image.Add("../Images/save.gif");              TopButtonBar1.Label.Add(Resources.Management.btnSave);  TopButtonBar1.OnClick.Add("javascript:SaveDeltaSecurityUsers();");   TopButtonBar1.IsSearch.Add(false);

        try
        {
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;
            FilterCriteriaBar1.Table = SecurityAccess.WorkspaceTable;
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            FilterCriteriaBar1.HelpID = "35101"; //Security - K2
            // The grid is rebuilt from the server on every load, because nothing here checks
            // IsPostBack.
            string html = AddFirstList();

            if(html != string.Empty)
            {
                FilterCriteriaBar1.FilterHTML = html;
            }
        }
        catch (Exception ex)
        {
            // Catches the wrapped error from AddFirstList. The redirect path is relative to this
            // page, not app-rooted, and the message goes through EncodeText.Encode64 first.
            Response.Redirect("../../../../GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
        }
    }

    #endregion Events

    #region helper functions

    private string AddFirstList()
    {
        int currentFilterGuid = -1;
        // Saved filters are read under SecurityAccess.ListName. An empty result starts a new
        // collection, and its serialized form becomes QueryXML.
        string userQueryString = UserPreferences.GetUserPreferenceXML(SecurityAccess.ListName);
        CriteriaCollection cc = null;
        CriteriaFilter currentFilter = null;

        if(userQueryString != string.Empty)
        {
            cc = CriteriaCollection.DeserializeQueryCollection(userQueryString);
            this.FilterCriteriaBar1.QueryXML = userQueryString;
        }
        else //New Query, as none exist
        {
            cc = new CriteriaCollection();
            this.FilterCriteriaBar1.QueryXML = cc.SerializeQueryCollection();
        }
        
        // The (None) entry with value -1 always heads the drop-down, ahead of the saved filters.
        FilterCriteriaBar1.AddFilterItem(new ListItem("(None)", "-1"));

        foreach(CriteriaFilter curFilter in cc)
        {
            ListItem li = new ListItem(curFilter.QueryName, curFilter.GUID.ToString());

            // With several default filters, each one is marked Selected, but the last one's GUID
            // is the one applied.
            if(curFilter.DefaultFilter == true)
            {
                li.Selected = true;
                currentFilterGuid = curFilter.GUID;
            }

            FilterCriteriaBar1.AddFilterItem(li);
        }

        // A GUID of 1 or more selects that saved filter, while -1 or 0 falls back to a new filter
        // prepared by SetLists.
        if(currentFilterGuid >= 1)
        {
            currentFilter =  cc.FindQueryByGuid(currentFilterGuid);
        }
        else
        {
            currentFilter = new CriteriaFilter();
            currentFilter.SetLists();
        }

        try
        {
            int pageSize;
            // PageIndex is fixed at 0, so only the first page is rendered here regardless of any
            // earlier paging.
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
                    // The loop ends on the last sort entry; for example, entries A then B leave B
                    // and its direction.
                    orderBy = ob.ColumnName;
                    sortDirection = ob.SortDirection;
                }
            }
            else
            {
                // Without a saved sort, the first IsDefaultOrder column of the security table is
                // sorted ascending and added to the filter. If no column is flagged, both values
                // stay empty.
                foreach (CriteriaColumn cc2 in SecurityAccess.WorkspaceTable.Columns)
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

            DataTable dt = null;
            // There is no ProcSetId check here, so the security data is always requested.
            // totalPages is filled through the out parameter.
            using (WorkflowManagement wfm = new WorkflowManagement(HostServerName, HostServerPort))
            {
                dt = wfm.GetSecurityDataTable(out totalPages, wfm.CreateSecurityCriteriaFilter(currentFilter, orderBy, sortDirection));
            }
            FilterCriteriaBar1.TotalPages = totalPages;

            //prepare output for datagrid
            string strHTML = FilterToFilterConvertion.BuildDataGrid(dt, SecurityAccess.WorkspaceTable, "", "", currentFilter, totalPages, "../../../../", FunctionColumn.None, "", true, 0, 0);
            // The grid above is built with FunctionColumn.None and an empty function name, unlike
            // the Check column on the process instance list. The table is disposed once its HTML
            // exists.
            dt.Dispose();
             
            // Empty output yields Filter_Empty_Items when regular criteria are active, otherwise
            // Filter_No_Items.
            if (strHTML == "" && currentFilter.RegularFilterCollection.Count > 0)
                return "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
            else if (strHTML == "")
                return "<br />&nbsp; " + Resources.Management.Filter_No_Items;
            else
                return strHTML;
        }
        catch(Exception ex)
        {
            // Rethrown with the "Could not load the grid" prefix for Page_Load to catch and
            // redirect on.
            throw new Exception("Could not load the grid: " + ex.Message);
        }
    }

    #endregion

    #region override

    protected override void OnPreInit(EventArgs e)
    {
        // Set before base.OnPreInit so no response is cached by the client or the server.
        Response.CacheControl = "no-cache"; 
        Response.AddHeader("Pragma", "no-cache"); 
        Response.Expires = -1; 
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }

    #endregion
}
