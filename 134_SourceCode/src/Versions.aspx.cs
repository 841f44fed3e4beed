/*
 * Renders the versions page for one workflow process set. Page_Load reads the process and host
 * server details from the encoded xdata query value, then builds the breadcrumb and the Set
 * Default and Delete toolbar buttons. It shows the default security label fetched from the user
 * role manager server, and then calls AddFirstList to build the versions grid markup. AddFirstList
 * picks the user's saved default filter or a fresh one, settles the sort order, fetches one page
 * of version rows through WorkflowManagement and turns them into grid HTML. Most settings live in
 * ViewState-backed properties so they survive postbacks, while HostServerName and HostServerPort
 * are plain fields set anew on each load.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using Resources;
using SourceCode.Security.UserRoleManager.Client;


public partial class Management_Plugins_K2Server_Pages_Versions : System.Web.UI.Page
{
	#region Properties
    public string ProcID
    {
        get { return _procID; }
        set { _procID = value; }
    }
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }
    /// <summary>
    /// The field holds the URL-decoded text and the getter re-encodes it, so callers always read
    /// the URL-encoded form; for example setting "A%20B" stores "A B" and reads back "A+B", because
    /// UrlEncode writes a space as a plus sign.
    /// </summary>
    public string CurrentProcess
	{
		get { return System.Web.HttpUtility.UrlEncode(_currentProcess); }
		set { _currentProcess = System.Web.HttpUtility.UrlDecode(value); }
	}

	/// <summary>
	/// The ViewState-backed properties below share one pattern: the setter writes both ViewState
	/// and the field, and the getter refreshes the field from ViewState when an entry exists, so a
	/// value set on an earlier request is returned after a postback; with no entry the getter
	/// returns the field, which is 0 or null.
	/// </summary>
	public int ProcSetId
	{
		get 
		{ 
			if (ViewState["ProcSetId"] != null)
			{
				_procSetId = int.Parse(ViewState["ProcSetId"].ToString());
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
	
	/// <summary>
	/// ViewState keeps the value exactly as it was passed in, while the field keeps its URL-decoded
	/// form; the getter reloads the field from ViewState whenever an entry exists and then returns
	/// it URL-encoded.
	/// </summary>
	public string ProcessFolder
	{
		get 
		{
			if (ViewState["ProcessFolder"] != null)
			{
				_processFolder = ViewState["ProcessFolder"].ToString();
			}
			return HttpUtility.UrlEncode(_processFolder);
		}
		set 
		{ 
			ViewState["ProcessFolder"] = value;
			_processFolder = HttpUtility.UrlDecode(value); 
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
	/// Stored under the ViewState key UserCounter rather than Counter and read back with
	/// long.Parse.
	/// </summary>
	public long Counter
	{
		get
		{
			if (ViewState["UserCounter"] != null)
				this._gridCounter = long.Parse(ViewState["UserCounter"].ToString());
			return this._gridCounter;
		}
		set
		{
			ViewState["UserCounter"] = value;
			this._gridCounter = value;
		}
	}

	/// <summary>
	/// HostServerPort and HostServerName are plain fields, not ViewState-backed, so they hold a
	/// value only for the request in which Page_Load sets them.
	/// </summary>
	public string HostServerPort
	{
        get{return _hostServerPort;}
        set{_hostServerPort = value;}
	}
	
	public string HostServerName
	{
        get{return _hostServerName;}
        set{_hostServerName = value;}
	}
#endregion

    #region Members
    string _currentProcess;
	string _serverName;
	string _serverPort;
	string _connString;
	string _processFolder;
	string _processName;
	int _procSetId;
    long _gridCounter = 0;
    string _domain;
    string _procID;
    string _hostServerName;
    string _hostServerPort;
    #endregion
    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;

        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();

        base.OnPreInit(e);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        SourceCode.Management.Plugins.K2Server.K2OtherItem item = null;
        Dictionary<string, string> args = null;
        // Two query formats are accepted: a non-empty Data value goes straight to K2OtherItem with
        // Name as given, otherwise xdata is deserialized into a dictionary and Name is
        // Base64-decoded through EncodeText.Decode64. Only the xdata route fills args.
        if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
        }
        else
        {
            args = Management.DeserializeQueryString(Request.QueryString["xdata"]);
            item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), args);
        }
        // Dictionary indexing throws KeyNotFoundException if any of these keys is missing, and
        // int.Parse throws if ProcSetId is not an integer; ProcSetNumber.Value receives the raw id
        // string.
        if (args != null)
        {
            ProcessFolder = args["ProcessFolder"];
            ProcessName = args["ProcessName"];
            ProcSetId = int.Parse(args["ProcSetId"]);
            ProcSetNumber.Value = args["ProcSetId"].ToString();
            HostServerName = args["HostServerName"];
            HostServerPort = args["HostServerPort"];
            ProcID = args["ProcId"];
        }
        // The verbatim literal makes the joining text two backslash characters; the combined
        // string starts from the URL-encoded ProcessFolder getter value and is URL-decoded by the
        // CurrentProcess setter.
        CurrentProcess = ProcessFolder + @"\\" + ProcessName;
        // The getter is not called first, so this writes the field's current value, 0 on each
        // load, back into the UserCounter ViewState entry.
        Counter = _gridCounter;
        // The Functional view leads with host:port from xdata; any other view puts the workflow
        // server label first and uses ServerName:ServerPort from ViewState. Dynamic values are
        // HTML-encoded while resource strings are inserted as they are.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblProcName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + GetGlobalResourceObject("Management", "bcVersions");
        }
        else
        {
            lblProcName.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", this.ServerName, this.ServerPort)) + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + GetGlobalResourceObject("Management", "bcVersions");
        }
        // TopButtonBar1 keeps parallel lists that are filled in step, one entry per button in each
        // list, so every button must add to all six lists; Set Default starts disabled.
        TopButtonBar1._ID.Add("btnSetDefault");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.OnClick.Add("javascript:SetDefaultProcess();");
        TopButtonBar1.Image.Add("../Images/SetAsDefault.gif");
        TopButtonBar1.Label.Add(Resources.Management.lblSetDefProcess);
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnDeleteVersion");
        // Delete is disabled only when the DeleteDisableAll app setting exists and parses as true;
        // bool.Parse throws on any other text, including an empty value.
        if (ConfigurationManager.AppSettings["DeleteDisableAll"] != null && bool.Parse(ConfigurationManager.AppSettings["DeleteDisableAll"].ToString()) == true)
        {
            TopButtonBar1.Disabled.Add("disabled"); //disabled, html attrs = ''
        }
        else
        {
            TopButtonBar1.Disabled.Add(""); //disabled, html attrs = ''
        }
        TopButtonBar1.OnClick.Add("javascript:DeleteProcessDefVersion();");
        TopButtonBar1.Image.Add("../Images/DeleteProcess16.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnDeleteProcess);
        TopButtonBar1.IsSearch.Add(false);

        // get label security name
        UserRoleManagerServer server = new UserRoleManagerServer();
        // Opens a connection to the host server with the port parsed as uint, reads the default
        // label name and shows it in both a label and a hidden field; the finally block disposes
        // the server through ConnectionClass.DisposeOfBaseApi even when opening or reading throws,
        // and that exception still propagates because there is no catch here.
        try { server.CreateConnection();  
        server.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort)));
        string labelName = server.GetDefaultLabelName();
            lblSecurityLabel.Text = labelName;
            hdnSecurityLabel.Value = labelName;
        } finally { ConnectionClass.DisposeOfBaseApi(server); }

        try
        {
            // The filter bar and the hdnUniquePage hidden field both receive the filter bar's
            // UniqueID.
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;
            FilterCriteriaBar1.Table = VersionAccess.WorkspaceTable;
            // A CSS expression that sizes the grid area as the browser client height minus 152
            // pixels.
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            FilterCriteriaBar1.HelpID = "35106";
            string html = AddFirstList();
            // AddFirstList substitutes a message for an empty grid, so in practice it never
            // returns an empty string and FilterHTML is set whenever it returns.
            if (html != "")
            {
                FilterCriteriaBar1.FilterHTML = html;
            }
        }
        catch (Exception ex)
        {
            // Any failure while preparing the grid redirects to GenericError.aspx, with the
            // message Base64-encoded by EncodeText.Encode64 so it travels as a single query value.
            this.Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
        }
    }

    /// <summary>
    /// Builds the filter drop-down from the user's saved version queries, chooses the active
    /// filter, page size and sort order, fetches the first page of version rows for ProcSetId and
    /// returns the grid HTML or a short message when no rows come back.
    /// </summary>
    private string AddFirstList()
    {
        int defaultFilterGuid = -1;

        string queryPreferences = UserPreferences.GetUserPreferenceXML(VersionAccess.ListName);
        SourceCode.WorkSpace.Web.Filtering.CriteriaCollection queryCollection = null;
        SourceCode.WorkSpace.Web.Filtering.CriteriaFilter voyagerQueryFilter = null;


        // A saved preference XML is used for both the collection and the filter bar; with none, an
        // empty collection is created and its serialized form is handed to the bar.
        if (queryPreferences != string.Empty)
        {
            queryCollection = SourceCode.WorkSpace.Web.Filtering.CriteriaCollection.DeserializeQueryCollection(queryPreferences);
            FilterCriteriaBar1.QueryXML = queryPreferences;
        }
        else
        {
            queryCollection = new SourceCode.WorkSpace.Web.Filtering.CriteriaCollection();
            FilterCriteriaBar1.QueryXML = queryCollection.SerializeQueryCollection();
        }

        // "(None)" with value -1 is always the first entry; each saved query follows with its GUID
        // as the value, and a query flagged DefaultFilter is preselected. If several are flagged,
        // each is marked Selected and the last one's GUID wins.
        FilterCriteriaBar1.AddFilterItem(new ListItem("(None)", "-1"));

        foreach (SourceCode.WorkSpace.Web.Filtering.CriteriaFilter item in queryCollection)
        {
            ListItem li = new ListItem(item.QueryName, item.GUID.ToString());
            if (item.DefaultFilter == true)
            {
                li.Selected = true;
                defaultFilterGuid = item.GUID;
            }
            FilterCriteriaBar1.AddFilterItem(li);
        }

        // Only a GUID of 1 or more is looked up, so with no default (still -1) or a GUID of 0 a
        // new filter is built and SetLists is called on it.
        if (defaultFilterGuid >= 1)
        {
            voyagerQueryFilter = queryCollection.FindQueryByGuid(defaultFilterGuid);
        }
        else
        {
            voyagerQueryFilter = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter();
            voyagerQueryFilter.SetLists();
        }

        int pageSize = 0;
        // The user's page size goes to both the query and the filter bar, and the grid always
        // opens on page 0.
        pageSize = TopQueryBuilder.GetUserPageSize();
        voyagerQueryFilter.PageSize = pageSize;
        voyagerQueryFilter.PageIndex = 0;

        FilterCriteriaBar1.PageSize = pageSize;
        int pageCount = 0;

        string orderBy = string.Empty;
        string sortDir = string.Empty;
        // With saved sort entries the loop leaves the last entry's column and direction; without
        // any, the first WorkspaceTable column flagged IsDefaultOrder is added ascending. If no
        // column is flagged, orderBy and sortDir stay empty.
        if (voyagerQueryFilter.OrderByCollection.Count > 0)
        {
            foreach (OrderBy objOrderBy in voyagerQueryFilter.OrderByCollection)
            {
                orderBy = objOrderBy.ColumnName;
                sortDir = objOrderBy.SortDirection;
            }
        }
        else
        {
            foreach (SourceCode.WorkSpace.Web.Filtering.CriteriaColumn objColumn in VersionAccess.WorkspaceTable.Columns)
            {
                if (objColumn.IsDefaultOrder == true)
                {
                    voyagerQueryFilter.ORDER_BY(objColumn, "ASC");
                    orderBy = objColumn.Name;
                    sortDir = "ASC";
                    break;
                }
            }
        }
        FilterCriteriaBar1.OrderBy = orderBy;
        FilterCriteriaBar1.SortDirection = sortDir;

        DataTable dtab = null;
        // WorkflowManagement is disposed by the using block right after the fetch;
        // GetVersionDataTable returns rows for ProcSetId and reports the total page count through
        // pageCount.
        using (SourceCode.WorkSpace.Web.BOL.WorkflowManagement work = new WorkflowManagement(HostServerName, HostServerPort))
        {
            //fill up the datatable with the filter
            dtab = work.GetVersionDataTable(ProcSetId, out pageCount, work.CreateVersionCriteriaFilter(voyagerQueryFilter, orderBy, sortDir), true);
        }

        FilterCriteriaBar1.TotalPages = pageCount;
        // The {0} and {1} slots are left unfilled in this template, while host, port, folder and
        // process name pass through JsEncode so they cannot close the single-quoted script
        // arguments.
        string source = "javascript:DownloadSource('{0}', '{1}', '" + JsEncode(HostServerName) + "', '" + JsEncode(HostServerPort) + "', '" + JsEncode(ProcessFolder) + "', '" + JsEncode(ProcessName) + "')";
        Dictionary<string, string> hyperlinks = new Dictionary<string, string>();
        hyperlinks.Add("source", source);
        //filter the datatable with the per page setting
        string html = FilterToFilterConvertion.BuildDataGridwithLinks(dtab, VersionAccess.WorkspaceTable, "", "",
            voyagerQueryFilter, pageCount, "../../../../", FunctionColumn.None, VersionAccess.CheckFunction, hyperlinks, true, "VersionsTable",  "VersionRowClick()");
        dtab.Dispose();
        // An empty grid is replaced by a message: Filter_Empty_Items when regular filter
        // conditions are present, otherwise Filter_No_Items.
        if (html == "" && voyagerQueryFilter.RegularFilterCollection.Count > 0)
        {
            return "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
        }
        else if (html == "")
        {
            return "<br />&nbsp; " + Resources.Management.Filter_No_Items;
        }
        return html;
    }

    private static string JsEncode(string value)
    {
        if (string.IsNullOrEmpty(value)) return value;
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value)
        {
            if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ')
                sb.AppendFormat("\\u{0:x4}", (int)c);
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

}
