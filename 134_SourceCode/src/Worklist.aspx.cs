/*
 * Renders the worklist management page. On the first request only, Page_Load reads the host server
 * name and port from the encoded xdata query value, builds the breadcrumb, adds the
 * btnActInstRights, showRedir and doRelease toolbar buttons, all starting disabled, and prepares
 * the filter bar. AddFirstList loads the user's saved worklist filters into the bar and settles
 * paging and sort order, but returns fixed empty table markup rather than fetching rows.
 * ViewState-backed properties persist across postbacks, while HostServerName, HostServerPort,
 * Domain and CurrentProcess are plain fields.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Client.SourceCodeAPI;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;


public partial class Management_Plugins_K2Server_Pages_Worklist : System.Web.UI.Page
{
	#region Properties
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }
    public string CurrentProcess
	{
		get  { return _currentProcess; }
		set { _currentProcess = value; }
    }
    
    /// <summary>
    /// The ViewState-backed properties share one pattern: the setter writes ViewState and the
    /// field, and the getter reloads the field from ViewState when an entry exists, so values
    /// survive postbacks; with no entry the field's default of 0 or null is returned.
    /// </summary>
    public int ProcSetId
	{
		get 
		{ 
			if (ViewState["ProcSetId"] != null) _procSetId = int.Parse(ViewState["ProcSetId"].ToString());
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
			if (ViewState["ProcessName"] != null) _processName = ViewState["ProcessName"].ToString();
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
			if (ViewState["ProcessFolder"] != null) _processFolder = ViewState["ProcessFolder"].ToString();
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
			if (ViewState["ConnString"] != null) _connString = ViewState["ConnString"].ToString();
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
			if (ViewState["ServerPort"] != null) _serverPort = ViewState["ServerPort"].ToString();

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
			if (ViewState["ServerName"] != null) _serverName = ViewState["ServerName"].ToString();
			return _serverName; 
		}
		set 
		{ 
			ViewState["ServerName"] = value;
			_serverName = value; 
		}
	}
	
	/// <summary>
	/// Kept under the ViewState key UserCounter and parsed back with long.Parse.
	/// </summary>
	public long Counter
	{
		get
		{
			if (ViewState["UserCounter"] != null) this._gridCounter = long.Parse(ViewState["UserCounter"].ToString());
			return this._gridCounter;
		}
		set
		{
			ViewState["UserCounter"] = value;
			this._gridCounter = value;
		}
    }

    /// <summary>
    /// Plain fields set only inside the first-request branch of Page_Load, so after a postback they
    /// are null.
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
    string _hostServerName;
    string _hostServerPort;

    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // On a postback nothing here runs, so the controls keep only what ASP.NET restores from
        // their own view state.
        if (!this.Page.IsPostBack)
        {
            SourceCode.Management.Plugins.K2Server.K2OtherItem item = null;
            Dictionary<string, string> args = null;
            // A non-empty Data value is passed to K2OtherItem with Name as given; otherwise xdata
            // is deserialized and Name is Base64-decoded. Only the xdata route fills args.
            if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
            {
                item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
            }
            else
            {
                args = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), args);
            }
            // On the Data route args stays null and the host values are never set; on the xdata
            // route a missing key throws KeyNotFoundException.
            if (args != null)
            {
                HostServerName = args["HostServerName"];
                HostServerPort = args["HostServerPort"];
            }
            // The Functional view starts with the HTML-encoded host:port from xdata; other views
            // start with the workflow server label and use ServerName:ServerPort from ViewState.
            if (Request.QueryString["viewType"] == "Functional")
            {
                lblProcName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcWorklists;
            }
            else
            {
                lblProcName.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", this.ServerName, this.ServerPort)) + " > " + Resources.Management.bcWorklists;
            }
            //New buttons
            TopButtonBar1._ID.Add("btnActInstRights");
            // Each button adds exactly one entry to each of TopButtonBar1's six parallel lists;
            // the order of the calls varies within a button, but the per-button count keeps the
            // indexes aligned. All three buttons start disabled.
            TopButtonBar1.Image.Add("../Images/security16x16.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnActInstRights);
            TopButtonBar1.OnClick.Add("javascript:ShowActInstPopup();");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("showRedir");
            TopButtonBar1.Image.Add("../Images/redirect.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnRedirect);
            TopButtonBar1.OnClick.Add("javascript:ShowRedirPopup();");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.IsSearch.Add(false);
            
            TopButtonBar1._ID.Add("doRelease");
            TopButtonBar1.Image.Add("../Images/release.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnRelease);
            TopButtonBar1.OnClick.Add("javascript:ReleaseWorkItem();");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.IsSearch.Add(false);
       
            try
            {
                FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
                hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;
                FilterCriteriaBar1.Table = WorklistAccess.WorkspaceTable;
                // A CSS expression that sizes the grid area as the browser client height minus 415
                // pixels.
                FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 415)";
                FilterCriteriaBar1.HelpID = "35116";
                FilterCriteriaBar1.ShowFilter = true;
                // AddFirstList always returns non-empty markup, so FilterHTML is set whenever no
                // exception occurs.
                string html = AddFirstList();
                if (html != "")
                {
                    FilterCriteriaBar1.FilterHTML = html;
                }
            }
            catch (Exception ex)
            {
                // Any failure redirects to GenericError.aspx, with the message Base64-encoded so
                // it fits in one query value.
                this.Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
            }
        }
    }

    /// <summary>
    /// Loads the user's saved worklist queries into the filter drop-down, chooses the active
    /// filter, sets the page size and page 0, and resolves the sort column and direction for the
    /// filter bar.
    /// </summary>
    private string AddFirstList()
    {
        int defaultFilterGuid = -1;

        string queryPreferences = UserPreferences.GetUserPreferenceXML(WorklistAccess.ListName);
        SourceCode.WorkSpace.Web.Filtering.CriteriaCollection queryCollection = null;
        SourceCode.WorkSpace.Web.Filtering.CriteriaFilter voyagerQueryFilter = null;


        // Saved preference XML feeds both the collection and the bar; with none, a new empty
        // collection is serialized for the bar instead.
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

        // "(None)" with value -1 always comes first; saved queries follow keyed by GUID, and each
        // one flagged DefaultFilter is preselected, with the last such GUID used.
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

        // Only GUIDs of 1 or more are looked up; otherwise a fresh filter is created and SetLists
        // is called on it.
        if (defaultFilterGuid >= 1)
        {
            voyagerQueryFilter = queryCollection.FindQueryByGuid(defaultFilterGuid);
        }
        else
        {
            voyagerQueryFilter = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter();
            voyagerQueryFilter.SetLists();
        }

        try
        {
            int pageSize = 0;
            pageSize = TopQueryBuilder.GetUserPageSize();
            voyagerQueryFilter.PageSize = pageSize;
            voyagerQueryFilter.PageIndex = 0;
            FilterCriteriaBar1.PageSize = pageSize;
            int pageCount = 0;

            string orderBy = string.Empty;
            string sortDir = string.Empty;
            // Saved sort entries win, with the last one's column and direction kept; otherwise the
            // first IsDefaultOrder column of WorklistAccess.WorkspaceTable is applied ascending,
            // and if none is flagged both values stay empty.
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
                foreach (SourceCode.WorkSpace.Web.Filtering.CriteriaColumn objColumn in WorklistAccess.WorkspaceTable.Columns)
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

            // No rows are fetched: after the sort is settled the method always returns this empty
            // table element, and the chosen filter reaches the bar only through the properties set
            // above.
            string html = "<table></table>";
            return html;
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception carrying only the original message,
            // which Page_Load's catch then turns into the GenericError.aspx redirect.
            throw new Exception("Could not load the grid: " + ex.Message);
        }
    }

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
