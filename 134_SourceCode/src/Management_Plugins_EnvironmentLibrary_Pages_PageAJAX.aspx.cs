/*
 * Answers AJAX form posts for an environment-library admin page. Page_Load copies connection
 * settings from the post and picks one handler by PageType; each handler writes an HTML fragment
 * or a delimited string straight into the response. Listing handlers fill a DataTable and render
 * it through GenerateDataSet, whose ItemDataBound callbacks turn cells into divs, radio buttons
 * and checkboxes with ids numbered by _gridCounter. Add, edit and delete handlers change data
 * through the lazily created EnvironmentSettingsManager or ManagementServer, then call the
 * matching listing handler so the client receives the refreshed grid. Errors come back as text
 * starting with 'pageexception:'.
 */
using System;
using System.Collections.Generic;
using SourceCode.HostClientAPI;
using System.Diagnostics;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Collections;
using System.Text;
using com.sourcecode.environment.impl;
using com.sourcecode.environmentsdk;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Management.Plugins.EnvironmentLibrary;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.WorkSpace.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Security;
using System.Web.Configuration;


/// <summary>
/// Plugin code behind implementation.
/// Note:   This is where the code that handles all server
///         functionality for a process will reside.
/// </summary>
public class Management_Plugins_EnvironmentLibrary_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Set by GetUserData when the post asks for radio buttons. The user-search grid callbacks read
    /// it to render one radio per row instead of a checkbox. Each request gets a new page instance,
    /// so it starts false every time.
    /// </summary>
    protected bool isRadioButton;
    /// <summary>
    /// Cache behind UserName. Once it is filled, later reads in the same request skip the session
    /// and membership lookups.
    /// </summary>
    protected string _userName;
    /// <summary>
    /// Holds action key/value pairs parsed from the ActionKeys and ActionValues posts by
    /// SaveObjectMappings. AddActionsDataToTable iterates them through the Actions property, which
    /// creates an empty dictionary when none was set.
    /// </summary>
    protected Dictionary<string, string> _actions;

    //New SecurityMangement
    private SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer _userRoleManagerServer;

    /// <summary>
    /// Security label prefix for account names, stored with a trailing colon. Page_Load always
    /// assigns it before dispatching, so the getter's server lookup only happens when the post
    /// carried no label.
    /// </summary>
    private string _securityLabel;
    #region Properties

    /// <summary>
    /// Server name, port and host values are copied from the posted form by Page_Load. The
    /// connection string and the managers below are built from them on first use, so they must be
    /// set before any of those getters run.
    /// </summary>
    private string _serverName;
    private string _serverPort;
    private string _hostServerName;
    private string _hostServerPort;
    private string _connectionString;
    /// <summary>
    /// Created lazily in ManagementServer and kept for the rest of the request. All action-mapping
    /// reads and saves share this one instance and its connection state.
    /// </summary>
    private SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer _managementServer;
    /// <summary>
    /// Fetched lazily in EnvironmentSettingsManager. Handlers open and close its server connection
    /// around each change, so the same object is reused across several connect/disconnect pairs in
    /// one request.
    /// </summary>
    private SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager _environmentSettingsManager;
    private bool _useIntegrated;
    /// <summary>
    /// Client behind UsrSvr, kept once created. The user and group searches go through it.
    /// </summary>
    private SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer _usrSvr;
    /// <summary>
    /// True when a field request targets a template rather than an environment.
    /// GenerateFieldDataTable, AddFieldToDataTable and FieldDataGrid_ItemDataBound all read it to
    /// decide whether the Value column exists, so it must not change between building and rendering
    /// one field grid.
    /// </summary>
    private bool _templateContainer;
    /// <summary>
    /// Maps action column keys to header captions, loaded from
    /// ManagementServer.GetObjectManagementNames. GenerateActionsDataTable and
    /// ObjectActionsDataGrid_ItemDataBound both iterate it, and it stays null until loaded, so
    /// every action handler loads it before building tables.
    /// </summary>
    private Dictionary<string, string> _objectMappingNames;

    protected string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
    }
    protected string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }
    protected string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }
    protected string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }
    
    protected string ConnectionString
    {
        get
        {
            // Built once from ServerName and ServerPort, then cached. UInt32.Parse throws for a
            // missing, negative or non-numeric port: '5555' becomes 5555, while '' throws. The
            // exception surfaces through the caller's catch.
            if (String.IsNullOrEmpty(_connectionString))
            {
                _connectionString =
                    ConnectionClass.GetConnectionString(ServerName, UInt32.Parse(ServerPort));
            }
            return _connectionString;
        }
    }

    protected SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer ManagementServer
    {
        get 
        {
            // Created with the cached connection string and true as its second argument. The
            // instance is then reused by every mapping call in the request.
            if (_managementServer == null)
            {
                _managementServer = new SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer(ConnectionString, true);
            }
            return _managementServer; 
        }
    }

    protected SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentSettingsManager
    {
        get 
        {
            if(_environmentSettingsManager == null)
            {
                // Obtained from the server name and port on first read. A null result is not
                // cached, so the next read asks again.
                _environmentSettingsManager = EnvironmentLibraryServerData.GetEnvironmentLibraryManager(ServerName, ServerPort, true);
            }
            return _environmentSettingsManager; 
        }
    }

    private SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer RoleManagerServer
    {
        get
        {
            if (_userRoleManagerServer == null)
            {
                // The client and its connection object are created once. SecurityLabel opens that
                // connection with the settings manager's connection string only for the
                // default-label lookup, and closes it straight after.
                _userRoleManagerServer = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
                _userRoleManagerServer.CreateConnection();
            }
            return _userRoleManagerServer;
        }
    }

    protected string SecurityLabel
    {
        get
        {
            // Only a value made entirely of colons counts as missing. Page_Load stores the posted
            // label plus ':', so a post without a label leaves ':' here, and the server's default
            // label name is fetched instead.
            if (string.IsNullOrEmpty(_securityLabel.Replace(":", string.Empty)))
            {
                // Without a settings manager the lookup is skipped and the stored value is
                // returned as it is.
                if (EnvironmentSettingsManager != null)
                {
                    RoleManagerServer.Connection.Open(EnvironmentSettingsManager.ConnectionString);
                    _securityLabel = RoleManagerServer.GetDefaultLabelName();
                    RoleManagerServer.Connection.Close();
                }
            }

            // Any non-empty label without a colon gets one appended: a default name 'ABC' becomes
            // 'ABC:'. This matches the form Page_Load stores and the prefix AddUserDataToTable
            // strips from account names.
            if (!string.IsNullOrEmpty(_securityLabel) && !_securityLabel.Contains(":"))
            {
                _securityLabel = _securityLabel + ":";
            }

            return _securityLabel;
        }
        set
        {
            _securityLabel = value;
        }
    }
    protected bool UseIntegrated
    {
        get
        {
            return _useIntegrated;
        }
        set
        {
            _useIntegrated = value;
        }
    }
    protected SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer UsrSvr
    {
        get
        {
            string customConnectionString = string.Empty;

            // The client object is kept between reads, but CreateConnection is called on every
            // read. Open runs only when IsConnected reports false.
            if (_usrSvr == null)
            {
                _usrSvr = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
            }
            _usrSvr.CreateConnection();

            if (!_usrSvr.Connection.IsConnected)
            {
                _usrSvr.Connection.Open(customConnectionString);
            }
            return _usrSvr;
        }
    }
    protected bool TemplateContainer
    {
        get { return _templateContainer; }
        set { _templateContainer = value; }
    }
	protected Dictionary<string, string> ObjectMappingNames
	{
        get { return _objectMappingNames; }
        set { _objectMappingNames = value; }
	}
	protected string UserName
	{
        get
        {
            // The account name is resolved at most once per page instance. An empty result is not
            // cached, so a later read tries again.
            if (string.IsNullOrEmpty(_userName))
            {
                // When the session lacks the stored user, the shared loader runs first to fill the
                // session entries read below.
                if (HttpContext.Current.Session["_globalUser"] == null)
                {
                    SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
                }
                if (HttpContext.Current.Session["_globalUser"].ToString().Length > 0)
                {
                    // The session stores a security identifier string and a membership provider
                    // name. The SID is parsed into a SecurityIdentifier and looked up through that
                    // provider with userIsOnline set to true. The returned user's name is then
                    // cached. An empty stored value leaves the name null.
                    _userName = Membership.Providers[HttpContext.Current.Session["_providerName"].ToString()].GetUser(new System.Security.Principal.SecurityIdentifier(HttpContext.Current.Session["_globalUser"].ToString()), true).UserName.ToString();
                }
            }
            return _userName;
        }
	}
	protected Dictionary<string, string> Actions
	{
        get
        {
            // Creates an empty dictionary on first read, so callers can enumerate it even when
            // SaveObjectMappings has not parsed any actions.
            if (_actions == null)
            {
                _actions = new Dictionary<string, string>();
            }
            return _actions;
        }
        set { _actions = value; }
	}
	#endregion

    /// <summary>
    /// Handles all page post for the ajax requests
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //Sanity check. If there is no form, then there is nothing to do
            if (Request.Form.Count > 0)
            {
                // Copied on every request before dispatch, because the lazy connection-string and
                // manager getters read these properties. Absent form fields leave them null.
                ServerName = Request.Form["ServerName"];
                ServerPort = Request.Form["ServerPort"];

                HostServerName = Request.Form["HostServerName"];
                HostServerPort = Request.Form["HostServerPort"];

                // The colon is appended unconditionally: a label 'ABC' becomes 'ABC:' and a
                // missing label becomes ':'. The SecurityLabel getter treats ':' as empty and
                // replaces it with the server's default label.
                SecurityLabel = Request.Form["SecurityLabel"] + ":";

                // PageType selects exactly one handler. Most comparisons ignore case, but
                // GetSoumData and GetSecSoumData must match exactly. An unknown value writes an
                // empty response; a missing PageType throws on Equals and is reported by the catch
                // below.
                if (Request.Form["PageType"].Equals("GetServerData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetServerData();
                }

                else if (Request.Form["PageType"].Equals("GetPluginData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetPluginData();
                }

                else if (Request.Form["PageType"].Equals("GetFieldTypeData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetFieldTypeData();
                }
                else if (Request.Form["PageType"].Equals("GetTemplateData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetTemplateData(false);
                }
                else if (Request.Form["PageType"].Equals("GetFieldData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetFieldData();
                }
                else if (Request.Form["PageType"].Equals("GetEnvironmentData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetEnvironmentData(false);
                }
                else if (Request.Form["PageType"].Equals("GetObjectActionData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetObjectActionData();
                }
                else if (Request.Form["PageType"].Equals("GetPluginNamesData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetPluginNamesData();
                }
                else if (Request.Form["PageType"].Equals("GetFieldTypesData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetFieldTypesData();
                }
                else if (Request.Form["PageType"].Equals("ShowExistingUsers", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returns the existing-users grid with a Type column, built from the posted
                    // UsersList. The AddUsers branch below produces exactly the same output.
                    Response.Write(ShowExistingUsers(true));
                }
                else if (Request.Form["PageType"] == "GetSoumData")
                {
                    // Renders user or group search results as a grid with a Type column. A posted
                    // user name takes precedence over the group name.
                    string outputString = GetUserData();
                    Response.Write(outputString);
                }
                else if (Request.Form["PageType"] == "GetSecSoumData")
                {
                    // Runs the same search as GetSoumData but without the Type column, for the
                    // security users list.
                    string outputString = GetSecurityUsersData();
                    Response.Write(outputString);
                }
                else if (Request.Form["PageType"].Equals("AddUsers", StringComparison.InvariantCultureIgnoreCase))
                {
                    Response.Write(ShowExistingUsers(true));
                }
                else if (Request.Form["PageType"].Equals("AddSOUMData", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Posts with PageType AddSOUMData are answered by
                    // GetInitialUserGroupPermissions: the object's saved mappings plus the newly
                    // chosen users and groups.
                    GetInitialUserGroupPermissions();
                }
                else if (Request.Form["PageType"].Equals("SaveActions", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Checks that the target object is known and writable, saves the posted action
                    // grid, and answers with the refreshed actions grid.
                    SaveObjectMappings();
                }
                else if (Request.Form["PageType"].Equals("AddEditServer", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditServer();
                }
                else if (Request.Form["PageType"].Equals("AddEditFieldType", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditFieldType();
                }
                else if (Request.Form["PageType"].Equals("AddEditPluginType", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditPluginType();
                }
                else if (Request.Form["PageType"].Equals("AddEditTemplate", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditTemplate();
                }
                else if (Request.Form["PageType"].Equals("AddEditField", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditField();
                }
                else if (Request.Form["PageType"].Equals("AddEditEnvironment", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddEditEnvironment();
                }
                else if (Request.Form["PageType"].Equals("DeleteServer", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteServer();
                }
                else if (Request.Form["PageType"].Equals("DeleteFieldType", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteFieldType();
                }
                else if (Request.Form["PageType"].Equals("DeletePluginType", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeletePluginType();
                }
                else if (Request.Form["PageType"].Equals("DeleteTemplate", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteTemplate();
                }
                else if (Request.Form["PageType"].Equals("DeleteEnvironment", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteEnvironment();
                }
                else if (Request.Form["PageType"].Equals("DeleteField", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteField();
                }

            }
        }
        catch (Exception ex)
        {
            // Exceptions that escape a handler are written as 'pageexception:' followed by source,
            // message and stack trace joined by '~'. Handlers with their own catch write
            // 'pageexception:' and the message only, so the client sees two formats under the same
            // prefix.
            Response.Write("pageexception:" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Attached to every generated grid after the caller's handler. It adds mouse-over and
    /// mouse-leave script hooks to data rows only; header, footer and pager rows get none.
    /// </summary>
    private void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        DataGridItem items = e.Item;

        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }

    /// <summary>
    /// The function generates the HTML table to be returned
    /// back to be populated in the thesame page/
    /// </summary>
    /// <returns></returns>
    private string GenerateDataSet(DataTable dt,
        DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        // Wraps the table in a new DataSet, binds an auto-column DataGrid to it and renders the
        // grid to a string; the grid never joins the page's control tree. A DataTable can belong
        // to only one DataSet, so the table passed in must not already sit in another. The
        // caller's handler is attached before dg_ItemDataBound and therefore runs first for each
        // row.
        DataSet dsOrder = new DataSet();
        DataGrid dg = new DataGrid();

        //populate the dataset
        dsOrder.Tables.Add(dt);

        //populate the datagrid
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        // AutoGenerateColumns creates one bound column per table column, in table order. This is
        // why every ItemDataBound callback can address cells by fixed index, with Cells[0] always
        // being the first column the table builder added.
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;

        //Set the grid style information
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.ID = id;
        dg.GridLines = GridLines.None;

        // An empty Unit means no width was given, and the grid then spans the full width.
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }
        //add the dataset to the datagrid
        dg.DataSource = dsOrder;

        //do the databind
        dg.DataBind();
        // Set after DataBind but still effective, because item styles are applied when the grid
        // renders below.
        dg.ItemStyle.Wrap = true;

        //convert the grid to HTML
        StringWriter sw = new StringWriter();
        HtmlTextWriter htmlWrite = new HtmlTextWriter(sw);
        // Rendering writes the header and data rows into the StringWriter as the callbacks left
        // them, including the divs, checkboxes and hidden cells they added.
        dg.RenderControl(htmlWrite);

        //return the HTML
        string s = sw.ToString();
        return (s);
    }

    /// <summary>
    /// Overriden GenerateDataSet to show/hide Headers
    /// </summary>
    /// <returns></returns>
    private string GenerateDataSet(DataTable dt,
        DataGridItemEventHandler handlerToCall, string id, Unit width, bool showHeader)
    {
        // Differs from the first overload only in letting the caller hide the header row, centring
        // header text and removing the outer border. Binding and rendering are the same.
        DataSet dsOrder = new DataSet();
        DataGrid dg = new DataGrid();

        //populate the dataset
        dsOrder.Tables.Add(dt);

        //populate the datagrid
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.ShowHeader = showHeader;

        //Set the grid style information
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.BorderWidth = Unit.Pixel(0);
        dg.ID = id;
        dg.GridLines = GridLines.None;
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }

        //add the dataset to the datagrid
        dg.DataSource = dsOrder;

        //do the databind
        dg.DataBind();
        dg.ItemStyle.Wrap = true;

        //convert the grid to HTML
        StringWriter sw = new StringWriter();
        HtmlTextWriter htmlWrite = new HtmlTextWriter(sw);
        dg.RenderControl(htmlWrite);

        //return the HTML
        string s = sw.ToString();
        return (s);
    }

    /// <summary>
    /// Overriden GenerateDataSet to control CellPadding and CellSpacing of tables.
    /// </summary>
    /// <returns></returns>
    private string GenerateDataSet(DataTable dt,
        DataGridItemEventHandler handlerToCall, string id, Unit width, int cellPadding, int cellSpacing)
    {
        // Differs from the first overload in taking cell padding and spacing from the caller
        // instead of zero, with centred headers and no outer border.
        DataSet dsOrder = new DataSet();
        DataGrid dg = new DataGrid();

        //populate the dataset
        dsOrder.Tables.Add(dt);

        //populate the datagrid
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;

        //Set the grid style information
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        dg.CellPadding = cellPadding;
        dg.CellSpacing = cellSpacing;
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.BorderWidth = Unit.Pixel(0);
        dg.ID = id;
        dg.GridLines = GridLines.None;
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }
        //add the dataset to the datagrid
        dg.DataSource = dsOrder;

        //do the databind
        dg.DataBind();
        dg.ItemStyle.Wrap = true;

        //convert the grid to HTML
        StringWriter sw = new StringWriter();
        HtmlTextWriter htmlWrite = new HtmlTextWriter(sw);
        dg.RenderControl(htmlWrite);

        //return the HTML
        string s = sw.ToString();
        return (s);
    }
    #region Plugin Server
    /// <summary>
    /// Running number appended to every element id the grid callbacks generate, such as
    /// serverName_0 and serverName_1, so client script can find all cells of one row by a shared
    /// suffix. Each handler renders one grid on a new page instance, so numbering starts at 0 in
    /// every response.
    /// </summary>
    protected long _gridCounter = 0;
    private void GetServerData()
    {
        // Fills the table from the stored server entries and writes it as a grid with id tbServer.
        // The add and delete handlers call this afterwards to send the updated list.
        DataTable dtServer = GenerateServerDataTable();

        Dictionary<string, object> environmentLibraryServers = SourceCode.Management.Plugins.EnvironmentLibrary.EnvironmentLibraryServerData.GetAllServerData();
        Dictionary<string, string> serverProperies = new Dictionary<string, string>();

        // Each value is cast to a string dictionary holding one server's settings; a value of any
        // other type makes the cast throw. The outer key is not used, only the settings inside the
        // dictionary.
        foreach (KeyValuePair<string, object> xml in environmentLibraryServers)
        {
            string key = xml.Key;
            serverProperies = (Dictionary<string, string>)xml.Value;
            AddServerToTable(ref dtServer, serverProperies);
        }

        string s = GenerateDataSet(dtServer,
              new DataGridItemEventHandler(ServerDataGrid_ItemDataBound),
              "tbServer", Unit.Percentage(100));

        Response.Write(s);
    }

    private DataTable GenerateServerDataTable()
    {
        DataTable dTable = new DataTable();
        // This column order is what AddServerToTable's indexes and the header captions in
        // ServerDataGrid_ItemDataBound rely on, from Selected at 0 through HostServerPort at 6.
        dTable.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dTable.Columns.Add("ServerName");
        dTable.Columns.Add("ServerPort");
        dTable.Columns.Add("ConnString");
        dTable.Columns.Add("Domain");
        dTable.Columns.Add("HostServerName");
        dTable.Columns.Add("HostServerPort");
        return dTable;
    }

    private void AddServerToTable(ref DataTable dtServer,
                          Dictionary<string, string> xVal)
    {
        //Get the rows from the DataTable
        DataRow dRow = dtServer.NewRow();

        // Each of the six keys must exist in the dictionary, because the indexer throws
        // KeyNotFoundException otherwise. Selected starts false only to fill the Boolean column;
        // the grid callback replaces it with a radio button.
        dRow[0] = false;
        dRow[1] = xVal["ServerName"];
        dRow[2] = xVal["ServerPort"];
        dRow[3] = xVal["ConnString"];
        dRow[4] = xVal["Domain"];
        dRow[5] = xVal["HostServerName"];
        dRow[6] = xVal["HostServerPort"];

        dtServer.Rows.Add(dRow);
    }

    private void ServerDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = "Selected";
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            // Header captions replace the raw column names. The widths add up to 100 percent:
            // 7.5+20+17.5+20+5+15+15.
            items.Cells[0].Width = Unit.Percentage(7.5);

            items.Cells[1].Text = "Name";
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(20);

            items.Cells[2].Text = "Server Port";
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Width = Unit.Percentage(17.5);

            items.Cells[3].Text = "Connection String";
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Width = Unit.Percentage(20);

            items.Cells[4].Text = "Domain";
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Width = Unit.Percentage(5);

            items.Cells[5].Text = "Host Server Name";
            items.Cells[5].Font.Bold = false;
            items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[5].Width = Unit.Percentage(15);

            items.Cells[6].Text = "Host Server Port";
            items.Cells[6].Font.Bold = false;
            items.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[6].Width = Unit.Percentage(15);
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The Selected cell's Text becomes raw radio markup. All radios share the name
            // 'stable', so only one row per grid can be picked, and each click passes the clicked
            // element to the page's EnableButtons script.
            string radioButton = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl serverName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            serverName.TagName = "div";
            serverName.Attributes.Add("id", ("serverName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            // A cell with child controls renders them instead of its Text, so the bound value is
            // shown only through the div, whose id carries the row number for client script.
            items.Cells[1].Controls.Add(serverName);
            serverName.InnerText = items.Cells[1].Text;

            System.Web.UI.HtmlControls.HtmlGenericControl serverPort
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            serverPort.TagName = "div";
            serverPort.Attributes.Add("id", ("serverPort_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(serverPort);
            serverPort.InnerText = items.Cells[2].Text;

            System.Web.UI.HtmlControls.HtmlGenericControl connString
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            connString.TagName = "div";
            connString.Attributes.Add("id", ("connString_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(connString);
            // A space is added after each ';' so a long connection string can wrap between its
            // parts: 'a=1;b=2' displays as 'a=1; b=2'.
            connString.InnerText = items.Cells[3].Text.Replace(";", "; ");

            System.Web.UI.HtmlControls.HtmlGenericControl domain
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            domain.TagName = "div";
            domain.Attributes.Add("id", ("domain_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(domain);
            domain.InnerText = items.Cells[4].Text;

            System.Web.UI.HtmlControls.HtmlGenericControl hostName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            hostName.TagName = "div";
            hostName.Attributes.Add("id", ("hostName_" + _gridCounter));
            items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[5].Wrap = true;
            items.Cells[5].Controls.Add(hostName);
            hostName.InnerText = items.Cells[5].Text;

            System.Web.UI.HtmlControls.HtmlGenericControl hostPort
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            hostPort.TagName = "div";
            // This id has no underscore before the number, for example hostPort0, so client code
            // looking for this cell must use that form.
            hostPort.Attributes.Add("id", ("hostPort" + _gridCounter));
            items.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[6].Wrap = true;
            items.Cells[6].Controls.Add(hostPort);
            hostPort.InnerText = items.Cells[6].Text;

            // Incremented once per data row, after all of the row's ids were built, so every
            // element of a row shares one number.
            _gridCounter++;
        }
    }

    private void DeleteServer()
    {
        // Removes the stored entry named by the posted ServerName, then answers with the refreshed
        // server grid. No separate confirmation text is written.
        EnvironmentLibraryServerData.DeleteServerData(Request.Form["ServerName"]);
        GetServerData();
    }

    private void AddEditServer()
    {
        try
        {
            // Boolean.Parse accepts only 'true' or 'false', in any case. Any other value, or a
            // missing Editing field, throws, and the catch below reports it.
            bool isEditing = Boolean.Parse(Request.Form["Editing"].ToString());
            // Only the add path writes anything; a post with Editing set to true just returns the
            // current server grid.
            if (!isEditing)
            {
                EnvironmentLibraryServerData.SaveEnvironmentLibraryData(Request.Form["ServerName"], Request.Form["ServerPort"], Request.Form["ConnString"],
                                                                        Request.Form["Domain"], Request.Form["HostServerName"], Request.Form["HostServerPort"]);
            }
            GetServerData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }

    }

    #endregion
    #region Plugin Type
    private void GetPluginData()
    {
        DataTable pluginTypeTable = GeneratePluginDataTable();

        // Reads the manager's plugin type collection directly. No ConnectToServer call precedes
        // it, unlike the changes below.
        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType in EnvironmentSettingsManager.EnvironmentPluginTypes)
        {
            AddPluginToDataTable(ref pluginTypeTable, pluginType);
        }

        string html = GenerateDataSet(pluginTypeTable, new DataGridItemEventHandler(PluginDataGrid_ItemDataBound), "tbPlugins", Unit.Percentage(100));
        Response.Write(html);
    }

    private DataTable GeneratePluginDataTable()
    {
        DataTable pluginTable = new DataTable();
        // This column order is what AddPluginToDataTable and the plugin grid callback index:
        // Selected, friendly name, description, type name, assembly and id.
        pluginTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        pluginTable.Columns.Add("Friendly Name");
        pluginTable.Columns.Add("Description");
        pluginTable.Columns.Add("Type Name");
        pluginTable.Columns.Add("Assembly Information");
        pluginTable.Columns.Add("PluginTypeId");

        return pluginTable;
    }

    private void AddPluginToDataTable(ref DataTable dtPlugins, SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType)
    {
        DataRow pluginsRow = dtPlugins.NewRow();

        pluginsRow[0] = false;
        pluginsRow[1] = pluginType.FriendlyName;
        pluginsRow[2] = pluginType.PluginDescription;
        pluginsRow[3] = pluginType.TypeName;
        pluginsRow[4] = pluginType.PluginAssembly;
        pluginsRow[5] = pluginType.PluginTypeId;

        dtPlugins.Rows.Add(pluginsRow);
    }

    private void PluginDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = "";
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Width = Unit.Pixel(15);

            // Visible header captions come from the Management global resources, so the text
            // follows the resource culture.
            items.Cells[1].Text = GetGlobalResourceObject("Management", "hdrFriendlyName").ToString();
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(30);

            items.Cells[2].Text = GetGlobalResourceObject("Management", "hdrDescription").ToString();
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Width = Unit.Percentage(67);

            items.Cells[3].Text = "Type Name";
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[3].Width = Unit.Percentage(00);
            // Type name, assembly and id are sent to the client but hidden with display:none, in
            // the header here and in each data cell below, so script can read them from the row's
            // divs when a row is edited.
            items.Cells[3].Style.Add(HtmlTextWriterStyle.Display, "none");

            items.Cells[4].Text = "Assembly Information";
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[4].Width = Unit.Percentage(00);
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");

            items.Cells[5].Text = "Id";
            items.Cells[5].Font.Bold = false;
            items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[5].Width = new Unit(0);
            items.Cells[5].Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // This radio gets a fixed 15-pixel width to match the 15-pixel header cell; otherwise
            // it works like the radios in the other grids.
            string radioButton = "<input style=\"width:15px;\" type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl friendlyName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            friendlyName.TagName = "div";
            friendlyName.Attributes.Add("id", ("pluginFriendlyName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            items.Cells[1].Controls.Add(friendlyName);
            // An empty bound value renders as '&nbsp;'. Removing it leaves an empty div, so script
            // reading the div gets an empty string instead of the entity.
            friendlyName.InnerText = items.Cells[1].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl pluginDescription
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            pluginDescription.TagName = "div";
            pluginDescription.Attributes.Add("id", ("pluginDescription_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(pluginDescription);
            pluginDescription.InnerText = items.Cells[2].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl pluginTypeName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            pluginTypeName.TagName = "div";
            pluginTypeName.Attributes.Add("id", ("pluginTypeName_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(pluginTypeName);
            // Dots get a space on each side so a long type name can wrap: 'A.B.C' shows as 'A . B
            // . C'. Script reading this div gets the spaced form.
            pluginTypeName.InnerText = items.Cells[3].Text.Replace(".", " . ");
            pluginTypeName.InnerText = pluginTypeName.InnerText.Replace("&nbsp;", String.Empty);
            items.Cells[3].Style.Add(HtmlTextWriterStyle.Display, "none");

            System.Web.UI.HtmlControls.HtmlGenericControl pluginAssemblyInfo
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            pluginAssemblyInfo.TagName = "div";
            pluginAssemblyInfo.Attributes.Add("id", ("pluginAssemblyInfo_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(pluginAssemblyInfo);
            // A space after each ';' lets long assembly information wrap, so 'x;y' becomes 'x; y'.
            pluginAssemblyInfo.InnerText = items.Cells[4].Text.Replace(";", "; ");
            pluginAssemblyInfo.InnerText = pluginAssemblyInfo.InnerText.Replace("&nbsp;", String.Empty);
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");

            System.Web.UI.HtmlControls.HtmlGenericControl pluginTypeId
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            pluginTypeId.TagName = "div";
            pluginTypeId.Attributes.Add("id", ("pluginTypeId_" + _gridCounter));
            items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[5].Wrap = true;
            items.Cells[5].Controls.Add(pluginTypeId);
            pluginTypeId.InnerText = items.Cells[5].Text.Replace("&nbsp;", String.Empty);
            items.Cells[5].Style.Add(HtmlTextWriterStyle.Display, "none");

            _gridCounter++;
        }
    }

    private void GetPluginNamesData()
    {
        try
        {
            StringBuilder sb = new StringBuilder();

            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType in EnvironmentSettingsManager.EnvironmentPluginTypes)
            {
                // Builds a ';'-separated list of friendly names; three plugins give 'A;B;C'. The
                // separator is skipped while the builder is still empty, which is how the first
                // entry is detected.
                if (String.IsNullOrEmpty(sb.ToString()))
                {
                    sb.Append(pluginType.FriendlyName);
                }
                else
                {
                    sb.Append(";" + pluginType.FriendlyName);
                }
            }

            // With no plugin types the response is an empty string.
            Response.Write(sb.ToString());
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    private void AddEditPluginType()
    {
        try
        {
            String pluginName = Request.Form["PluginTypeName"].ToString();
            String pluginTypeDesc = Request.Form["PluginTypeDesc"].ToString();
            String pluginTypeNamespace = Request.Form["PluginTypeNamespace"].ToString();
            String pluginTypeAssemblyInfo = Request.Form["PluginTypeAssemblyInfo"].ToString();
            string pluginTypeId = Request.Form["PluginTypeId"].ToString();
            SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType;

            // An empty posted id means a new plugin type: a new GUID becomes its id, and it is
            // added to the collection inside a connect/disconnect pair. Any other id edits the
            // stored type.
            if (String.IsNullOrEmpty(pluginTypeId))
            {
                pluginTypeId = Guid.NewGuid().ToString();
                pluginType = new SourceCode.EnvironmentSettings.Client.EnvironmentPluginType(pluginTypeId, pluginName, pluginTypeNamespace, pluginTypeDesc, pluginTypeAssemblyInfo);
                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.EnvironmentPluginTypes.Add(pluginType);
                EnvironmentSettingsManager.Disconnect();
            }
            else
            {
                // The stored type is looked up by the posted id before any connection is made.
                pluginType = EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemById(pluginTypeId);

                // The name-clash check runs with the new name before any property is changed. A
                // duplicate throws the resource message, leaves the type untouched, and is
                // reported by the catch.
                if (pluginType.IsDuplicateEnvironmentPluginType(pluginName, pluginTypeId))
                    throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicatePluginType").ToString());

                pluginType.FriendlyName = pluginName;
                pluginType.PluginDescription = pluginTypeDesc;
                pluginType.TypeName = pluginTypeNamespace;
                pluginType.PluginAssembly = pluginTypeAssemblyInfo;
                EnvironmentSettingsManager.ConnectToServer();
                // The edited values reach the server only through SaveUpdate, which runs while
                // connected.
                pluginType.SaveUpdate();
                EnvironmentSettingsManager.Disconnect();
            }

            // Both paths end by rendering the plugin grid so the client can swap in the updated
            // table.
            GetPluginData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    private void DeletePluginType()
    {
        try
        {
            string pluginTypeId = Request.Form["PluginTypeId"].ToString();

            // An empty id skips the delete, but the current grid is still returned.
            if (!String.IsNullOrEmpty(pluginTypeId))
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType = EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemById(pluginTypeId);

                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.EnvironmentPluginTypes.RemovePluginType(pluginType);
                EnvironmentSettingsManager.Disconnect();
            }

            GetPluginData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    #endregion
    #region Field Type
    private void GetFieldTypeData()
    {

        DataTable fieldTypeTable = GenerateFieldTypeDataTable();

        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType in EnvironmentSettingsManager.EnvironmentFieldTypes)
        {
            // The plugin column shows the friendly name of the field type's plugin, looked up by
            // id in the cached plugin types, instead of the stored id.
            SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType = EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemById(fieldType.PluginTypeId);
            AddFieldTypeToDataTable(ref fieldTypeTable, fieldType, pluginType.FriendlyName);
        }

        string html = GenerateDataSet(fieldTypeTable, new DataGridItemEventHandler(FieldTypeDataGrid_ItemDataBound), "tbFieldTypes", Unit.Percentage(100));
        Response.Write(html);
    }

    private DataTable GenerateFieldTypeDataTable()
    {
        DataTable fieldTypeTable = new DataTable();
        // This column order is what AddFieldTypeToDataTable and the field type grid callback
        // index: the plugin name is column 3, and namespace, assembly and id at columns 5 to 7 are
        // hidden.
        fieldTypeTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        fieldTypeTable.Columns.Add("Name");
        fieldTypeTable.Columns.Add("Description");
        fieldTypeTable.Columns.Add("Plugin");
        fieldTypeTable.Columns.Add("Added by Default");
        fieldTypeTable.Columns.Add("Namespace");
        fieldTypeTable.Columns.Add("Assembly Information");
        fieldTypeTable.Columns.Add("FieldTypeId");

        return fieldTypeTable;
    }

    private void AddFieldTypeToDataTable(ref DataTable dtFieldTypes, SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType, String PluginName)
    {
        DataRow fieldsRow = dtFieldTypes.NewRow();

        fieldsRow[0] = false;
        fieldsRow[1] = fieldType.FieldName;
        fieldsRow[2] = fieldType.FieldTypeDescription;
        fieldsRow[3] = PluginName;
        // The Boolean lands in a string column, so it displays as True or False.
        fieldsRow[4] = fieldType.AddedByDefault;
        fieldsRow[5] = fieldType.FieldType;
        fieldsRow[6] = fieldType.FieldAssembly;
        fieldsRow[7] = fieldType.FieldTypeId;

        dtFieldTypes.Rows.Add(fieldsRow);
    }

    private void FieldTypeDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrSelected").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Width = Unit.Percentage(10);

            items.Cells[1].Text = GetGlobalResourceObject("Management", "hdrName").ToString();
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(13);

            items.Cells[2].Text = GetGlobalResourceObject("Management", "hdrDescription").ToString();
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Width = Unit.Percentage(40);

            items.Cells[3].Text = GetGlobalResourceObject("Management", "hdrPlugin").ToString();
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Width = Unit.Percentage(21);

            items.Cells[4].Text = GetGlobalResourceObject("Management", "hdrAddedByDefault").ToString();
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Width = Unit.Percentage(26);

            items.Cells[5].Text = "Namespace";
            items.Cells[5].Font.Bold = false;
            items.Cells[5].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[5].Width = new Unit(0);
            items.Cells[5].Style.Add(HtmlTextWriterStyle.Display, "none");

            items.Cells[6].Text = "Assembly Information";
            items.Cells[6].Font.Bold = false;
            items.Cells[6].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[6].Width = new Unit(0);
            items.Cells[6].Style.Add(HtmlTextWriterStyle.Display, "none");

            items.Cells[7].Text = "Id";
            items.Cells[7].Font.Bold = false;
            items.Cells[7].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[7].Width = new Unit(0);
            items.Cells[7].Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            string radioButton = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl fieldTypeName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldTypeName.TagName = "div";
            fieldTypeName.Attributes.Add("id", ("fieldTypeName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            items.Cells[1].Controls.Add(fieldTypeName);
            fieldTypeName.InnerText = items.Cells[1].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldTypeDesc
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldTypeDesc.TagName = "div";
            fieldTypeDesc.Attributes.Add("id", ("fieldTypeDesc_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(fieldTypeDesc);
            fieldTypeDesc.InnerText = items.Cells[2].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldType
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldType.TagName = "div";
            fieldType.Attributes.Add("id", ("fieldTypePlugin_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(fieldType);
            fieldType.InnerText = items.Cells[3].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl addedByDefault
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            addedByDefault.TagName = "div";
            addedByDefault.Attributes.Add("id", ("addedByDefault_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(addedByDefault);
            addedByDefault.InnerText = items.Cells[4].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldTypeNamespace
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldTypeNamespace.TagName = "div";
            fieldTypeNamespace.Attributes.Add("id", ("fieldTypeNamespace_" + _gridCounter));
            items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[5].Wrap = true;
            items.Cells[5].Controls.Add(fieldTypeNamespace);
            // Dots in the namespace get spaces around them so it can wrap. Script reading this div
            // gets 'A . B' for 'A.B'.
            fieldTypeNamespace.InnerText = items.Cells[5].Text.Replace(".", " . ");
            fieldTypeNamespace.InnerText = fieldTypeNamespace.InnerText.Replace("&nbsp;", String.Empty);
            items.Cells[5].Style.Add(HtmlTextWriterStyle.Display, "none");

            System.Web.UI.HtmlControls.HtmlGenericControl fieldTypeAssembly
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldTypeAssembly.TagName = "div";
            fieldTypeAssembly.Attributes.Add("id", ("fieldTypeAssembly_" + _gridCounter));
            items.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[6].Wrap = true;
            items.Cells[6].Controls.Add(fieldTypeAssembly);
            fieldTypeAssembly.InnerText = items.Cells[6].Text.Replace(";", "; ");
            fieldTypeAssembly.InnerText = fieldTypeAssembly.InnerText.Replace("&nbsp;", String.Empty);
            items.Cells[6].Style.Add(HtmlTextWriterStyle.Display, "none");

            System.Web.UI.HtmlControls.HtmlGenericControl fieldTypeId
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldTypeId.TagName = "div";
            fieldTypeId.Attributes.Add("id", ("fieldTypeId_" + _gridCounter));
            items.Cells[7].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[7].Wrap = true;
            items.Cells[7].Controls.Add(fieldTypeId);
            fieldTypeId.InnerText = items.Cells[7].Text.Replace("&nbsp;", String.Empty);
            items.Cells[7].Style.Add(HtmlTextWriterStyle.Display, "none");

            _gridCounter++;
        }
    }

    private void AddEditFieldType()
    {
        try
        {
            String fieldTypeName = Request.Form["FieldTypeName"].ToString();
            String fieldTypeDesc = Request.Form["FieldTypeDesc"].ToString();
            // AddedByDefault must be 'true' or 'false', in any case; other text throws before
            // anything is saved.
            bool addedByDefault = Boolean.Parse(Request.Form["AddedByDefault"].ToString());
            String fieldTypeNamespace = Request.Form["FieldTypeNamespace"].ToString();
            String fieldTypeAssemblyInfo = Request.Form["FieldTypeAssemblyInfo"].ToString();
            string fieldTypeId = Request.Form["FieldTypeId"].ToString();
            String pluginName = Request.Form["PluginName"].ToString();
            // The plugin is chosen by the posted friendly name, and its PluginTypeId is what both
            // paths store on the field type.
            SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType = EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemByFriendlyName(pluginName);

            // An empty id adds a new field type with a fresh GUID. Otherwise the stored type is
            // checked for a name clash, all its values are overwritten, and SaveUpdate writes them
            // while connected.
            if (String.IsNullOrEmpty(fieldTypeId))
            {
                fieldTypeId = Guid.NewGuid().ToString();
                SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType
                    = new SourceCode.EnvironmentSettings.Client.EnvironmentFieldType(fieldTypeId, pluginType.PluginTypeId, fieldTypeName, fieldTypeNamespace, fieldTypeAssemblyInfo, fieldTypeDesc, addedByDefault);
                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.EnvironmentFieldTypes.Add(fieldType);
                EnvironmentSettingsManager.Disconnect();
            }
            else
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType = EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemById(fieldTypeId);

                // Checked against the new name before the edits below, so a clash leaves the
                // stored field type unchanged.
                if (fieldType.IsDuplicateEnvironmentFieldType(fieldTypeName, fieldTypeId))
                    throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicateFieldType").ToString());

                fieldType.FieldName = fieldTypeName;
                fieldType.FieldTypeDescription = fieldTypeDesc;
                fieldType.FieldType = fieldTypeNamespace;
                fieldType.PluginTypeId = pluginType.PluginTypeId;
                fieldType.AddedByDefault = addedByDefault;
                fieldType.FieldAssembly = fieldTypeAssemblyInfo;
                fieldType.FieldTypeId = fieldTypeId;
                EnvironmentSettingsManager.ConnectToServer();
                fieldType.SaveUpdate();
                EnvironmentSettingsManager.Disconnect();
            }

            GetFieldTypeData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    private void DeleteFieldType()
    {
        try
        {
            String fieldTypeId = Request.Form["FieldTypeId"].ToString();

            // An empty id skips removal; the field type grid is returned either way.
            if (!String.IsNullOrEmpty(fieldTypeId))
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType = EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemById(fieldTypeId);

                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.EnvironmentFieldTypes.Remove(fieldType);
                EnvironmentSettingsManager.Disconnect();
            }

            GetFieldTypeData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    private void GetFieldTypesData()
    {
        try
        {
            StringBuilder sb = new StringBuilder();

            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType in EnvironmentSettingsManager.EnvironmentFieldTypes)
            {
                // Builds the same ';'-joined list as GetPluginNamesData, from field type names,
                // for example 'Text;Number'. An empty collection writes an empty string.
                if (String.IsNullOrEmpty(sb.ToString()))
                {
                    sb.Append(fieldType.FieldName);
                }
                else
                {
                    sb.Append(";" + fieldType.FieldName);
                }
            }

            Response.Write(sb.ToString());
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    #endregion
    #region Template
    private void GetTemplateData(bool generateDefaultName)
    {
        DataTable templateTable = GenerateTemplateDataTable();
        string defaultName = String.Empty;
        // Connects as the requesting user, runs InitializeSettingsManager and disconnects before
        // the templates are read. This way the listing follows any change this request just made.
        ConnectAsCurrentUser();
        EnvironmentSettingsManager.InitializeSettingsManager();
        EnvironmentSettingsManager.Disconnect();

        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template in EnvironmentSettingsManager.EnvironmentTemplates)
        {
            AddTemplateToDataTable(ref templateTable, template);

            // When several templates are marked default, the last one in collection order supplies
            // defaultName.
            if (template.IsDefaultTemplate)
            {
                defaultName = template.TemplateName;
            }
        }

        string html = GenerateDataSet(templateTable, new DataGridItemEventHandler(TemplateDataGrid_ItemDataBound), "tbTemplates", Unit.Percentage(100));

        // Only DeleteTemplate asks for this. After a default template was removed, a hidden div
        // with id DefaultTemplate is appended after the grid, holding the default name found now,
        // or empty text when none is marked.
        if (generateDefaultName)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl domain
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            domain.TagName = "div";
            domain.Attributes.Add("id", ("DefaultTemplate"));
            domain.Style.Add("display", "none");
            domain.InnerText = defaultName;

            StringWriter sw = new StringWriter();
            HtmlTextWriter htmlWrite = new HtmlTextWriter(sw);
            domain.RenderControl(htmlWrite);

            html += sw.ToString();
        }

        Response.Write(html);
    }

    private DataTable GenerateTemplateDataTable()
    {
        DataTable templateTable = new DataTable();
        // Column order is Selected, name, description, default flag and id, which the template
        // grid callback indexes; the id column is hidden.
        templateTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        templateTable.Columns.Add("Name");
        templateTable.Columns.Add("Description");
        templateTable.Columns.Add("Default");
        templateTable.Columns.Add("Id");

        return templateTable;
    }

    private void AddTemplateToDataTable(ref DataTable dtTemplates, SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template)
    {
        DataRow templateRow = dtTemplates.NewRow();

        templateRow[0] = false;
        templateRow[1] = template.TemplateName;
        templateRow[2] = template.TemplateDescription;
        templateRow[3] = template.IsDefaultTemplate;
        templateRow[4] = template.TemplateId;

        dtTemplates.Rows.Add(templateRow);
    }

    private void TemplateDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrSelected").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            // Visible widths total 100 percent (10+20+60+10); the id column is hidden with zero
            // width.
            items.Cells[0].Width = Unit.Percentage(10);

            items.Cells[1].Text = GetGlobalResourceObject("Management", "hdrName").ToString();
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(20);

            items.Cells[2].Text = GetGlobalResourceObject("Management", "hdrDescription").ToString();
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Width = Unit.Percentage(60);

            items.Cells[3].Text = GetGlobalResourceObject("Management", "hdrDefault").ToString();
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Width = Unit.Percentage(10);

            items.Cells[4].Text = "Id";
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Width = new Unit(0);
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            string radioButton = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl templateName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            templateName.TagName = "div";
            templateName.Attributes.Add("id", ("templateName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            items.Cells[1].Controls.Add(templateName);
            templateName.InnerText = items.Cells[1].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl templateDescription
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            templateDescription.TagName = "div";
            templateDescription.Attributes.Add("id", ("templateDescription_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(templateDescription);
            templateDescription.InnerText = items.Cells[2].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl templateDefault
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            templateDefault.TagName = "div";
            templateDefault.Attributes.Add("id", ("templateDefault_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(templateDefault);
            templateDefault.InnerText = items.Cells[3].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl templateId
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            templateId.TagName = "div";
            templateId.Attributes.Add("id", ("templateId_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(templateId);
            templateId.InnerText = items.Cells[4].Text.Replace("&nbsp;", String.Empty);
            // The template id stays in the row but is hidden, so script can read it from
            // templateId_<n> when a row is chosen.
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");

            _gridCounter++;
        }
    }

    private void AddEditTemplate()
    {
        try
        {
            string templateName = Request.Form["TemplateName"].ToString();
            string templateDesc = Request.Form["TemplateDesc"].ToString();
            string templateId = Request.Form["TemplateId"].ToString();
            // IsDefault must be 'true' or 'false'; anything else throws before any change is made.
            // All four form fields must be present, because ToString on a missing one throws.
            bool isDefault = Boolean.Parse(Request.Form["IsDefault"].ToString());

            if (String.IsNullOrEmpty(templateId))
            {
                // A new template gets a fresh GUID and is added inside a
                // ConnectAsCurrentUser/Disconnect pair. The add therefore runs under the
                // requesting Windows user unless Forms authentication is configured.
                templateId = Guid.NewGuid().ToString();
                SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                    new SourceCode.EnvironmentSettings.Client.EnvironmentTemplate(templateId, templateName, templateDesc);

                if (template != null)
                {
                    template.IsDefaultTemplate = isDefault;
                    ConnectAsCurrentUser();
                    EnvironmentSettingsManager.EnvironmentTemplates.Add(template);
                    EnvironmentSettingsManager.Disconnect();
                }
            }
            else
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template = EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

                if (template != null)
                {
                    // The clash check uses the new name and this id before any property changes,
                    // so a duplicate throws and the template keeps its old values.
                    if (template.IsDuplicateEnvironmentTemplate(templateName, templateId))
                        throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicateEnvironmentTemplate").ToString());

                    template.TemplateName = templateName;
                    template.TemplateDescription = templateDesc;
                    template.IsDefaultTemplate = isDefault;
                }

                ConnectAsCurrentUser();
                template.SaveUpdate();
                EnvironmentSettingsManager.Disconnect();
            }


            // Answers with the template grid, without the DefaultTemplate marker.
            GetTemplateData(false);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    private void DeleteTemplate()
    {
        try
        {
            string templateId = Request.Form["TemplateId"].ToString();
            bool checkForDefault = false;

            if (!String.IsNullOrEmpty(templateId))
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                            EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

                if (template != null)
                {
                    ConnectAsCurrentUser();
                    EnvironmentSettingsManager.EnvironmentTemplates.Remove(template);
                    EnvironmentSettingsManager.Disconnect();

                    // The default flag is read from the removed object. A removed default template
                    // makes GetTemplateData append the DefaultTemplate marker, so the client
                    // learns the new default.
                    if (template.IsDefaultTemplate)
                    {
                        checkForDefault = true;
                    }
                }
            }

            GetTemplateData(checkForDefault);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    #endregion
    #region Field
    private void GetFieldData()
    {
        // Both ids must be posted, even if empty, because ToString on a missing field throws.
        string templateId = Request.Form["TemplateId"].ToString();
        string environmentId = Request.Form["EnvironmentId"].ToString();
        // A missing environment id marks a template request. TemplateContainer must keep this
        // value until the grid is rendered, because the table builder, the row adder and the grid
        // callback each decide from it whether the Value column exists.
        TemplateContainer = String.IsNullOrEmpty(environmentId);
        DataTable fieldTable = GenerateFieldDataTable();

        if (TemplateContainer)
        {
            SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                                    EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

            if (template != null)
            {
                // Fields are loaded into the template's own collection while connected, then read
                // after disconnecting.
                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.GetTemplateFields(template);
                EnvironmentSettingsManager.Disconnect();

                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in template.TemplateFields)
                {
                    // The type column shows the name of the field type found by the field's type
                    // id.
                    string fieldType = EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemById(field.FieldTypeId).FieldName;
                    AddFieldToDataTable(ref fieldTable, field, fieldType);
                }
            }
        }
        else
        {
            // Environments are found by id across all templates, so the request does not need the
            // owning template's id.
            SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                                    EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

            if (environment != null)
            {
                EnvironmentSettingsManager.ConnectToServer();
                EnvironmentSettingsManager.GetEnvironmentFields(environment);
                EnvironmentSettingsManager.Disconnect();

                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in environment.EnvironmentFields)
                {
                    string fieldType = EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemById(field.FieldTypeId).FieldName;
                    AddFieldToDataTable(ref fieldTable, field, fieldType);
                }
            }
        }

        string html = GenerateDataSet(fieldTable, new DataGridItemEventHandler(FieldDataGrid_ItemDataBound), "tbFields", Unit.Percentage(100));
        Response.Write(html);
    }

    private DataTable GenerateFieldDataTable()
    {
        DataTable fieldTable = new DataTable();
        fieldTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        fieldTable.Columns.Add("Name");
        fieldTable.Columns.Add("Description");
        fieldTable.Columns.Add("Default");
        fieldTable.Columns.Add("Type");

        // Value is inserted before Id only for environments, so Id is column 5 for templates and
        // column 6 for environments. AddFieldToDataTable and FieldDataGrid_ItemDataBound compute
        // the same index from TemplateContainer.
        if (!TemplateContainer)
        {
            fieldTable.Columns.Add("Value");
        }

        fieldTable.Columns.Add("Id");

        return fieldTable;
    }
    private void AddFieldToDataTable(ref DataTable dtFields, SourceCode.EnvironmentSettings.Client.EnvironmentField field, string FieldType)
    {
        DataRow fieldRow = dtFields.NewRow();

        fieldRow[0] = false;
        fieldRow[1] = field.FieldName;
        fieldRow[2] = field.FieldDescription;
        // IsDefaultField lands in a string column and displays as True or False.
        fieldRow[3] = field.IsDefaultField;
        fieldRow[4] = FieldType;
        // columnCount ends at the Id column: 5 for a template, or 6 for an environment after the
        // extra Value column.
        int columnCount = 5;

        if (!TemplateContainer)
        {
            fieldRow[5] = field.Value;
            columnCount++;
        }

        fieldRow[columnCount] = field.FieldId;

        dtFields.Rows.Add(fieldRow);
    }

    private void FieldDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = "Selected";
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Width = Unit.Percentage(10);

            items.Cells[1].Text = "Name";
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(20);

            items.Cells[2].Text = "Description";
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            // The Value column takes 20 percent from the description, so both layouts total 100:
            // 10+20+40+10+20 for templates and 10+20+20+10+20+20 for environments.
            if (!TemplateContainer)
            {
                items.Cells[2].Width = Unit.Percentage(20);
            }
            else
            {
                items.Cells[2].Width = Unit.Percentage(40);
            }

            items.Cells[3].Text = "Default";
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Width = Unit.Percentage(10);

            items.Cells[4].Text = "Field Type";
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Width = Unit.Percentage(20);

            int columnCount = 5;

            if (!TemplateContainer)
            {
                items.Cells[5].Text = "Value";
                items.Cells[5].Font.Bold = false;
                items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                items.Cells[5].Width = Unit.Percentage(20);
                columnCount++;
            }

            // The header's id cell uses the same computed index as the data rows and is hidden.
            items.Cells[columnCount].Text = "Id";
            items.Cells[columnCount].Font.Bold = false;
            items.Cells[columnCount].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[columnCount].Width = new Unit(0);
            items.Cells[columnCount].Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            string radioButton = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl fieldName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldName.TagName = "div";
            fieldName.Attributes.Add("id", ("fieldName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            items.Cells[1].Controls.Add(fieldName);
            fieldName.InnerText = items.Cells[1].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldDescription
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldDescription.TagName = "div";
            fieldDescription.Attributes.Add("id", ("fieldDescription_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(fieldDescription);
            fieldDescription.InnerText = items.Cells[2].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldDefault
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldDefault.TagName = "div";
            fieldDefault.Attributes.Add("id", ("fieldDefault_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(fieldDefault);
            fieldDefault.InnerText = items.Cells[3].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl fieldType
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldType.TagName = "div";
            fieldType.Attributes.Add("id", ("fieldType_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(fieldType);
            fieldType.InnerText = items.Cells[4].Text.Replace("&nbsp;", String.Empty);
            int columnCount = 5;

            if (!TemplateContainer)
            {
                System.Web.UI.HtmlControls.HtmlGenericControl fieldValue
                    = new System.Web.UI.HtmlControls.HtmlGenericControl();
                fieldValue.TagName = "div";
                fieldValue.Attributes.Add("id", ("fieldValue_" + _gridCounter));
                fieldValue.Style.Add("text-overflow", "ellipsis");
                items.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                items.Cells[5].Wrap = true;
                items.Cells[5].Controls.Add(fieldValue);
                // An empty value ('&nbsp;') shows as nothing. Otherwise a space follows each ';'
                // so list values can wrap, turning 'a;b' into 'a; b'.
                fieldValue.InnerText = (items.Cells[5].Text != "&nbsp;") ? items.Cells[5].Text.Replace(";", "; ") : string.Empty;
                columnCount++;
            }

            System.Web.UI.HtmlControls.HtmlGenericControl fieldId
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldId.TagName = "div";
            fieldId.Attributes.Add("id", ("fieldId_" + _gridCounter));
            items.Cells[columnCount].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[columnCount].Wrap = true;
            items.Cells[columnCount].Controls.Add(fieldId);
            // The id is copied unchanged, and the cell is hidden after its div is added.
            fieldId.InnerText = items.Cells[columnCount].Text;
            items.Cells[columnCount].Style.Add(HtmlTextWriterStyle.Display, "none");

            _gridCounter++;
        }
    }

    internal void AddEditField()
    {
        try
        {
            // Request.Form.ToString() returns the posted fields re-encoded as one query string.
            // SeparteRequestString splits it, and FieldValue is then URL-decoded once here. The
            // FieldValue key must be present, or ToString on the missing entry throws.
            Hashtable htTable = SeparteRequestString(Request.Form.ToString());
            string fieldName = Request.Form["FieldName"].ToString();
            string fieldDesc = Request.Form["FieldDesc"].ToString();
            bool isDefault = Boolean.Parse(Request.Form["IsDefault"].ToString());
            string fieldValue = System.Web.HttpUtility.UrlDecode(htTable["FieldValue"].ToString());
            string fieldId = Request.Form["FieldId"].ToString();

            string fieldType = Request.Form["FieldTypeName"].ToString();
            // These two ids come through Request, which checks the query string before the form,
            // unlike the other values read from Request.Form.
            string templateId = Request["TemplateId"].ToString();
            string environmentId = Request["EnvironmentId"].ToString();
            // The posted type name is matched by friendly name. That field type creates the field
            // object and supplies FieldTypeId on edits.
            SourceCode.EnvironmentSettings.Client.EnvironmentFieldType envType = EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemByFriendlyName(fieldType);

            // An empty id adds a field built by the type: to the template when no environment id
            // is posted, and to that environment otherwise. A filled id edits the stored field in
            // the same container.
            if (String.IsNullOrEmpty(fieldId))
            {
                fieldId = Guid.NewGuid().ToString();
                SourceCode.EnvironmentSettings.Client.EnvironmentField envField =
                    envType.CreateFieldInstance() as SourceCode.EnvironmentSettings.Client.EnvironmentField;
                envField.FieldName = fieldName;
                envField.FieldDescription = fieldDesc;
                envField.Value = fieldValue;
                envField.IsDefaultField = isDefault;

                if (String.IsNullOrEmpty(environmentId))
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                        EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

                    if (template != null)
                    {
                        ConnectAsCurrentUser();
                        // Existing fields are loaded first, so the new field joins the container's
                        // current collection while the connection is open.
                        EnvironmentSettingsManager.GetTemplateFields(template);
                        template.TemplateFields.Add(envField);
                        EnvironmentSettingsManager.Disconnect();
                    }
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                        EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

                    if (environment != null)
                    {
                        ConnectAsCurrentUser();
                        EnvironmentSettingsManager.GetEnvironmentFields(environment);
                        environment.EnvironmentFields.Add(envField);
                        EnvironmentSettingsManager.Disconnect();
                    }
                }

            }
            else
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentField envField =
                    envType.CreateFieldInstance() as SourceCode.EnvironmentSettings.Client.EnvironmentField;

                if (String.IsNullOrEmpty(environmentId))
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                        EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

                    if (template != null)
                    {
                        ConnectAsCurrentUser();
                        EnvironmentSettingsManager.GetTemplateFields(template);
                        SourceCode.EnvironmentSettings.Client.EnvironmentField field = template.TemplateFields.GetItemById(fieldId);

                        // The template clash check runs with the new name before any change; the
                        // environment check below also receives the environment.
                        if (field.IsDuplicateTemplateEnvironmentField(fieldName, fieldId))
                            throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicateTemplateEnvironmentField").ToString());

                        field.FieldName = fieldName;
                        field.FieldDescription = fieldDesc;
                        field.Value = fieldValue;
                        field.IsDefaultField = isDefault;
                        field.FieldTypeId = envType.FieldTypeId;
                        // SaveUpdate runs before Disconnect, while the connection made by
                        // ConnectAsCurrentUser is still open.
                        field.SaveUpdate();
                        EnvironmentSettingsManager.Disconnect();
                    }
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                        EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

                    if (environment != null)
                    {
                        ConnectAsCurrentUser();
                        EnvironmentSettingsManager.GetEnvironmentFields(environment);
                        SourceCode.EnvironmentSettings.Client.EnvironmentField field = environment.EnvironmentFields.GetItemById(fieldId);

                        if (field.IsDuplicateEnvironmentField(fieldName, fieldId, environment))
                            throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicateEnvironmentField").ToString());

                        field.FieldName = fieldName;
                        field.FieldDescription = fieldDesc;
                        field.Value = fieldValue;
                        field.IsDefaultField = isDefault;
                        field.FieldTypeId = envType.FieldTypeId;
                        field.SaveUpdate();
                        EnvironmentSettingsManager.Disconnect();
                    }
                }
            }

            // Answers with the refreshed field grid. GetFieldData reads the ids again and resets
            // TemplateContainer.
            GetFieldData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    /// <summary>
    /// Splits a query-style string into key/value pairs. A piece without '=' is joined back with
    /// '&amp;' onto the value before it, so such a piece extends the previous value instead of
    /// being dropped.
    /// </summary>
    public Hashtable SeparteRequestString(string RequestInput)
    {
        // Anything after the first '?' is dropped before the rest is split on '&'.
        string[] keyHash = RequestInput.Split(new char[] { '?' });
        string[] str = keyHash[0].Split(new char[] { '&' });
        Hashtable ht = new Hashtable();
        string currkey = "";
        string str_val = "";
        for (int i = 0; i < str.Length; i++)
        {
            string[] str1;
            // A piece with '=' starts a new entry keyed by the text before its first '='.
            // Hashtable.Add throws if the same key appears twice.
            if (str[i].Contains("="))
            {
                str1 = str[i].Split(new char[] { '=' });
                ht.Add(str1[0], str1[1]);
            }
            else if (i > 0)
            {
                // Worked example for 'a=1&b=x&y&z'. 'y' joins 'b=x' into 'b=x&y'; its key b is
                // found, so b becomes 'x&y' and str_val keeps that value. Then 'z' joins str_val
                // into 'x&y&z', which has no known key, so it replaces the value under currkey b.
                // The result is a=1 and b=x&y&z.
                if (str_val == "")
                {
                    str[i - 1] = str[i - 1] + "&" + str[i];
                }
                else
                {
                    str[i - 1] = str_val + "&" + str[i];
                }
                str1 = str[i - 1].Split(new char[] { '=' });
                if (ht.ContainsKey(str1[0]))
                {
                    currkey = str1[0].ToString();
                    str_val = str1[1];
                    ht.Remove(str1[0]);
                    ht.Add(str1[0], str1[1]);
                }
                else
                {
                    str_val = str[i - 1];
                    ht.Remove(currkey);
                    ht.Add(currkey, str[i - 1]);
                }
            }
        }
        return ht;
    }
    private void DeleteField()
    {
        try
        {
            String fieldId = Request.Form["FieldId"].ToString();
            String templateId = Request["TemplateId"].ToString();
            String environmentId = Request["EnvironmentId"].ToString();

            // An empty field id skips removal; the field grid is returned either way.
            if (!String.IsNullOrEmpty(fieldId))
            {
                if (String.IsNullOrEmpty(environmentId))
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                        EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

                    if (template != null)
                    {
                        ConnectAsCurrentUser();
                        // Fields are loaded before the lookup so the id can be found in the
                        // template's current list. Removal happens inside the connection.
                        EnvironmentSettingsManager.GetTemplateFields(template);
                        SourceCode.EnvironmentSettings.Client.EnvironmentField field = template.TemplateFields.GetItemById(fieldId);
                        template.TemplateFields.Remove(field);
                        EnvironmentSettingsManager.Disconnect();
                    }
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                        EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

                    if (environment != null)
                    {
                        ConnectAsCurrentUser();
                        EnvironmentSettingsManager.GetEnvironmentFields(environment);
                        SourceCode.EnvironmentSettings.Client.EnvironmentField field = environment.EnvironmentFields.GetItemById(fieldId);
                        environment.EnvironmentFields.Remove(field);
                        EnvironmentSettingsManager.Disconnect();
                    }
                }

            }

            GetFieldData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    #endregion
    #region Environment

    private void GetEnvironmentData(bool generateDefaultName)
    {
        // TemplateId must be posted. Only that template's environments are listed, and an unknown
        // id gives an empty grid.
        string templateId = Request.Form["TemplateId"].ToString();
        string defaultName = String.Empty;
        DataTable environmentTable = GenerateEnvironmentDataTable();
        // Runs InitializeSettingsManager over a current-user connection before reading, as
        // GetTemplateData does, so changes made earlier in this request are listed.
        ConnectAsCurrentUser();
        EnvironmentSettingsManager.InitializeSettingsManager();
        EnvironmentSettingsManager.Disconnect();
        SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template = EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);

        if (template != null)
        {
            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment in template.Environments)
            {
                AddEnvironmentToDataTable(ref environmentTable, environment);

                // When several environments are marked default, the last one in collection order
                // supplies defaultName.
                if (environment.IsDefaultEnvironment)
                {
                    defaultName = environment.EnvironmentName;
                }
            }
        }

        string html = GenerateDataSet(environmentTable, new DataGridItemEventHandler(EnvironmentDataGrid_ItemDataBound), "tbEnvironments", Unit.Percentage(100));

        // Only DeleteEnvironment asks for this. A hidden div with id DefaultEnvironment, holding
        // the current default name or empty text, is appended after the grid.
        if (generateDefaultName)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl domain
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            domain.TagName = "div";
            domain.Attributes.Add("id", ("DefaultEnvironment"));
            domain.Style.Add("display", "none");
            domain.InnerText = defaultName;

            StringWriter sw = new StringWriter();
            HtmlTextWriter htmlWrite = new HtmlTextWriter(sw);
            domain.RenderControl(htmlWrite);

            html += sw.ToString();
        }

        Response.Write(html);
    }

    private DataTable GenerateEnvironmentDataTable()
    {
        DataTable environmentTable = new DataTable();
        environmentTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        environmentTable.Columns.Add("Name");
        environmentTable.Columns.Add("Description");
        environmentTable.Columns.Add("Default");
        // Column order matches the template table (Selected, name, description, default, id),
        // which the environment grid callback indexes.
        environmentTable.Columns.Add("Id");

        return environmentTable;
    }

    private void AddEnvironmentToDataTable(ref DataTable dtEnvironments, SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment)
    {
        DataRow environmentRow = dtEnvironments.NewRow();

        environmentRow[0] = false;
        environmentRow[1] = environment.EnvironmentName;
        environmentRow[2] = environment.EnvironmentDescription;
        environmentRow[3] = environment.IsDefaultEnvironment;
        environmentRow[4] = environment.EnvironmentId;

        dtEnvironments.Rows.Add(environmentRow);
    }

    private void EnvironmentDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = "Selected";
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            // Visible widths total 100 percent (10+20+60+10); the id cell is hidden.
            items.Cells[0].Width = Unit.Percentage(10);

            items.Cells[1].Text = "Name";
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Width = Unit.Percentage(20);

            items.Cells[2].Text = "Description";
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Width = Unit.Percentage(60);

            items.Cells[3].Text = "Default";
            items.Cells[3].Font.Bold = false;
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Width = Unit.Percentage(10);

            items.Cells[4].Text = "Id";
            items.Cells[4].Font.Bold = false;
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Width = new Unit(0);
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            string radioButton = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" " +
                "onclick=\"javascript:EnableButtons(this);\" />";

            items.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[0].Text = radioButton;

            System.Web.UI.HtmlControls.HtmlGenericControl environmentName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            environmentName.TagName = "div";
            environmentName.Attributes.Add("id", ("environmentName_" + _gridCounter));
            items.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[1].Wrap = true;
            items.Cells[1].Controls.Add(environmentName);
            environmentName.InnerText = items.Cells[1].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl environmentDescription
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            environmentDescription.TagName = "div";
            environmentDescription.Attributes.Add("id", ("environmentDescription_" + _gridCounter));
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[2].Wrap = true;
            items.Cells[2].Controls.Add(environmentDescription);
            environmentDescription.InnerText = items.Cells[2].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl environmentDefault
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            environmentDefault.TagName = "div";
            environmentDefault.Attributes.Add("id", ("environmentDefault_" + _gridCounter));
            items.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[3].Wrap = true;
            items.Cells[3].Controls.Add(environmentDefault);
            environmentDefault.InnerText = items.Cells[3].Text.Replace("&nbsp;", String.Empty);

            System.Web.UI.HtmlControls.HtmlGenericControl environmentId
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            environmentId.TagName = "div";
            environmentId.Attributes.Add("id", ("environmentId_" + _gridCounter));
            items.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[4].Wrap = true;
            items.Cells[4].Controls.Add(environmentId);
            environmentId.InnerText = items.Cells[4].Text.Replace("&nbsp;", String.Empty);
            items.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");

            _gridCounter++;
        }
    }

    private void AddEditEnvironment()
    {
        try
        {
            string environmentName = Request.Form["EnvironmentName"].ToString();
            string environmentDesc = Request.Form["EnvironmentDesc"].ToString();
            string environmentId = Request.Form["EnvironmentId"].ToString();
            string templateId = Request.Form["TemplateId"].ToString();
            bool isDefault = Boolean.Parse(Request.Form["IsDefault"].ToString());

            if (String.IsNullOrEmpty(environmentId))
            {
                // A new environment gets a fresh GUID and is added to the posted template inside a
                // current-user connection. A template id that finds nothing skips the add, but the
                // mapping copy below still runs.
                environmentId = Guid.NewGuid().ToString();
                SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                    new SourceCode.EnvironmentSettings.Client.EnvironmentInstance(environmentId, environmentName, environmentDesc);
                environment.IsDefaultEnvironment = isDefault;
                SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template = EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(templateId);
                ConnectAsCurrentUser();
                if (template != null) template.Environments.Add(environment);
                EnvironmentSettingsManager.Disconnect();

                // Action names are loaded first because GenerateActionsDataTable builds one
                // Boolean column per action key from them.
                ObjectMappingNames = ManagementServer.GetObjectManagementNames();

                // The template's user mappings are read by template id and saved under the new
                // environment id, and the role mappings likewise, so the environment starts with
                // the template's permissions.
                DataTable newobjectMappingTable = ManagementServer.GetObjectUserMappings(GenerateActionsDataTable(), templateId);
                ManagementServer.SaveObjectUserMappings(newobjectMappingTable, environmentId);

                DataTable objectMappingTable = ManagementServer.GetObjectRoleMappings(GenerateActionsDataTable(), templateId);
                ManagementServer.SaveObjectRoleMappings(objectMappingTable, environmentId);
            }
            else
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                    EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

                // The clash check uses the new name before any property changes, so a duplicate
                // throws and the environment keeps its old values.
                if (environment.IsDuplicateEnvironmentInstance(environmentName, environmentId))
                    throw new Exception(GetGlobalResourceObject("Management", "ex_erroDuplicateEnvironmentInstance").ToString());

                environment.EnvironmentName = environmentName;
                environment.EnvironmentDescription = environmentDesc;
                environment.IsDefaultEnvironment = isDefault;
                ConnectAsCurrentUser();
                environment.SaveUpdate();
                EnvironmentSettingsManager.Disconnect();
            }

            GetEnvironmentData(false);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    private void DeleteEnvironment()
    {
        try
        {
            string environmentId = Request.Form["EnvironmentId"].ToString();
            bool checkForDefault = false;

            if (!String.IsNullOrEmpty(environmentId))
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment =
                            EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(environmentId);

                // The default flag is read before removal. The environment is removed through its
                // own template's collection, so no template id needs to be posted.
                if (environment.IsDefaultEnvironment)
                {
                    checkForDefault = true;
                }
                ConnectAsCurrentUser();
                environment.EnvironmentTemplate.Environments.Remove(environment);
                EnvironmentSettingsManager.Disconnect();
            }

            GetEnvironmentData(checkForDefault);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }


    #endregion
    #region Action config
    private void ConnectAsCurrentUser()
    {
        System.Security.Principal.WindowsImpersonationContext wic = null;

        try
        {
            // Unless appSettings sets authenticationMode to 'Forms' (in any case), the request's
            // identity is cast to WindowsIdentity and impersonated only for ConnectToServer. A
            // non-Windows identity makes the cast throw before connecting. Under Forms the call
            // runs without impersonation.
            if (string.Compare(System.Configuration.ConfigurationManager.AppSettings["authenticationMode"], "Forms", StringComparison.OrdinalIgnoreCase) != 0)
            {
		    System.Security.Principal.IIdentity user = System.Web.HttpContext.Current.User.Identity;
		    System.Security.Principal.WindowsIdentity wUser = (System.Security.Principal.WindowsIdentity) user;
                wic = wUser.Impersonate();
                EnvironmentSettingsManager.ConnectToServer();
            }
            else
            {
                EnvironmentSettingsManager.ConnectToServer();
            }
        }
        finally
        {
            // Undo runs in finally, so the impersonation ends even when connecting throws, and the
            // handler continues under its own identity.
            if (wic != null)
            {
                wic.Undo();
                wic = null;
            }
        }
    }

    private void GetObjectActionData()
    {
        string objectId = Request.Form["ObjectId"].ToString();
        string s = string.Empty;

        // Only an open management connection produces a grid; otherwise an empty response is
        // written.
        if (ManagementServer.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.Open)
        {
            ObjectMappingNames = ManagementServer.GetObjectManagementNames();

            // The empty actions table is passed to both lookups, and AddActionsToDataTable then
            // replaces it with the merged user and role rows.
            DataTable objectActionsTable = GenerateActionsDataTable();

            DataTable objectMappingTable = ManagementServer.GetObjectUserMappings(objectActionsTable, objectId);

            DataTable objectRoleMappingTable = ManagementServer.GetObjectRoleMappings(objectActionsTable, objectId);

            AddActionsToDataTable(ref objectActionsTable, objectMappingTable, objectRoleMappingTable);

            s = GenerateDataSet(objectActionsTable, new DataGridItemEventHandler(ObjectActionsDataGrid_ItemDataBound), "tbObjectActions", Unit.Percentage(100));
        }

        Response.Write(s);
    }

    private DataTable GenerateActionsDataTable()
    {
        DataTable ActionsTable = new DataTable();

        // Columns are UsersGroups, then one Boolean per action key in dictionary order, then Type;
        // actions A and B give UsersGroups, A, B, Type. The grid callback and
        // AddMappingsToDataTable rely on this order.
        ActionsTable.Columns.Add("UsersGroups");

        foreach (KeyValuePair<string, string> action in ObjectMappingNames)
        {
            ActionsTable.Columns.Add(action.Key, System.Type.GetType("System.Boolean"));
        }
        ActionsTable.Columns.Add("Type", System.Type.GetType("System.String"));
        return ActionsTable;
    }

    private void AddActionsToDataTable(ref DataTable dtObjectActions, DataTable objectMappings, DataTable roleMappings)
    {
        foreach (DataRow dtRow in objectMappings.Rows)
        {
            // Rows from the user lookup are tagged User and rows from the role lookup Group, so
            // both tables need a Type column.
            dtRow["Type"] = "User";
        }

        foreach (DataRow dtRow in roleMappings.Rows)
        {
            dtRow["Type"] = "Group";
        }

        // Changes are accepted before the merge, and the merged user table then replaces the
        // caller's table, whose earlier contents are discarded.
        objectMappings.AcceptChanges();
        roleMappings.AcceptChanges();

        //Merge the current roles with the users
        objectMappings.Merge(roleMappings);
        objectMappings.AcceptChanges();
        dtObjectActions = objectMappings;
    }

    private void ObjectActionsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;
        DataGridItem items = e.Item;

        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = "User Name";
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[0].Width = Unit.Percentage(30);
            int cellCount = 1;

            // The 65 percent left after the 30 percent name column and the 5 percent Type column
            // is split evenly and floored. Three actions get 21 percent each, 63 in total. With no
            // actions, decimal.Divide throws DivideByZeroException.
            int actionWidth = Convert.ToInt16(Math.Floor(
            decimal.Divide(new decimal(65), ObjectMappingNames.Count)));

            foreach (KeyValuePair<string, string> action in ObjectMappingNames)
            {
                items.Cells[cellCount].Text = action.Value;
                items.Cells[cellCount].Font.Bold = false;
                items.Cells[cellCount].HorizontalAlign = HorizontalAlign.Left;
                items.Cells[cellCount].Width = Unit.Percentage(actionWidth);
                cellCount++;
            }
            items.Cells[cellCount].Text = "Type";
            items.Cells[cellCount].Font.Bold = false;
            items.Cells[cellCount].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[cellCount].Width = Unit.Percentage(5);
        }

        //Check to see if the current row is a datarow
        else if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // Data rows only. The header is handled above, so here the two branches are exclusive,
            // unlike in the other callbacks.
            System.Web.UI.HtmlControls.HtmlGenericControl userName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            userName.TagName = "div";
            userName.Attributes.Add("id", ("userName_" + _gridCounter));
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[0].Wrap = true;
            items.Cells[0].Controls.Add(userName);
            userName.InnerText = items.Cells[0].Text;

            int cellCount = 1;

            foreach (KeyValuePair<string, string> action in ObjectMappingNames)
            {
                System.Web.UI.HtmlControls.HtmlInputCheckBox objectAction = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
                // Each action cell gets a checkbox with id chk_<actionKey>_<row>, such as chk_A_0,
                // checked from the bound Boolean text. A null value renders as '&nbsp;' and leaves
                // it unchecked; the checkbox replaces the text when rendered.
                objectAction.Attributes.Add("id", "chk_" + action.Key + "_" + _gridCounter);
                items.Cells[cellCount].Controls.Add(objectAction);
                items.Cells[cellCount].HorizontalAlign = HorizontalAlign.Left;
                if (!String.Equals(items.Cells[cellCount].Text, "&nbsp;", StringComparison.InvariantCultureIgnoreCase))
                {
                    objectAction.Checked = bool.Parse(items.Cells[cellCount].Text);
                }
                cellCount++;
            }

            System.Web.UI.HtmlControls.HtmlGenericControl fieldType
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            fieldType.TagName = "div";
            fieldType.Attributes.Add("id", ("fieldType_" + _gridCounter));
            items.Cells[cellCount].HorizontalAlign = HorizontalAlign.Left;
            items.Cells[cellCount].Wrap = true;
            items.Cells[cellCount].Controls.Add(fieldType);
            // Type shows User or Group in a div named fieldType_<n>, the same prefix the field
            // grid uses.
            fieldType.InnerText = items.Cells[cellCount].Text;
            _gridCounter++;
        }
    }

    private void AddSOUMData()
    {
        string outputString = string.Empty;

        try
        {
            string s = string.Empty;
            DataTable dtObjectActions = null;
            _actions = GetActionsFromQueryString(null, null);
            ObjectMappingNames = ManagementServer.GetObjectManagementNames();

            if (ManagementServer.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.Open)
            {
                dtObjectActions = GenerateActionsDataTable();

                string[] curList = Request.Form["CurUserList"].Split(";".ToCharArray());
                string[] userList = Request.Form["UserList"].Split(":".ToCharArray());

                if (curList.Length != 0)
                {
                    AddExistingUsersToTable(ref dtObjectActions, curList, true);
                }

                if (userList.Length != 0)
                {
                    AddSelectedUsersToTable(ref dtObjectActions, userList);
                }

                s = GenerateDataSet(dtObjectActions, new DataGridItemEventHandler(ObjectActionsDataGrid_ItemDataBound), "tbObjectActions", Unit.Percentage(100));
            }

            Response.Write(s);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    private void GetInitialUserGroupPermissions()
    {
        // Starts from the object's saved user and role mappings, then adds each posted user or
        // group that is not listed yet with its permissions off, and answers with the actions
        // grid.
        string uId = Request.Form["ObjectId"].ToString();
        DataTable dtObjectActions = null;
        string s = string.Empty;

        if (ManagementServer.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.Open)
        {
            ObjectMappingNames = ManagementServer.GetObjectManagementNames();
            dtObjectActions = GenerateActionsDataTable();

            DataTable objectMappingTable = ManagementServer.GetObjectUserMappings(dtObjectActions, uId);

            DataTable objectRoleMappingTable = ManagementServer.GetObjectRoleMappings(dtObjectActions, uId);

            AddActionsToDataTable(ref dtObjectActions, objectMappingTable, objectRoleMappingTable);
        }

        // UserList entries are separated by '☺', and each entry is 'name;type'. The loop stops
        // before the last piece, which is expected to be empty after a trailing '☺':
        // 'ann;User☺Ops;Group☺' yields two entries.
        string[] userList = Request.Form["UserList"].Split("☺".ToCharArray());

        bool isUnique = false;

        for (int i = 0; i < userList.Length - 1; i++)
        {
            string[] userVal = userList[i].Split(";".ToCharArray());
            DataRow[] foundRows;
            // Single quotes are doubled for the Select filter, so O'Neil is searched as 'O''Neil'.
            foundRows = dtObjectActions.Select("UsersGroups='" + userVal[0].ToString().Replace("'", "''") + "'");
            if (foundRows.Length != 0)
                isUnique = true;

            //We are checking for the adding users only
            if (isUnique == false)
            {
                DataRow dRow;

                dRow = dtObjectActions.NewRow();

                dRow["UsersGroups"] = userVal[0];
                // Only these two named action columns are set, so they must be among the loaded
                // action keys or the indexer throws. Other action columns stay null and render
                // unchecked.
                dRow["ObjectAction_ReadOnly"] = false;
                dRow["ObjectAction_Modify"] = false;
                dRow["Type"] = userVal[1];

                dtObjectActions.Rows.Add(dRow);
            }
            isUnique = false;
        }

        s = GenerateDataSet(dtObjectActions, new DataGridItemEventHandler(ObjectActionsDataGrid_ItemDataBound), "tbObjectActions", Unit.Percentage(100));

        Response.Write(s);
    }

    private Dictionary<string, string> GetActionsFromQueryString(string[] keys, string[] values)
    {
        Dictionary<string, string> actions = null;
        string[] actionKeys = null;
        string[] actionVals = null;

        if (keys == null)
        {
            actionKeys = Request.Form["ActionKeys"].Split(";".ToCharArray());
            actionVals = Request.Form["ActionValues"].Split(";".ToCharArray());
        }
        else
        {
            actionKeys = keys;
            actionVals = values;
        }

        actions = new Dictionary<string, string>();

        // Keys and values pair by position, and the last piece is skipped, so each list ends with
        // ';': 'a;b;' with '1;2;' gives a=1 and b=2. A repeated key makes Dictionary.Add throw.
        for (int i = 0; i < actionKeys.Length - 1; i++)
        {
            actions.Add(actionKeys[i], actionVals[i]);
        }

        return actions;
    }

    private string ShowExistingUsers(bool includeFieldType)
    {
        string s = "";

        DataTable dtActionUserList = null;

        dtActionUserList = GenerateExistingUsersDataTable(includeFieldType);

        // UsersList is ';'-separated; AddExistingUsersToTable splits each entry further on '☺'.
        string[] existingUsers = Request.Form["UsersList"].Split(";".ToCharArray());
        if (existingUsers.Length != 0)
        {
            if (includeFieldType)
            {
                AddExistingUsersToTable(ref dtActionUserList, existingUsers, false);
            }
            else
            {
                AddExistingSecUsersToTable(ref dtActionUserList, existingUsers, false);
            }

        }
        string grid = string.Empty;
        if (includeFieldType)
        {
            grid = GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(usersDataGrid_ItemDataBound), "tbExistingUsers", Unit.Percentage(100));
        }
        else
        {
            grid = GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(secusersDataGrid_ItemDataBound), "tbExistingSecUsers", Unit.Percentage(100));
        }
        s = grid;
        return s;
    }

    private DataTable GenerateExistingUsersDataTable(bool includeFieldType)
    {
        DataTable ActionUserTable = new DataTable();
        // Columns are UsersGroups, then a Boolean Selected, then Type when requested. The users
        // grid callbacks read cells 0 to 2 in this order.
        ActionUserTable.Columns.Add("UsersGroups");
        ActionUserTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        if (includeFieldType)
        {
            ActionUserTable.Columns.Add("Type", System.Type.GetType("System.String"));
        }

        return ActionUserTable;
    }

    private void AddExistingUsersToTable(ref DataTable dtActionUserList, string[] existingUsers, bool all)
    {
        bool isPresent = false;

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] userVal = existingUsers[i].Split("☺".ToCharArray());

            // Entries with an empty name, such as the one after a trailing ';', are skipped.
            if (!String.IsNullOrEmpty(userVal[0]))
            {
                // A name already in the table is skipped, so the first occurrence wins. Quotes are
                // doubled for the filter.
                DataRow[] foundRows = dtActionUserList.Select("UsersGroups='" + userVal[0].ToString().Replace("'", "''") + "'");
                if (foundRows.Length != 0)
                    isPresent = true;

                if (!isPresent)
                {
                    DataRow dRow = dtActionUserList.NewRow();
                    dRow[0] = userVal[0];
                    // With more than two parts the last part is the type, and with all false
                    // Selected is forced off. 'ann☺true☺User' gives ann, False, User, and the
                    // two-part 'ann☺User' gives the same row.
                    if (userVal.Length > 2)
                    {
                        if (all)
                        {
                            for (int j = 1; j < dtActionUserList.Columns.Count - 1; j++)
                            {
                                dRow[j] = bool.Parse(userVal[j]);
                            }
                        }
                        else
                        {
                            dRow[1] = false;
                        }

                        dRow[dtActionUserList.Columns.Count - 1] = userVal[userVal.Length - 1];
                    }
                    else
                    {
                        dRow[0] = userVal[0];
                        dRow[1] = false;
                        dRow[2] = userVal[1];
                    }

                    dtActionUserList.Rows.Add(dRow);
                }
                isPresent = false;
            }
        }
    }

    private void AddExistingSecUsersToTable(ref DataTable dtUserList, string[] existingUsers, bool all)
    {
        bool isPresent = false;

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] userVal = existingUsers[i].Split("☺".ToCharArray());

            if (!String.IsNullOrEmpty(userVal[0]))
            {
                DataRow[] foundRows = dtUserList.Select("UsersGroups='" + userVal[0].ToString().Replace("'", "''") + "'");
                if (foundRows.Length != 0)
                    isPresent = true;

                if (!isPresent)
                {
                    DataRow dRow = dtUserList.NewRow();
                    dRow[0] = userVal[0];
                    if (userVal.Length > 2)
                    {
                        if (all)
                        {
                            for (int j = 1; j < dtUserList.Columns.Count - 1; j++)
                            {
                                dRow[j] = bool.Parse(userVal[j]);
                            }
                        }
                        else
                        {
                            dRow[1] = false;
                        }

                    }
                    else
                    {
                        dRow[0] = userVal[0];
                        dRow[1] = false;
                    }

                    dtUserList.Rows.Add(dRow);
                }
                isPresent = false;
            }
        }
    }

    private void AddSelectedUsersToTable(ref DataTable dtActionUserList, string[] selectedUsers)
    {
        for (int i = 0; i < selectedUsers.Length - 1; i++)
        {
            bool present = false;
            string[] userVal = selectedUsers[i].Split(";".ToCharArray());
            string fType = string.Empty;

            if (userVal == null)
            {
                userVal = selectedUsers[i].Split(":".ToCharArray());
                fType = userVal[userVal.Length - 1];
            }
            else
            {
                fType = userVal[1];
            }

            DataRow[] foundRows;

            foundRows = dtActionUserList.Select("UsersGroups='" + userVal[0].ToString().Replace("'", "''") + "'");
            if (foundRows.Length != 0)
                present = true;

            if (!present)
            {
                DataRow dRow;
                dRow = dtActionUserList.NewRow();
                dRow[0] = userVal[0];

                dRow[dtActionUserList.Columns.Count - 1] = fType;

                dtActionUserList.Rows.Add(dRow);
            }
            present = false;
        }
    }
    private void usersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;

        DataGridItem items = e.Item;
        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrUserGroup").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            items.Cells[1].Text = "";
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[1].Width = Unit.Pixel(1);

            items.Cells[2].Text = GetGlobalResourceObject("Management", "hdrType").ToString();
            items.Cells[2].Font.Bold = false;
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The row id row_<n> and the ids userNameExist_<n>, chkSelectedExist_<n> and
            // TypeExist_<n> share one number, so script can take a row's checkbox together with
            // its name and type.
            items.ID = "row_" + _gridCounter;

            System.Web.UI.HtmlControls.HtmlGenericControl userName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            userName.TagName = "div";
            userName.Attributes.Add("id", ("userNameExist_" + _gridCounter));
            items.Cells[0].Controls.Add(userName);
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            userName.InnerText = items.Cells[0].Text;

            System.Web.UI.HtmlControls.HtmlInputCheckBox selected = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            selected.Attributes.Add("id", "chkSelectedExist_" + _gridCounter);
            selected.Style.Add(HtmlTextWriterStyle.Width, "1px");
            items.Cells[1].Controls.Add(selected);
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[1].Width = Unit.Pixel(0);
            // Selected comes from a Boolean column and renders as 'True' or 'False', which
            // bool.Parse accepts.
            selected.Checked = bool.Parse(items.Cells[1].Text);

            System.Web.UI.HtmlControls.HtmlGenericControl userType
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            userType.TagName = "div";
            userType.Attributes.Add("id", ("TypeExist_" + _gridCounter));
            items.Cells[2].Controls.Add(userType);
            items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            userType.InnerText = items.Cells[2].Text;

            _gridCounter++;
        }
    }

    private void secusersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;

        DataGridItem items = e.Item;
        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrUserGroup").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            items.Cells[1].Text = "";
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[1].Width = Unit.Pixel(0);
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            items.ID = "row_" + _gridCounter;

            System.Web.UI.HtmlControls.HtmlGenericControl userName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            userName.TagName = "div";
            userName.Attributes.Add("id", ("userNameExist_" + _gridCounter));
            items.Cells[0].Controls.Add(userName);
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            userName.InnerText = items.Cells[0].Text;

            System.Web.UI.HtmlControls.HtmlInputCheckBox selected = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            selected.Attributes.Add("id", "chkSelectedExist_" + _gridCounter);
            selected.Style.Add(HtmlTextWriterStyle.Width, "0px");
            items.Cells[1].Controls.Add(selected);
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            items.Cells[1].Width = Unit.Pixel(0);
            selected.Checked = bool.Parse(items.Cells[1].Text);

            _gridCounter++;
        }
    }

    private IUserCollection FindSOUMUsers(string group, string name, string desc, string email, string manager)
    {
        Dictionary<string, object> soumProps = new Dictionary<string, object>();
        // Empty name and email become null in the property bag passed to the search. Description,
        // manager and SIP account are always null.
        if (string.IsNullOrEmpty(email))
        {
            email = null;
        }
        if (string.IsNullOrEmpty(name))
        {
            name = null;
        }
        soumProps.Add("Name", name);
        soumProps.Add("Email", email);
        soumProps.Add("Description", (object)null);
        soumProps.Add("Manager", (object)null);
        soumProps.Add("SipAccount", (object)null);

        // authenticationMode is compared case-sensitively here, unlike in ConnectAsCurrentUser.
        if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        } 
        // The search is scoped to the label without its colon, so 'ABC:' searches label 'ABC'.
        IUserCollection userResults = UsrSvr.FindUsers(null, soumProps, SecurityLabel.Replace(":", ""));

        return userResults;
    }

    private IGroupCollection FindSOUMGroups(string groupname, string user, string desc)
    {
        Dictionary<string, object> soumProps = new Dictionary<string, object>();
        // The group name goes in as posted, even when empty; description is always null.
        soumProps.Add("Name", groupname);
        soumProps.Add("Description", (object)null);

        if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        } 

        IGroupCollection groupResults = UsrSvr.FindGroups(null, soumProps, SecurityLabel.Replace(":", "")); 
        
        return groupResults;
    }


    private void SaveObjectMappings()
    {
        // IsTemplate and UID must be posted. IsTemplate decides whether UID is looked up as a
        // template or searched for across all templates' environments.
        bool isTemplate = Boolean.Parse(Request.Form["IsTemplate"].ToString());

        bool isReadOnly = false;
        bool idFound = false;
        string uid = Request.Form["UID"].ToString();

        if (isTemplate)
        {
            SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(uid);

            if (template != null)
            {
                idFound = true;
                isReadOnly = template.ReadOnly;
            }
        }
        else
        {
            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template in EnvironmentSettingsManager.EnvironmentTemplates)
            {
                SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment = template.Environments.GetItemByIdentity(uid);

                if (environment != null)
                {
                    isReadOnly = environment.ReadOnly;
                    idFound = true;
                    break;
                }
            }
        }

        // Saving is refused unless the target was found and is not read-only. The resource message
        // is thrown and reported by Page_Load's catch. '|' evaluates both flags, which gives the
        // same result as '||' for these bools.
        if (!idFound | isReadOnly)
        {
            throw new Exception(GetGlobalResourceObject("Management", "msgInvalidPermissions").ToString());
        }

        // Parsed action pairs are stored in _actions, which AddActionsDataToTable later reads
        // through Actions.
        _actions = GetActionsFromQueryString(null, null);

        ObjectMappingNames = ManagementServer.GetObjectManagementNames();

        // A fresh table in GenerateActionsDataTable's layout receives the posted rows and is
        // saved. It is then cleared and refilled from the server's current user and role mappings
        // for the reply grid.
        DataTable dtActions = GenerateActionsDataTable();
        AddMappingsToDataTable(ref dtActions);
        SaveActionData(dtActions, isTemplate);
        dtActions.Clear();
        // The refill replaces dtActions through ref with the lookup result, each row tagged by
        // Type.
        AddActionsDataToTable(ref dtActions, "", Request.Form["Groups"], Request.Form["Users"], "", "", "", "EnvironmentLibrary");

        string s = GenerateDataSet(dtActions, new DataGridItemEventHandler(ObjectActionsDataGrid_ItemDataBound), "tbObjectActions", Unit.Percentage(100));

        Response.Write(s);
    }

    private DataTable AddActionsDataToTable(ref DataTable dtActions, string userName, string group, string name, string desc, string email, string manager, string application)
    {
        DataTable roleTable = new DataTable();

        roleTable.Columns.Add("UsersGroups");

        foreach (KeyValuePair<string, string> action in Actions)
        {
            roleTable.Columns.Add(action.Key, System.Type.GetType("System.Boolean"));
        }

        // ActionType SysAction reads application-wide mappings; any other value reads the mappings
        // of the posted UID. Either way the lookup results replace both tables.
        if (Request.Form["ActionType"] == "SysAction")
        {
            roleTable = ManagementServer.GetApplicationRoleMappings(dtActions);
            dtActions = ManagementServer.GetApplicationUserMappings(dtActions);
        }
        else
        {
            roleTable = ManagementServer.GetObjectRoleMappings(dtActions, Request.Form["UID"]);
            dtActions = ManagementServer.GetObjectUserMappings(dtActions, Request.Form["UID"]);
        }
        // A Type column is added when it is missing, so every row can be tagged User or Group
        // before the role rows are merged into the user table.
        if (dtActions.Columns["Type"] == null)
        {
            dtActions.Columns.Add("Type", System.Type.GetType("System.String"));
        }

        if (roleTable.Columns["Type"] == null)
        {
            roleTable.Columns.Add("Type", System.Type.GetType("System.String"));
        }

        foreach (DataRow dtRow in dtActions.Rows)
        {
            dtRow["Type"] = "User";
        }

        foreach (DataRow dtRow in roleTable.Rows)
        {
            dtRow["Type"] = "Group";
        }

        roleTable.AcceptChanges();
        dtActions.AcceptChanges();

        //Merge the current roles with the users
        dtActions.Merge(roleTable);
        dtActions.AcceptChanges();
        return dtActions;
    }

    private bool SaveActionData(DataTable dtActions, string ObjectId)
    {
        try
        {

            bool saveData = false;

            if (ManagementServer.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.Open)
            {
                DataTable dtRole = new DataTable();
                // Clone copies only the columns, so ImportRow can add the selected rows to an
                // empty table of the same shape.
                dtRole = dtActions.Clone();
                // Rows are split by Type using the resource strings typeGroup and typeUser, so
                // those strings must equal the Type text the rows carry, such as the 'User'
                // written by AddMappingsToDataTable.
                string roleString = "Type='" + Resources.Management.typeGroup + "'";
                DataRow[] roleRows = dtActions.Select(roleString);

                for (int i = 0; i < roleRows.Length; i++)
                {
                    dtRole.ImportRow(roleRows[i]);
                }

                if (dtRole.Rows.Count > 0)
                {
                    // Type is removed from each copy before saving, so the server receives
                    // UsersGroups and the action columns only.
                    dtRole.Columns.Remove("Type");
                    if (Request.Form["ActionType"] == "SysAction")
                    {
                        saveData = ManagementServer.SaveApplicationRoleMappings(dtRole, string.Empty);
                    }
                    else
                    {
                        saveData = ManagementServer.SaveObjectRoleMappings(dtRole, ObjectId);
                    }
                }

                dtRole.Clear();
                dtRole.Dispose();

                roleRows = null;

                DataTable dtUser = new DataTable();
                string userString = "Type='" + Resources.Management.typeUser + "'";
                DataRow[] userRows = dtActions.Select(userString);
                dtUser = dtActions.Clone();

                for (int i = 0; i < userRows.Length; i++)
                {
                    dtUser.ImportRow(userRows[i]);
                }

                if (dtUser.Rows.Count > 0)
                {
                    dtUser.Columns.Remove("Type");
                    if (Request.Form["ActionType"] == "SysAction")
                    {
                        saveData = ManagementServer.SaveApplicationUserMappings(dtUser);
                    }
                    else
                    {
                        saveData = ManagementServer.SaveObjectUserMappings(dtUser, ObjectId);
                    }
                }
            }
            // Returns the last save attempted: the user save when there are user rows, otherwise
            // the role save. It returns false when there are no rows or the connection is not
            // open.
            return saveData;
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
            return false;
        }
    }

    private bool ActionsEqual(DataTable parentActions, DataTable childActions)
    {
        try
        {
            // Compares row by row in order, and cell by cell as text ignoring case. Different row
            // counts or row widths mean unequal. True and true count as equal, the same rows in a
            // different order count as unequal, and two empty tables are equal.
            bool equal = true;

            if (!parentActions.Rows.Count.Equals(childActions.Rows.Count))
            {
                equal = false;
                return equal;
            }

            for (int i = 0; i < parentActions.Rows.Count; i++)
            {
                object[] parent = parentActions.Rows[i].ItemArray;
                object[] child = childActions.Rows[i].ItemArray;

                if (!parent.Length.Equals(child.Length))
                {
                    equal = false;
                    return equal;
                }

                for (var j = 0; j < parent.Length; j++)
                {
                    if (!parent[j].ToString().Equals(child[j].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        equal = false;
                        return equal;
                    }
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
            return false;
        }
    }

    private bool SaveActionData(DataTable dtActions, bool IsTemplate)
    {
        try
        {
            bool returnValue = false;

            if (ManagementServer.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.Open)
            {
                //If it is a template, then the "Overwrite" flag is check for the environments
                if (IsTemplate)
                {
                    //Connect to the server
                    EnvironmentSettingsManager.InitializeSettingsManager();

                    //Get the relevant template
                    SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template =
                                        EnvironmentSettingsManager.EnvironmentTemplates.GetItemById(Request.Form["UID"]);

                    if (template != null)
                    {
                        //Get the template roles
                        DataTable templateRoles = ManagementServer.GetObjectRoleMappings(GenerateActionsDataTable(), template.TemplateId);
                        DataTable templateUsers = ManagementServer.GetObjectUserMappings(GenerateActionsDataTable(), template.TemplateId);

                        //Iterate through the environment objects
                        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment in template.Environments)
                        {
                            //Get the current environment roles to check if the template has been altered
                            DataTable environmentRoles = ManagementServer.GetObjectRoleMappings(GenerateActionsDataTable(), environment.EnvironmentId);
                            DataTable environmentUsers = ManagementServer.GetObjectUserMappings(GenerateActionsDataTable(), environment.EnvironmentId);

                            //See if the actions still match
                            bool actionsMatchRoles = ActionsEqual(templateRoles, environmentRoles);
                            bool actionsMatchUsers = ActionsEqual(templateUsers, environmentUsers);

                            // An environment receives the new actions only when both its user and
                            // role mappings still equal the template's. Environments whose
                            // permissions were changed on their own keep them.
                            if (actionsMatchRoles && actionsMatchUsers)
                            {
                                returnValue = SaveActionData(dtActions, environment.EnvironmentId);
                            }
                        }
                    }
                    // The template save runs last, and its result replaces any environment save
                    // result.
                    returnValue = SaveActionData(dtActions, Request.Form["UID"]);
                }
                else
                {
                    // An environment target is saved on its own, without touching its template.
                    returnValue = SaveActionData(dtActions, Request.Form["UID"]);
                }
            }
            return returnValue;
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
            return false;
        }
    }

    private void AddMappingsToDataTable(ref DataTable dtActions)
    {
        string currentLoggedUser = string.Empty;

        if (EnvironmentSettingsManager != null)
        {
            // The current user's name gets the security label prefix unless it already contains
            // it, so 'ann' with label 'ABC:' becomes 'ABC:ann', the form in which posted names are
            // compared below.
            currentLoggedUser = EnvironmentSettingsManager.CurrentUserName;
            if (!currentLoggedUser.Contains(SecurityLabel))
            {
                currentLoggedUser = SecurityLabel + currentLoggedUser;
            }
        }

        string[] userList = Request.Form["UsersList"].Split(";".ToCharArray());

        // An empty UsersList adds no rows, not even the current user.
        if (userList.Length == 1 && String.IsNullOrEmpty(userList[0]))
        {
            return; 
        }

        bool added = false;
        //We need to add all the Actions Props
        for (int i = 0; i < userList.Length; i++)
        {
            // Each entry splits on '☺' into values copied by position: name, one value per action,
            // then Type. The client must therefore follow GenerateActionsDataTable's column order.
            // Text such as 'true' is converted by the Boolean columns, and more parts than columns
            // make the indexer throw.
            string[] userVal = userList[i].Split("☺".ToCharArray());

            if (!added && !string.IsNullOrEmpty(currentLoggedUser))
            {
                // The current user is matched ignoring case; once found, the check is not
                // repeated.
                bool found = currentLoggedUser.Equals(userVal[0], StringComparison.InvariantCultureIgnoreCase);
                if (found)
                {
                    added = true;
                }
            }

            DataRow dRow = dtActions.NewRow();

            for (int j = 0; j < userVal.Length; j++)
            {
                dRow[j] = userVal[j];
            }

            dtActions.Rows.Add(dRow);
        }

        if (!added)
        {
            // When the list lacks the current user, a row is added with columns 1 and 2 set to
            // true and 'User' at index 3, which is the layout of a table with two action columns.
            DataRow dRow = dtActions.NewRow();

            dRow[0] = currentLoggedUser;
            dRow[1] = "true";
            dRow[2] = "true";
            dRow[3] = "User";

            dtActions.Rows.Add(dRow);
        }
    }
    #endregion
    #region User Service

    private DataTable GenerateUsersDataTable(bool includeFieldType)
    {
        DataTable userTable = new DataTable();
        // Same layout as GenerateExistingUsersDataTable: name, a Boolean Selected, and an optional
        // Type.
        userTable.Columns.Add("UsersGroups");
        userTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        if (includeFieldType)
        {
            userTable.Columns.Add("Type");
        }

        return userTable;
    }

    private string GetUserData()
    {
        DataTable dtSoum = GenerateUsersDataTable(true);

        // Radio buttons are used only when RadioButtons equals ShowRadioButtons, in any case;
        // anything else keeps checkboxes.
        if (!string.IsNullOrEmpty(Request.Form["RadioButtons"]))
        {
            if (String.Equals(Request.Form["RadioButtons"], "ShowRadioButtons", StringComparison.InvariantCultureIgnoreCase))
            {
                isRadioButton = true;
            }
        }
        // A posted UserName searches users. Only when it is empty does GroupName search groups,
        // and with neither the grid has only its header row.
        AddUserDataToTable(ref dtSoum, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", true);
        string grid = string.Empty;
        grid = GenerateDataSet(dtSoum, new DataGridItemEventHandler(soumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));
        return grid;
    }

    private string GetSecurityUsersData()
    {
        DataTable dtSoum = GenerateUsersDataTable(false);

        // Same search as GetUserData, but without the Type column and always with checkboxes,
        // since isRadioButton is set only on the GetUserData path.
        AddUserDataToTable(ref dtSoum, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", false);
        string grid = string.Empty;
        grid = GenerateDataSet(dtSoum, new DataGridItemEventHandler(secsoumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));
        return grid;
    }

    private void soumDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;

        DataGridItem items = e.Item;
        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrUserGroup").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            items.Cells[1].Text = GetGlobalResourceObject("Management", "hdrSelected").ToString();
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            //Get a ref to the current item
            if (!items.Cells[0].Text.Contains("$"))
            {

                // Names containing '$' are hidden in the else branch below and take no row number,
                // so the ids of visible rows stay consecutive. Rows ann, svc$, bob become
                // userName_0 and userName_1.
                System.Web.UI.HtmlControls.HtmlGenericControl userName
                    = new System.Web.UI.HtmlControls.HtmlGenericControl();
                userName.TagName = "div";
                userName.Attributes.Add("id", ("userName_" + _gridCounter));
                items.Cells[0].Controls.Add(userName);
                items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                items.Cells[0].Width = Unit.Percentage(40);
                userName.InnerText = items.Cells[0].Text;


                if (isRadioButton)
                {
                    // Radios share the name 'soum', so only one result can be picked.
                    string selected = "<input type=\"radio\" name=\"soum\" id=\"rdoSelected_" + _gridCounter + "\"/>";

                    items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                    items.Cells[1].Width = Unit.Percentage(20);
                    items.Cells[1].Text = selected;
                }
                else
                {
                    System.Web.UI.HtmlControls.HtmlInputCheckBox selected = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
                    selected.Attributes.Add("id", "chkSelected_" + _gridCounter);

                    items.Cells[1].Controls.Add(selected);
                    items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                    items.Cells[1].Width = Unit.Percentage(20);
                    // Selected holds 'false' from AddUserDataToTable, so search results start
                    // unchecked.
                    selected.Checked = bool.Parse(items.Cells[1].Text);
                }

                System.Web.UI.HtmlControls.HtmlGenericControl userType
                    = new System.Web.UI.HtmlControls.HtmlGenericControl();
                userType.TagName = "div";
                userType.Attributes.Add("id", ("Type_" + _gridCounter));
                items.Cells[2].Controls.Add(userType);
                items.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                items.Cells[2].Width = Unit.Percentage(20);
                userType.InnerText = items.Cells[2].Text;

                _gridCounter++;
            }
            else
            {
                // The cells are hidden and emptied; the row element itself is still rendered.
                items.Cells[0].Visible = false;
                items.Cells[1].Visible = false;
                items.Cells[2].Visible = false;
                items.Cells[0].Text = "";
                items.Cells[1].Text = "";
                items.Cells[2].Text = "";
            }
        }
    }

    private void secsoumDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int iCol = e.Item.Cells.Count;

        DataGridItem items = e.Item;
        //Set the table headers
        if (e.Item.ItemType == ListItemType.Header)
        {
            //Get a refrence to the current grid
            items.Cells[0].Text = GetGlobalResourceObject("Management", "hdrUserGroup").ToString();
            items.Cells[0].Font.Bold = false;
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            items.Cells[1].Text = GetGlobalResourceObject("Management", "hdrSelected").ToString();
            items.Cells[1].Font.Bold = false;
            items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }

        //Check to see if the current row is a datarow
        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            //Get a ref to the current item

            System.Web.UI.HtmlControls.HtmlGenericControl userName
                = new System.Web.UI.HtmlControls.HtmlGenericControl();
            // Unlike soumDataGrid_ItemDataBound, this callback has no '$' filter and no Type cell,
            // and sets no cell widths.
            userName.TagName = "div";
            userName.Attributes.Add("id", ("userName_" + _gridCounter));
            items.Cells[0].Controls.Add(userName);
            items.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            userName.InnerText = items.Cells[0].Text;


            if (isRadioButton)
            {
                string selected = "<input type=\"radio\" name=\"soum\" id=\"rdoSelected_" + _gridCounter + "\"/>";

                items.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                items.Cells[1].Text = selected;
            }
            else
            {
                System.Web.UI.HtmlControls.HtmlInputCheckBox selected = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
                selected.Attributes.Add("id", "chkSelected_" + _gridCounter);
                items.Cells[1].Controls.Add(selected);
                items.Cells[1].HorizontalAlign = HorizontalAlign.Center;

                selected.Checked = bool.Parse(items.Cells[1].Text);
            }

            _gridCounter++;
        }
    }

    private DataTable AddUserDataToTable(ref DataTable dtSoum, string userName, string group, string name, string desc, string email, string manager, bool includeFieldType)
    {
        try
        {
            if (!string.IsNullOrEmpty(name))
            {
                foreach (IUser item in FindSOUMUsers(group, name, desc, email, manager))
                {
                    DataRow dRow = dtSoum.NewRow();

                    string uName = item.UserName;

                    // The security label is removed from the account name wherever it occurs, so
                    // 'ABC:ann' shows as 'ann'.
                    dRow[0] = uName.Replace(SecurityLabel, "");
                    dRow[1] = "false";
                    if (includeFieldType)
                    {
                        dRow[2] = GetGlobalResourceObject("Management", "typeUser");
                    }
                    dtSoum.Rows.Add(dRow);
                }

                // A search text starting with 'e', in any case, also appends the Everyone entry
                // from resources; 'ev' lists the matching users plus Everyone.
                if (name.ToLower().StartsWith("e"))
                {
                    DataRow dRow = dtSoum.NewRow();
                    dRow[0] = GetGlobalResourceObject("Management", "typeEveryone");
                    dRow[1] = false;
                    if (includeFieldType)
                    {
                        dRow[2] = GetGlobalResourceObject("Management", "typeUser");
                    }
                    dtSoum.Rows.Add(dRow);
                }
            }

            //This is if we have to search for groups
            else if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
            {
                foreach (IGroup item in FindSOUMGroups(group, name, desc))
                {
                    DataRow dRow = dtSoum.NewRow();

                    // Groups are listed by GroupID with the label removed and tagged with the
                    // literal text 'Group', while the Everyone row below uses the resource
                    // typeGroup.
                    string uName = item.GroupID;

                    dRow[0] = uName.Replace(SecurityLabel, "");
                    dRow[1] = "false";
                    if (includeFieldType)
                    {
                        dRow[2] = "Group";
                    }
                    dtSoum.Rows.Add(dRow);
                }

                // The same 'e' prefix rule applies to group searches, adding Everyone as a group
                // entry.
                if (group.ToLower().StartsWith("e"))
                {
                    DataRow dRow = dtSoum.NewRow();
                    dRow[0] = GetGlobalResourceObject("Management", "typeEveryone");
                    dRow[1] = false;
                    if (includeFieldType)
                    {
                        dRow[2] = GetGlobalResourceObject("Management", "typeGroup");
                    }
                    dtSoum.Rows.Add(dRow);
                }
            }

            return dtSoum;
        }

        catch (Exception e)
        {
            throw e;
        }
    }
    #endregion
}
