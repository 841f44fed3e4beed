/*
 * Serves AJAX requests for a management UI: each POST names a host server and a PageType, and
 * Page_Load copies the form into properties and calls one handler, which writes an HTML fragment
 * or an error string straight to the response. The role handlers build or edit a Role from
 * delimited form lists, save it through the user role manager, and then render the paged role grid
 * again. Other handlers search users and groups, build SmartObject method and property pickers,
 * and list, save or remove license keys and licensed users. The role manager and user-role server
 * connections are created lazily by properties and disposed in Page_Load's finally block, while
 * the SmartObject and license clients are opened and disposed inside each handler. Every grid row
 * binder shares _gridCounter, so element ids stay unique within one response.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.DirectoryServices;
using System.Drawing;
using System.Web.Configuration;
using System.Security.Principal;
using System.Xml;

using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WorkSpace.Web;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Hosting.Client;

public partial class Management_Plugins_HostServer_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Copied from the HostServerName and HostServerPort form fields. The port stays a string and
    /// is parsed each time a connection is made (uint.Parse in most handlers, ushort.Parse in the
    /// license handlers), so a missing or non-numeric port throws at that point and is reported
    /// through Page_Load's catch.
    /// </summary>
    private string _serverName;
    private string _serverPort;
    /// <summary>
    /// Chooses which GetConnectionString overload the lazy connection properties use: false gives
    /// the plain string, and true passes the extra flag. Page_Load sets it from the
    /// authenticationMode app setting, and FindUsers and FindGroups set it again before they touch
    /// UsrSvr.
    /// </summary>
    private bool _useIntegrated;
    private string _roleName;
    private string _roleDesc;
    private string _domain;
    private string _securityLabel;
    /// <summary>
    /// Backing fields for the UsrSvr and RoleManager properties. They are created on first access,
    /// disposed and set back to null in Page_Load's finally block, so one request never reuses
    /// another request's connection.
    /// </summary>
    private UserRoleManagerServer _usrSvr;
    private UserRoleManager _roleManager;
    private string _credentialID;
    private string _newLicenseKey;
    /// <summary>
    /// Suffix for element ids in rendered grids and tables. Every row binder and input-row builder
    /// increments it once per visible row and nothing resets it during a request. For example, the
    /// first three visible rows get chkSelected_0, chkSelected_1 and chkSelected_2.
    /// </summary>
    protected long _gridCounter = 0;

    /// <summary>
    /// Each read creates the manager if needed, calls CreateConnection again, builds a connection
    /// string from ServerName, ServerPort and UseIntegrated while the connection reports it is not
    /// connected, and then calls Open. Methods such as UpdateRole read this property several times,
    /// and each read repeats these steps.
    /// </summary>
    public UserRoleManager RoleManager
    {
        get
        {
            string connectionString = string.Empty;
            if (_roleManager == null)
                _roleManager = new UserRoleManager();
            _roleManager.CreateConnection();
            if (!_roleManager.Connection.IsConnected)
            {
                if (UseIntegrated == false)
                {
                    // In Forms mode the two-argument overload is used. Otherwise the overload with
                    // the extra true flag is used, which is the only difference between the
                    // branches.
                    connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                }
                else
                {
                    connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true);
                }
            }
            _roleManager.Connection.Open(connectionString);
            return _roleManager;
        }
    }

    /// <summary>
    /// Works like RoleManager, except that Open is called only while the connection is not yet
    /// connected. Repeated reads during one request, such as the QueryUserProperties and FindUsers
    /// calls in FindUsers, therefore share one opened connection.
    /// </summary>
    public UserRoleManagerServer UsrSvr
    {
        get
        {
            string connectionString = string.Empty;
            if (_usrSvr == null)
                _usrSvr = new UserRoleManagerServer();
            _usrSvr.CreateConnection();
            if (!_usrSvr.Connection.IsConnected)
            {
                if (UseIntegrated == false)
                {
                    connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                }
                else
                {
                    connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true);
                }
                _usrSvr.Connection.Open(connectionString);
            }
            return _usrSvr;
        }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string RoleDesc
    {
        get { return _roleDesc; }
        set { _roleDesc = value; }
    }

    public string RoleName
    {
        get { return _roleName; }
        set { _roleName = value; }
    }

    public bool UseIntegrated
    {
        get { return _useIntegrated; }
        set { _useIntegrated = value; }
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

    public string SecurityLabel
    {
        get { return _securityLabel; }
        set { _securityLabel = value; }
    }
    public string CredentialID
    {
        get { return _credentialID; }
        set { _credentialID = value; }
    }
    public string NewLicenseKey
    {
        get { return _newLicenseKey; }
        set { _newLicenseKey = value; }
    }

    #region Page Events
    /// <summary>
    /// Entry point for every AJAX call. Every PageType branch writes its own output, and any
    /// exception that a handler does not catch becomes a single pageexception string.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Only the exact value "Forms" selects the non-integrated connection. Any other value,
            // including a missing setting, makes later connections use the integrated overload.
            if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                UseIntegrated = false;
            }
            else
            {
                UseIntegrated = true;
            }
            // A request without form fields, such as a plain GET, skips all handlers and gets an
            // empty response.
            if (Request.Form.Count > 0)
            {
                ServerName = Request.Form["HostServerName"];
                ServerPort = Request.Form["HostServerPort"];
                // RoleName and RoleDesc have the ☺ and ☻ characters turned into | and ~ before
                // use, so role lookups and the hidden inputs written later see the restored
                // characters. The other fields are copied unchanged.
                if (Request.Form["RoleName"] != null) RoleName = Request.Form["RoleName"].Replace("☺", "|").Replace("☻", "~");
                if (Request.Form["RoleDesc"] != null) RoleDesc = Request.Form["RoleDesc"].Replace("☺", "|").Replace("☻", "~");
                if (Request.Form["Domain"] != null) Domain = Request.Form["Domain"];
                if (Request.Form["SecurityLabel"] != null) SecurityLabel = Request.Form["SecurityLabel"];
                if (Request.Form["CredentialID"] != null) CredentialID = Request.Form["CredentialID"];
                if (Request.Form["NewLicenseKey"] != null) NewLicenseKey = Request.Form["NewLicenseKey"];
                // Most PageType checks ignore case, but SaveUserPreference and SetQueryGrid use
                // ==, so they match only the exact spelling. A PageType that matches no branch
                // produces an empty response.
                if (string.Equals(Request.Form["PageType"], "CreateRole", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateNewRole();
                }
                else if (Request.Form["PageType"] == "SaveUserPreference")
                {
                    // ListName must be posted for this branch. Calling ToString on a missing field
                    // throws, and the catch below reports it as a pageexception.
                    string FilterName = Request.Form["ListName"].ToString();
                    Response.Write(TopQueryBuilder.SaveUserPreference(FilterName));
                }

                else if (Request.Form["PageType"] == "SetQueryGrid")
                {
                    Response.Write(SetPagedListView());
                }

                else if (string.Equals(Request.Form["PageType"], "UpdateRole", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This branch runs only when IsNew is posted. Its value must parse as a
                    // boolean or the request fails, but UpdateRole always receives false here, so
                    // listed items are added rather than removed.
                    if (Request.Form["IsNew"] != null)
                    {
                        bool IsNew = Convert.ToBoolean(Request.Form["IsNew"].ToString());
                        UpdateRole(false);
                    }
                }
                else if (string.Equals(Request.Form["PageType"], "DeleteRole", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteRole();
                }
                else
                {
                    if (string.Equals(Request.Form["PageType"], "GetUserData", StringComparison.InvariantCultureIgnoreCase))
                    {
                        GetUserData();
                    }
                    else if (string.Equals(Request.Form["PageType"], "LinkNewUsers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LinkNewUsers();
                    }
                    else if (string.Equals(Request.Form["PageType"], "AddRolesToMainGrid", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AddRolesToMainGrid(true);
                    }
                    else if (string.Equals(Request.Form["PageType"], "LoadExistingRoles", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadExistingRoles(Request.Form["RoleName"]);
                    }
                    else if (string.Equals(Request.Form["PageType"], "RemoveRoleUsers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // RemoveRoleUsers requests go through UpdateRole with IsRemove set, which
                        // removes the listed items by name instead of adding them.
                        UpdateRole(true);
                    }
                    else if (string.Equals(Request.Form["PageType"], "LoadRoleUsers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadRoleUsers();
                    }
                    else if (string.Equals(Request.Form["PageType"], "LoadSmartObjects", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadSmartObjects();
                    }
                    else if (string.Equals(Request.Form["PageType"], "LoadSmartObjectData", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadSmartObjectData();
                    }
                    else if (string.Equals(Request.Form["PageType"], "LoadSORequirePropsAndInputs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadSmartObjectRequiredInputsAndProperties();
                    }
                    else if (string.Equals(Request.Form["PageType"], "AddSOToGrid", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AddSmartObjectToGrid();
                    }
                    
                    //License Manager functionality
                    else if (string.Equals(Request.Form["PageType"], "GetLicenseDetails", StringComparison.InvariantCultureIgnoreCase))
                    {
                        GetLicenseDetails();
                    }
                    else if (string.Equals(Request.Form["PageType"], "SaveLicenseDetails", StringComparison.InvariantCultureIgnoreCase))
                    {
                        SaveLicenseDetails();
                    }
                    else if (string.Equals(Request.Form["PageType"], "GetLicensedUsers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        GetLicensedUsers();
                    }
                    else if (string.Equals(Request.Form["PageType"], "RemoveLicensedUsers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        RemoveLicensedUsers();
                    }
                    else if (string.Equals(Request.Form["PageType"], "ResetLicenseKey", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ResetLicenseKey();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reports the failure as one string with fields separated by ~: the pageexception
            // marker, the localized error text, the exception source, the message and the stack
            // trace. Exceptions that a handler catches itself never get here.
            Response.Write("pageexception:~" + Resources.Management.ex_Error + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
        finally
        {
            // Runs whether or not a handler threw. Each connection is disposed and its field set
            // to null, so OnUnload later finds _usrSvr null and does not dispose that connection a
            // second time.
            if (_roleManager != null)
            {
                if (_roleManager.Connection != null)
                    _roleManager.Connection.Dispose();
                _roleManager = null;
            }

            if (_usrSvr != null)
            {
                if (_usrSvr.Connection != null)
                {
                    _usrSvr.Connection.Dispose();
                }

                _usrSvr = null;
            }
        }
    }

    /// <summary>
    /// Builds a CriteriaFilter from the posted query only when QueryCollectionXML is present.
    /// Otherwise it passes null, and GetFilterList then starts from an empty filter over the whole
    /// workspace table. The page count it returns is not used here.
    /// </summary>
    private string SetPagedListView()
    {
        CriteriaFilter cf = null;
        int totalPage = 0;

        if (Request.Form["QueryCollectionXML"] != null)
        {
            cf = TopQueryBuilder.SetQueryGrid();
        }

        return GetFilterList(cf, out totalPage);
    }

    /// <summary>
    /// Adds the posted sort and quick-search conditions to the filter, loads one page of members
    /// for RoleName, and renders it as grid HTML with the role's name, description and dynamic flag
    /// in hidden inputs. TotalPage returns the number of pages the server reports.
    /// </summary>
    private string GetFilterList(CriteriaFilter item, out int TotalPage)
    {
        CriteriaTable table = UserRoleAccess.WorkspaceTable;
        string listName = UserRoleAccess.ListName;
        // A null filter becomes an unconditioned filter over the workspace table, so callers may
        // pass null to get the first page with no conditions.
        if (item == null)
        {
            item = new CriteriaFilter(table);
        }

        TotalPage = 0;
        String sortColumn = String.Empty;
        String sortDirection = String.Empty;
        // set sorting if user has sorted a column.

        if (HttpContext.Current.Request.Form["SortColumn"] != null)
        {
            sortColumn = HttpContext.Current.Request.Form["SortColumn"].ToString();
            sortDirection = HttpContext.Current.Request.Form["SortDirection"].ToString();
            if (sortColumn != string.Empty)
            {
                CriteriaColumn col = table.GetColumn(sortColumn);
                if (col != null)
                    item.ORDER_BY(col, sortDirection);
            }
        }

        DataTable dtWorkflows = new DataTable();
        string where_statement = string.Empty;
        string quick_find_name = string.Empty;
        // Without a TextBoxField the search text stays empty, so the quick-search block below is
        // skipped and every member is listed.
        string quick_find_value = "All";

        if (Request.Form["TextBoxField"] != null)
        {
            quick_find_name = HttpContext.Current.Request.Form["TextBoxField"].ToString();
            quick_find_value = HttpContext.Current.Request.Form["DropDownQuickField"].ToString();
        }

        string Domain = string.Empty;

        string Description = string.Empty;
        bool IsDynamic = false;

        using (UserRoleManagement ws = new UserRoleManagement(_serverName, _serverPort))
        {
            string includetext = GetGlobalResourceObject("Management", "ddInclude").ToString();
            string grouptext = GetGlobalResourceObject("Management", "typeGroup").ToString();
            string excludetext = GetGlobalResourceObject("Management", "ddExclude").ToString();
            string usertext = GetGlobalResourceObject("Management", "typeUser").ToString();

            // Both the search text and the chosen column must be non-empty. The non-short-circuit
            // & still evaluates both sides, which has no effect here because both sides are plain
            // comparisons.
            if ((quick_find_value != "") & (quick_find_name != ""))
            {

                String[] users = new[] { "" };

                // A specific column adds one AND condition on that column. "All" adds an OR
                // condition for the same text on every workspace column, so a row matches when any
                // column matches.
                if (quick_find_value != "All")
                {
                    CriteriaColumn col = UserRoleAccess.WorkspaceTable.GetColumn(quick_find_value);
                    WorkflowManagement.DoQuickSearch(col, ref item, quick_find_name, listName, users, false, RegularFilter.FilterCondition.AND, "");
                }
                else
                {
                    // we need to use OR conditions..
                    foreach (CriteriaColumn col in UserRoleAccess.WorkspaceTable.Columns)
                    {
                        WorkflowManagement.DoQuickSearch(col, ref item, quick_find_name, listName, users, true, RegularFilter.FilterCondition.OR, "");
                    }
                }

            }

            // The user, include, exclude and group texts are localized resource strings passed to
            // the server call so it can label rows in the user's language. Description and
            // IsDynamic come back from the same call and are used for the hidden inputs below.
            dtWorkflows = ws.GetUserRoleDataTable(RoleName, out TotalPage, out Description, out IsDynamic, ws.CreateRoleCriteriaFilter(item, sortColumn, sortDirection), usertext, includetext, excludetext, grouptext);
        }

        // If the requested page came back empty while pages still exist, for example after the
        // last row on the final page was deleted, the filter moves to the last page and the method
        // calls itself. With TotalPage 3 and a page size of 20, the new PageIndex is (3 - 1) * 20
        // = 40, so PageIndex here is a row offset.
        if (dtWorkflows.Rows.Count == 0 && TotalPage > 0)
        {
            // we are willy nilly deleting items, and so on, make sure our grid always has items.
            int pageIndex = (TotalPage - 1) * TopQueryBuilder.GetUserPageSize();
            item.PageIndex = pageIndex;
            return GetFilterList(item, out TotalPage);
        }
        else
        {
            // Renders the rows with a check-box function column wired to
            // UserRoleAccess.CheckFunction. The "../../../../" prefix is the relative path the
            // rendered markup uses to reach site resources from this page's folder.
            string setList = FilterToFilterConvertion.BuildDataGrid(dtWorkflows, UserRoleAccess.WorkspaceTable, quick_find_value, quick_find_name, item, TotalPage, "../../../../", FunctionColumn.Check, UserRoleAccess.CheckFunction, true, 0, 0);
            // The hidden inputs are added only when the grid produced markup. Name and description
            // are HTML-attribute-encoded, and the dynamic flag is written as "True" or "False".
            if (setList != string.Empty)
            {
                setList += "<input type=\"hidden\" id=\"roleName\" value=\"" + HttpUtility.HtmlAttributeEncode(RoleName) + "\" />";
                setList += "<input type=\"hidden\" id=\"roleDesc\" value=\"" + HttpUtility.HtmlAttributeEncode(Description) + "\" />";
                setList += "<input type=\"hidden\" id=\"isDynamicRole\" value=\"" + IsDynamic.ToString() + "\" />";
            }
            return setList;
        }
    }

    private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet ds = new DataSet();
        DataGrid dg = new DataGrid();
        ds.Tables.Add(dt);
        // The caller's handler is attached before the hover handler, so for each row it runs first
        // and builds the cell controls, and then dg_ItemDataBound adds the mouse events.
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.HeaderStyle.Font.Bold = true;
        dg.HeaderStyle.Font.Size = FontUnit.Point(8);
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";

        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.ID = id;
        dg.GridLines = GridLines.None;
        // An empty Unit means the caller gave no width, and the grid then fills its container at
        // 100%.
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }

        dg.DataSource = ds;
        dg.DataBind();
        dg.ItemStyle.Wrap = true;
        System.IO.StringWriter sw = new System.IO.StringWriter();
        HtmlTextWriter hw = new HtmlTextWriter(sw);
        // The grid is rendered straight to a StringWriter, so it never joins the page's control
        // tree and the page's own rendering is not affected.
        dg.RenderControl(hw);
        string writeout = sw.ToString();

        return writeout;
    }

    /// <summary>
    /// Same rendering as the DataTable overload, but it binds a DataView directly, so the view's
    /// sort order sets the row order. GetLicensedUsers uses this to list users sorted by name.
    /// </summary>
    private string GenerateDataSet(DataView dv, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet ds = new DataSet();
        DataGrid dg = new DataGrid();

        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.HeaderStyle.Font.Bold = true;
        dg.HeaderStyle.Font.Size = FontUnit.Point(8);
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";

        dg.CellPadding = 0;
        dg.CellSpacing = 0;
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

        dg.DataSource = dv;
        dg.DataBind();
        dg.ItemStyle.Wrap = true;
        System.IO.StringWriter sw = new System.IO.StringWriter();
        HtmlTextWriter hw = new HtmlTextWriter(sw);
        dg.RenderControl(hw);
        string writeout = sw.ToString();

        return writeout;
    }

    /// <summary>
    /// Runs after every grid-specific handler and adds client mouse-over and mouse-leave calls to
    /// data rows only. Header and footer rows keep no hover behaviour.
    /// </summary>
    private void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }




    /// <summary>
    /// Turns the posted UsersList into the three-column existing-users grid and writes it. Each
    /// ';'-separated entry is split on ☺ into name, optional flags and type, and duplicates are
    /// dropped during the table build.
    /// </summary>
    private void LinkNewUsers()
    {
        string writeOut = "";
        DataTable dtActionUserList = null;
        dtActionUserList = GenerateExistingUsersDataTable();
        string[] existingUsers = GetStringArr(Request.Form["UsersList"], ';');
        if (existingUsers.Length != 0) AddExistingUsersToTable(ref dtActionUserList, existingUsers, false);
        string dtUserList = string.Empty;

        dtUserList = GenerateDataSet(dtActionUserList, usersLinkedDataGrid_ItemDataBound, "tbExistingUsers", Unit.Percentage(100));

        writeOut = dtUserList;
        Response.Write(writeOut);
    }
    #endregion
   

    /// <summary>
    /// Defines the column layout of the linked-users grid: name, a Boolean Selected flag and a type
    /// text. AddExistingUsersToTable and usersLinkedDataGrid_ItemDataBound use these indexes 0, 1
    /// and 2.
    /// </summary>
    private DataTable GenerateExistingUsersDataTable()
    {
        DataTable dtActionUsers = new DataTable();
        dtActionUsers.Columns.Add("UsersGroups");
        dtActionUsers.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dtActionUsers.Columns.Add("Type");

        return dtActionUsers;
    }
    /// <summary>
    /// Adds one row per distinct name. Each entry must have at least two ☺-separated parts, because
    /// the two-part form reads sArray[1] as the type. "alice☺User" becomes the row alice, false,
    /// User, and an entry with only one part throws.
    /// </summary>
    private void AddExistingUsersToTable(ref DataTable dtActionUserList, string[] existingUsers, bool all)
    {
        foreach (string existingUser in existingUsers)
        {
            string[] sArray = GetStringArr(existingUser, '☺');
            if (!string.IsNullOrEmpty(sArray[0]))
            {
                // Skips names already in the table. Single quotes are doubled for the Select
                // expression, so O'Neil is matched with UsersGroups='O''Neil'.
                DataRow[] res = dtActionUserList.Select("UsersGroups='" + sArray[0].ToString().Replace("'", "''") + "'");
                if (res.Length == 0)
                {
                    DataRow dr = dtActionUserList.NewRow();
                    dr[0] = sArray[0];
                    // When there are three or more parts, the last part is always the type. With
                    // all set, the middle parts are parsed as booleans into columns 1 up to Count
                    // - 2. With the three columns used here that is only column 1, so
                    // "bob☺true☺Group" gives bob, True, Group.
                    if (sArray.Length > 2)
                    {
                        if (all)
                        {
                            for (int i = 1; i < dtActionUserList.Columns.Count - 1; i++)
                            {
                                dr[i] = bool.Parse(sArray[i]);
                            }
                        }
                        else
                        {
                            dr[1] = false;
                        }
                        dr[dtActionUserList.Columns.Count - 1] = sArray[sArray.Length - 1];
                    }
                    else
                    {
                        dr[0] = sArray[0];
                        dr[1] = false;
                        dr[2] = sArray[1];
                    }
                    dtActionUserList.Rows.Add(dr);
                }
            }
        }
    }
    /// <summary>
    /// Splits text and treats null or empty input as an empty array. Trailing separators are
    /// trimmed first, so "a;b;" gives ["a","b"] with no trailing empty element, while inner empty
    /// parts remain: "a;;b" gives ["a","","b"].
    /// </summary>
    private string[] GetStringArr(string data, char splitter)
    {
        if (string.IsNullOrEmpty(data)) return new string[0];
        return data.TrimEnd(splitter).Split(splitter);
    }

    #region Role Methods

    /// <summary>
    /// Creates the role, or replaces the contents of an existing role with the same name, from the
    /// posted user, group and SmartObject lists, saves it, and writes the refreshed paged grid. All
    /// failures are caught here and written as INFORMATION or pageexception text.
    /// </summary>
    public void CreateNewRole()
    {
        bool newRole = false;
        try
        {
            Role role = null;
            // newRole becomes true when RoleName already exists. That role's items are then
            // cleared, so the posted lists replace its membership completely instead of merging
            // with it.
            role = RoleManager.GetRole(RoleName);
            if (role != null)
            {
                newRole = true;
                role.RoleItems.Clear();
            }
            else
            {
                role = new Role();
                // A new role takes NewRoleName when that field is posted. Otherwise it uses the
                // RoleName form value.
                if (!string.IsNullOrEmpty(Request.Form["NewRoleName"])) RoleName = Request.Form["NewRoleName"];
                role.Name = RoleName;
            }
            role.Description = RoleDesc;
            // IsDynamic is required. A missing or non-boolean value throws and ends in the
            // pageexception branch of this method's catch.
            role.IsDynamic = bool.Parse(Request.Form["IsDynamic"]);
            if (!string.IsNullOrEmpty(Request.Form["UserIncList"]))
            {
                // The literal text "ampersand" in the user list is turned into "&" before
                // splitting on ☺, and each resulting name becomes a UserItem.
                foreach (string user in GetStringArr(Request.Form["UserIncList"].Replace("ampersand", "&"), '☺'))
                    role.RoleItems.Add(new UserItem(user));
            }
            if (!string.IsNullOrEmpty(Request.Form["GroupIncList"]))
            {
                foreach (string group in GetStringArr(Request.Form["GroupIncList"], '☺'))
                    role.RoleItems.Add(new GroupItem(group));
            }
            // SOIncList is URL-decoded and split on ☺, and each entry then splits on ';' into six
            // fields: name, inputs, property name, method name, IsList and GUID. Field 5 must be
            // valid GUID text and field 4 must parse as a boolean, or the request fails.
            if (!string.IsNullOrEmpty(Request.Form["SOIncList"]))
            {
                foreach (string d in GetStringArr(HttpUtility.UrlDecode(Request.Form["SOIncList"]), '☺'))
                {
                    string[] eRoles = GetStringArr(d, ';');
                    string name = eRoles[0];
                    SmartObjectItem so = new SmartObjectItem();
                    so.Name = name;
                    so.Guid = new Guid(eRoles[5]);
                    so.MethodName = eRoles[3];
                    so.IsList = bool.Parse(eRoles[4]);
                    // The stored server string always uses the non-integrated overload, whatever
                    // UseIntegrated says.
                    so.Server = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                    if (so.IsList)
                    {
                        so.ValueType = typeof(string[]);
                    }
                    else
                    {
                        so.ValueType = typeof(string);
                    }
                    so.PropertyName = eRoles[2];
                    // Inputs have the form "key☼value☻key☼value☻". "ID☼5☻" gives one input keyed
                    // ID with value 5. A non-list item needs every input to contain ☼ with a
                    // value, or index [1] throws, while a list item skips inputs that have no ☼.
                    foreach (string input in GetStringArr(eRoles[1], '☻'))
                    {
                        if (!so.IsList)
                        {
                            so.Inputs.Add(GetStringArr(input, '☼')[0], new ValueItem(GetStringArr(input, '☼')[1], GetStringArr(input, '☼')[0]));
                        }
                        else
                        {
                            if (input.Contains("☼"))
                            {
                                so.Inputs.Add(GetStringArr(input, '☼')[0], new ValueItem(GetStringArr(input, '☼')[1], GetStringArr(input, '☼')[0]));
                            }
                        }
                    }
                    role.RoleItems.Add(so);
                }
            }
            // An existing role is updated, and if that update throws, CreateRole is tried instead.
            // A new role is only ever created.
            if (newRole)
            {
                try
                {
                    RoleManager.UpdateRole(role);
                }
                catch
                {
                    RoleManager.CreateRole(role);
                }
            }
            else
                RoleManager.CreateRole(role);

            // Writes the role's grid again using the posted query and sort, so the client receives
            // the saved state in the same response.
            Response.Write(SetPagedListView());
        }
        catch (Exception ex)
        {
            // Errors whose message contains "does not have" are written with an INFORMATION:
            // prefix. All other errors are written as pageexception with the fixed text "Error
            // Occurred" instead of the localized resource.
            if (ex.Message.Contains("does not have"))
            {
                Response.Write("INFORMATION:" + ex.Message);
            }
            else
            {
                Response.Write("pageexception:~Error Occurred~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
            }
        }

    }

    /// <summary>
    /// Loads the role named by the RoleName property, not by the parameter, and writes the
    /// nine-column role grid followed by hidden name, description and dynamic-flag inputs. If the
    /// role is not found, LoadRoleItems throws on null and the error reaches Page_Load's catch.
    /// </summary>
    public void LoadExistingRoles(string roleName)
    {
        Role role = RoleManager.GetRole(RoleName);

        DataTable dtRoles = GenerateRolesDataTable();
        LoadRoleItems(role, ref dtRoles);

        string dtUserList = string.Empty;

        dtUserList = GenerateDataSet(dtRoles, rolesMainDataGrid_ItemDataBound, "tbRoles", Unit.Percentage(100));
        dtUserList += "<input type=\"hidden\" id=\"roleName\" value=\"" + HttpUtility.HtmlAttributeEncode(role.Name) + "\" />";
        dtUserList += "<input type=\"hidden\" id=\"roleDesc\" value=\"" + HttpUtility.HtmlAttributeEncode(role.Description) + "\" />";
        dtUserList += "<input type=\"hidden\" id=\"isDynamicRole\" value=\"" + role.IsDynamic.ToString() + "\" />";

        Response.Write(dtUserList);
    }

    /// <summary>
    /// Renders a role that exists only in memory and has not been saved, such as the one UpdateRole
    /// builds for a RemoveRoleUsers request on an unknown role. Unlike LoadExistingRoles, no
    /// isDynamicRole input is written.
    /// </summary>
    public void LoadNewRole(Role role)
    {
        DataTable dtRoles = GenerateRolesDataTable();
        LoadRoleItems(role, ref dtRoles);

        string dtUserList = string.Empty;

        dtUserList = GenerateDataSet(dtRoles, rolesMainDataGrid_ItemDataBound, "tbRoles", Unit.Percentage(100));
        dtUserList += "<input type=\"hidden\" id=\"roleName\" value=\"" + HttpUtility.HtmlAttributeEncode(role.Name) + "\" />";
        dtUserList += "<input type=\"hidden\" id=\"roleDesc\" value=\"" + HttpUtility.HtmlAttributeEncode(role.Description) + "\" />";

        Response.Write(dtUserList);
    }

    /// <summary>
    /// Adds the posted items to, or with IsRemove removes them from, the role named RoleName, then
    /// either saves it and writes the paged grid, or only renders it when the role does not exist
    /// yet. Items are matched by name through the RoleItems indexer.
    /// </summary>
    public void UpdateRole(bool IsRemove)
    {
        Role updatedRole = RoleManager.GetRole(RoleName);
        // newrole is true when the role already exists on the server.
        bool newrole = (updatedRole != null) ? true : false;
        // A missing role is built in memory only for RemoveRoleUsers requests. For any other
        // PageType a missing role means nothing is changed and nothing is written.
        if (updatedRole == null && newrole == false && string.Equals(Request.Form["PageType"], "RemoveRoleUsers", StringComparison.InvariantCultureIgnoreCase))
        {
            updatedRole = new Role(RoleName);
            updatedRole.Description = RoleDesc;
            updatedRole.IsDynamic = bool.Parse(Request.Form["IsDynamic"]);
        }

        if (updatedRole != null)
        {
            // NewRoleName renames the role when posted. Description and IsDynamic are always
            // overwritten from the form, so IsDynamic must be posted.
            if (!string.IsNullOrEmpty(Request.Form["NewRoleName"])) RoleName = Request.Form["NewRoleName"];
            updatedRole.Name = RoleName;
            updatedRole.Description = RoleDesc;
            updatedRole.IsDynamic = bool.Parse(Request.Form["IsDynamic"]);
            if (!string.IsNullOrEmpty(Request.Form["UserIncList"]))
            {
                foreach (string user in GetStringArr(Request.Form["UserIncList"].Replace("ampersand", "&"), '☺'))
                {
                    // Removal looks the item up by name. Adding happens only when no item of that
                    // name exists, so posting the same user twice adds it once.
                    if (IsRemove)
                        updatedRole.RoleItems.Remove(updatedRole.RoleItems[user]);
                    else
                    {
                        if (updatedRole.RoleItems[user] == null)
                            updatedRole.RoleItems.Add(new UserItem(user));
                    }
                }
            }
            if (!string.IsNullOrEmpty(Request.Form["GroupIncList"]))
            {
                foreach (string group in GetStringArr(Request.Form["GroupIncList"], '☺'))
                {
                    if (IsRemove)
                        updatedRole.RoleItems.Remove(updatedRole.RoleItems[group]);
                    else
                    {
                        if (updatedRole.RoleItems[group] == null)
                            updatedRole.RoleItems.Add(new GroupItem(group));
                    }
                }
            }
            // Same six-field SmartObject entry format as in CreateNewRole, but here the list is
            // split without URL decoding.
            if (!string.IsNullOrEmpty(Request.Form["SOIncList"]))
            {
                foreach (string d in GetStringArr(Request.Form["SOIncList"], '☺'))
                {
                    SmartObjectItem so = null;
                    string[] eRoles = GetStringArr(d, ';');
                    string name = eRoles[0];
                    // A new item is built only when the name is not in the role yet. For a name
                    // that is already there, so stays null, and the add branch below skips it
                    // because the name exists.
                    if (updatedRole.RoleItems[name] == null)
                    {
                        so = new SmartObjectItem();
                        so.Name = name;
                        so.Guid = new Guid(eRoles[5]);
                        so.MethodName = eRoles[3];
                        so.IsList = bool.Parse(eRoles[4]);
                        so.Server = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                        so.ValueType = so.IsList ? typeof(string[]) : typeof(string);
                        so.PropertyName = eRoles[2];
                        foreach (string input in GetStringArr(eRoles[1], '☻'))
                        {
                            if (!so.IsList || input.Contains("☼"))
                                so.Inputs.Add(GetStringArr(input, '☼')[0], new ValueItem(GetStringArr(input, '☼')[1], GetStringArr(input, '☼')[0]));
                        }
                    }
                    if (IsRemove)
                        updatedRole.RoleItems.Remove(updatedRole.RoleItems[name]);
                    else
                    {
                        if (updatedRole.RoleItems[name] == null)
                            updatedRole.RoleItems.Add(so);
                    }
                }
            }
            // An in-memory role from a RemoveRoleUsers request is only rendered with LoadNewRole
            // and never saved. Every other case saves the role and writes the grid again using the
            // posted query filter.
            if (!newrole && string.Equals(Request.Form["PageType"], "RemoveRoleUsers", StringComparison.InvariantCultureIgnoreCase))
            {
                LoadNewRole(updatedRole);
            }
            else
            {
                RoleManager.UpdateRole(updatedRole);
                CriteriaFilter cf = TopQueryBuilder.SetQueryGrid();
                int totalPage = 0;
                string rtn = GetFilterList(cf, out totalPage);

                Response.Write(rtn);
            }
        }
    }

    /// <summary>
    /// Removes items listed in RemoveUsers, saves the role and writes it again. Each ☺-separated
    /// entry is "name;status;type", and only entries whose status equals the localized include text
    /// are processed. The type is matched case-insensitively against the localized user, group and
    /// role texts.
    /// </summary>
    public void RemoveRoleUsers()
    {
        Role updatedRole = RoleManager.GetRole(RoleName);
        updatedRole.Name = RoleName;
        updatedRole.Description = RoleDesc;

        string[] users = GetStringArr(Request.Form["RemoveUsers"], '☺');
        foreach (string user in users)
        {
            string[] userGrps = GetStringArr(user, ';');
            if (string.Equals(userGrps[1], Resources.Management.ddInclude.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.Equals(userGrps[2], Resources.Management.typeUser.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    updatedRole.RoleItems.Remove(new UserItem(userGrps[0]));
                else if (string.Equals(userGrps[2], Resources.Management.typeGroup.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    updatedRole.RoleItems.Remove(new GroupItem(userGrps[0]));
                else if (string.Equals(userGrps[2], Resources.Management.typeRole.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // For the role type, the removal passes a new SmartObjectItem that carries
                    // only the name, so the removal depends on how RoleItems.Remove matches items.
                    SmartObjectItem so = new SmartObjectItem();
                    so.Name = userGrps[0];
                    updatedRole.RoleItems.Remove(so);
                }
            }
        }
        RoleManager.UpdateRole(updatedRole);
        LoadExistingRoles(RoleName);
    }

    /// <summary>
    /// Turns each role item into a nine-column row in GenerateRolesDataTable order. Users and
    /// groups leave the SmartObject columns 4 to 8 null, and item types other than user, group or
    /// SmartObject are skipped. Every row gets the include status and an unselected flag.
    /// </summary>
    public void LoadRoleItems(Role role, ref DataTable dtRoles)
    {
        foreach (RoleItem roleItem in role.RoleItems)
        {
            if (roleItem is UserItem)
            {
                DataRow dr = dtRoles.NewRow();
                dr[0] = false;
                dr[1] = (roleItem as UserItem).Name;
                dr[2] = GetGlobalResourceObject("Management", "ddInclude");
                dr[3] = GetGlobalResourceObject("Management", "typeUser");
                dr[4] = null;
                dr[5] = null;
                dr[6] = null;
                dr[7] = null;
                dr[8] = null;

                dtRoles.Rows.Add(dr);
            }
            else if (roleItem is GroupItem)
            {
                DataRow dr = dtRoles.NewRow();
                dr[0] = false;
                dr[1] = (roleItem as GroupItem).Name;
                dr[2] = GetGlobalResourceObject("Management", "ddInclude");
                dr[3] = GetGlobalResourceObject("Management", "typeGroup");
                dr[4] = null;
                dr[5] = null;
                dr[6] = null;
                dr[7] = null;
                dr[8] = null;

                dtRoles.Rows.Add(dr);
            }
            else if (roleItem is SmartObjectItem)
            {
                SmartObjectItem soItem = (roleItem as SmartObjectItem);
                DataRow dr = dtRoles.NewRow();
                dr[0] = false;
                dr[1] = (roleItem as SmartObjectItem).Name;
                dr[2] = GetGlobalResourceObject("Management", "ddInclude");
                dr[3] = "SmartObject";
                StringBuilder sbInputs = new StringBuilder();
                // Inputs are written as "key☼value☻" for each input, the same format CreateNewRole
                // and UpdateRole read from field 1 of a SmartObject entry. Inputs ID=5 and Dept=HR
                // give "ID☼5☻Dept☼HR☻". Each input value is cast to ValueItem.
                foreach (KeyValuePair<string, RoleItem> pair in soItem.Inputs) sbInputs.Append(String.Format("{0}☼{1}☻", pair.Key, (pair.Value as ValueItem).Value));
                dr[4] = sbInputs.ToString();
                dr[5] = soItem.PropertyName;
                dr[6] = soItem.MethodName;
                dr[7] = soItem.IsList.ToString();
                dr[8] = soItem.Guid.ToString();

                dtRoles.Rows.Add(dr);
            }
        }
    }
    public string BuildRoleDataGrid()
    {
        return string.Empty;
    }

    #endregion

    #region User Methods

    /// <summary>
    /// Searches for users, and for groups when UserName is absent, using the posted GroupName,
    /// UserName and Email, and writes the result as the three-column new-users grid. The userName
    /// argument passed on is empty text.
    /// </summary>
    private void GetUserData()
    {
        DataTable dtUsers = GenerateUsersDataTable(true);
        AddUserDataToTable(ref dtUsers, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", true);

        string writeout = GenerateDataSet(dtUsers, usersNewDataGrid_ItemDataBound, "tbUsers", Unit.Percentage(100));

        Response.Write(writeout);
    }

    /// <summary>
    /// Column layout for the user search grid: name, a Boolean Selected flag and, when
    /// includeFieldType is true, a Type column at index 2.
    /// </summary>
    private DataTable GenerateUsersDataTable(bool includeFieldType)
    {
        DataTable dtUsers = new DataTable();
        dtUsers.Columns.Add("UsersGroups");
        dtUsers.Columns.Add("Selected", Type.GetType("System.Boolean"));
        if (includeFieldType)
        {
            dtUsers.Columns.Add("Type");
        }

        return dtUsers;
    }

    /// <summary>
    /// Adds search results to dt. The user search runs when a name or email is given, and the group
    /// search runs only when name is null, so groups are found only when the UserName field was
    /// absent from the form, because an empty string takes the user branch.
    /// </summary>
    private DataTable AddUserDataToTable(ref DataTable dt, string userName, string group, string name, string desc, string email, string manager, bool includeFieldType)
    {
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(email))
        {
            // Each found user adds a row with the user name. The text "false" is stored in the
            // Boolean Selected column, which converts it to False.
            foreach (IUser user in FindUsers(group, name, desc, email, manager))
            {
                DataRow dr = dt.NewRow();
                string val = user.UserName;
                dr[0] = val;
                dr[1] = "false";
                if (Equals(includeFieldType, true))
                {
                    dr[2] = GetGlobalResourceObject("Management", "typeUser");
                }

                dt.Rows.Add(dr);
            }
            // A user name that starts with "e" in any case also adds the localized Everyone entry
            // as a user row.
            if (name.ToLower().StartsWith("e"))
            {
                DataRow dr = dt.NewRow();
                dr[0] = GetGlobalResourceObject("Management", "typeEveryone");
                dr[1] = false;
                if (Equals(includeFieldType, true))
                {
                    dr[2] = Resources.Management.typeUser;
                }

                dt.Rows.Add(dr);
            }
        }
        if (name != null)
        {
            // Adds the localized anonymous-user entry when its lower-cased text contains userName
            // with any * removed, case-insensitively.
            if (Resources.Management.userAnonymous.ToLower().Contains(userName.Replace("*", "").ToLower()))
            {
                DataRow dr = dt.NewRow();
                dr[0] = Resources.Management.userAnonymous;
                dr[1] = false;
                if (Equals(includeFieldType, true))
                {
                    dr[2] = Resources.Management.typeUser;
                }

                dt.Rows.Add(dr);
            }
        }
        else
        {
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
            {
                foreach (IGroup grp in FindGroups(group, name, desc))
                {
                    DataRow dr = dt.NewRow();
                    string val = grp.GroupID;
                    dr[0] = val;
                    dr[1] = "false";
                    // Group rows always write column 2, so the table must have the Type column
                    // whenever groups can be searched.
                    dr[2] = Resources.Management.typeGroup;

                    dt.Rows.Add(dr);
                }
                // A group search text that starts with "e" adds the localized Everyone entry typed
                // as a group.
                if (group.ToLower().StartsWith("e"))
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = Resources.Management.typeEveryone;
                    dr[1] = false;
                    if (Equals(includeFieldType, true))
                    {
                        dr[2] = Resources.Management.typeGroup;
                    }

                    dt.Rows.Add(dr);
                }
            }
        }
        return dt;
    }

    /// <summary>
    /// Finds users through the user-role server for the posted security label. It asks which
    /// properties that label supports, sets only Name and Email in the criteria, and leaves every
    /// other property null. Empty name or email become null, so they do not filter.
    /// </summary>
    private IUserCollection FindUsers(string group, string name, string desc, string email, string manager)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        email = (!string.IsNullOrEmpty(email)) ? email : null;
        name = (!string.IsNullOrEmpty(name)) ? name : null;
        // UseIntegrated is set again before UsrSvr is first read, because that property chooses
        // the connection overload from it when it connects.
        if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }
        // SecurityLabel must be posted, because Replace on null throws. Colons are removed, so
        // "LBL:" is sent as "LBL".
        foreach (KeyValuePair<string, string> pair in UsrSvr.QueryUserProperties(SecurityLabel.Replace(":", "")))
        {
            if (pair.Key == "Name")
            {
                dict.Add(pair.Key, name);
            }
            else if (pair.Key == "Email")
            {
                dict.Add(pair.Key, email);
            }
            else
            {
                dict.Add(pair.Key, null);
            }
        }

        IUserCollection Users = UsrSvr.FindUsers(null, dict, SecurityLabel.Replace(":", ""));
        return Users;
    }

    /// <summary>
    /// Same lookup pattern as FindUsers for groups, with only the Name criterion set from
    /// groupname, or null when it is empty. The user and desc parameters do not reach the query.
    /// </summary>
    private IGroupCollection FindGroups(string groupname, string user, string desc)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        groupname = (!string.IsNullOrEmpty(groupname)) ? groupname : null;
        if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }
        foreach (KeyValuePair<string, string> pair in UsrSvr.QueryGroupProperties(SecurityLabel.Replace(":", "")))
        {
            if (pair.Key == "Name")
            {
                dict.Add(pair.Key, groupname);
            }
            else
            {
                dict.Add(pair.Key, null);
            }
        }

        IGroupCollection groups = UsrSvr.FindGroups(null, dict, SecurityLabel.Replace(":", ""));
        return groups;
    }

    /// <summary>
    /// Formats the user search grid. Rows whose name contains "$" are hidden and blanked. Other
    /// rows get a name div userName_N, a check box chkSelected_N and a type div Type_N, and N
    /// advances only for visible rows: names a, b$, c give ids 0 and 1 for a and c.
    /// </summary>
    private void usersNewDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = "";
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlGenericControl widget = new HtmlGenericControl();
                widget.TagName = "div";
                widget.Attributes.Add("id", "userName_" + _gridCounter);
                item.Cells[0].Controls.Add(widget);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(40);
                // Once a control is added, the cell renders that control, so the bound text
                // survives only as the div's inner text.
                widget.InnerText = item.Cells[0].Text;
                HtmlInputCheckBox cb = new HtmlInputCheckBox();
                cb.Attributes.Add("id", "chkSelected_" + _gridCounter);
                item.Cells[1].Controls.Add(cb);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[1].Width = Unit.Percentage(20);
                // The bound Boolean shows as "True" or "False", and bool.Parse ignores case, so
                // the check box shows the stored Selected value.
                cb.Checked = bool.Parse(item.Cells[1].Text);
                HtmlGenericControl type = new HtmlGenericControl();
                type.TagName = "div";
                type.Attributes.Add("id", "Type_" + _gridCounter);
                item.Cells[2].Controls.Add(type);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(20);
                type.InnerText = item.Cells[2].Text;

                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }
    /// <summary>
    /// Same layout as the new-users grid for the linked-users grid, but the ids end in Exist so
    /// both grids can be on the client page at once, and the check-box column is zero width and
    /// carries no visible header text.
    /// </summary>
    private void usersLinkedDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = "";
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[1].Width = Unit.Pixel(0);

            item.Cells[2].Text = Resources.Management.hdrType;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlGenericControl widget = new HtmlGenericControl();
                widget.TagName = "div";
                widget.Attributes.Add("id", "userNameExist_" + _gridCounter);
                item.Cells[0].Controls.Add(widget);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(60);
                widget.InnerText = item.Cells[0].Text;
                HtmlInputCheckBox cb = new HtmlInputCheckBox();
                cb.Attributes.Add("id", "chkSelectedExist_" + _gridCounter);
                cb.Style.Add(HtmlTextWriterStyle.Width, "0");
                item.Cells[1].Controls.Add(cb);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[1].Width = Unit.Pixel(0);
                cb.Checked = bool.Parse(item.Cells[1].Text);
                HtmlGenericControl type = new HtmlGenericControl();
                type.TagName = "div";
                type.Attributes.Add("id", "TypeExist_" + _gridCounter);
                item.Cells[2].Controls.Add(type);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(40);
                type.InnerText = item.Cells[2].Text;

                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }

    /// <summary>
    /// Combines the posted UserList and LinkedSO entries with their stored state from the server
    /// for RoleName, and renders them with no function column and a page count of 0. With writeOut
    /// true the markup is written and an empty string returned; otherwise the markup is returned
    /// for the caller to use.
    /// </summary>
    private string AddRolesToMainGrid(bool writeOut)
    {
        DataTable dtActionUserList = UserRoleAccess.GenerateUserRoleDataTable();
        AddRolesToDataTable(ref dtActionUserList);
        AddSOToDataTable(ref dtActionUserList);
        int totalPage = 0;
        CriteriaFilter item = new CriteriaFilter(UserRoleAccess.WorkspaceTable);
        string rolesUserList = FilterToFilterConvertion.BuildDataGrid(dtActionUserList, UserRoleAccess.WorkspaceTable, "", "", item, totalPage, "../../../../", FunctionColumn.None, "", false, 0, 0);
        if (writeOut)
        {
            Response.Write(rolesUserList);
            return "";
        }
        else
            return rolesUserList;
    }

    /// <summary>
    /// Merges the server's rows for each LinkedSO name, then adds rows taken from the posted fields
    /// for names the server did not return, so the stored state takes priority. Each ☺ entry needs
    /// eight ';' fields: name, status, type, inputs, property, method, IsList and GUID, or indexing
    /// throws.
    /// </summary>
    private void AddSOToDataTable(ref DataTable dtRoles)
    {
        string includetext = GetGlobalResourceObject("Management", "ddInclude").ToString();
        string grouptext = GetGlobalResourceObject("Management", "typeGroup").ToString();
        string excludetext = GetGlobalResourceObject("Management", "ddExclude").ToString();
        string usertext = GetGlobalResourceObject("Management", "typeUser").ToString();

        if (!string.IsNullOrEmpty(Request.Form["LinkedSO"]))
        {
            string[] rolesList = GetStringArr(Request.Form["LinkedSO"], '☺');

            using (UserRoleManagement mgmt = new UserRoleManagement(ServerName, ServerPort))
            {

                CriteriaFilter cf = new CriteriaFilter(UserRoleAccess.WorkspaceTable);
                CriteriaColumn col = UserRoleAccess.WorkspaceTable.GetColumn("userName");

                // One OR condition per name on the userName column, so rows matching any posted
                // name are returned.
                foreach (string role in rolesList)
                    cf.OR(col, GetStringArr(role, ';')[0]);

                cf.PageIndex = 0;
                // The page size is one more than the number of names, so every match fits on the
                // first page: 3 names give PageSize 4.
                cf.PageSize = rolesList.Length + 1;

                int tmp;
                string description;
                bool isdynamic;

                dtRoles.Merge(mgmt.GetUserRoleDataTable(RoleName, out tmp, out description, out isdynamic, mgmt.CreateRoleCriteriaFilter(cf, "", ""), usertext, includetext, excludetext, grouptext));
            }

            foreach (string role in rolesList)
            {
                // The target table must have a userName column. Quotes are doubled in the Select
                // expression, as in the other lookups.
                DataRow[] res = dtRoles.Select("userName='" + GetStringArr(role, ';')[0].Replace("'", "''") + "'");
                if (res.Length == 0)
                {
                    string[] sa = GetStringArr(role, ';');
                    DataRow dr = dtRoles.NewRow();
                    dr[0] = false;
                    dr[1] = sa[0];
                    dr[2] = sa[1];
                    dr[3] = sa[2];
                    dr[4] = sa[3];
                    dr[5] = sa[4];
                    dr[6] = sa[5];
                    dr[7] = sa[6];
                    dr[8] = sa[7];

                    dtRoles.Rows.Add(dr);
                }
            }

        }
    }

    /// <summary>
    /// Adds posted SmartObject entries in the same eight-field format as AddSOToDataTable without
    /// asking the server, and skips names already in the table.
    /// </summary>
    private void AddLinkedSOToDataTable(ref DataTable dt, string[] existSO)
    {
        foreach (string roles in existSO)
        {
            DataRow[] res = dt.Select("userName='" + GetStringArr(roles, ';')[0].Replace("'", "''") + "'");
            if (res.Length == 0)
            {
                string[] sa = GetStringArr(roles, ';');
                DataRow dr = dt.NewRow();
                dr[0] = false;
                dr[1] = sa[0];
                dr[2] = sa[1];
                dr[3] = sa[2];
                dr[4] = sa[3];
                dr[5] = sa[4];
                dr[6] = sa[5];
                dr[7] = sa[6];
                dr[8] = sa[7];

                dt.Rows.Add(dr);
            }
        }
    }

    /// <summary>
    /// Adds posted linked-role entries "name;status;type" as rows with Selected false, and skips
    /// names already in the table. Each entry must have all three fields.
    /// </summary>
    private void AddLinkedRolesToDatatable(ref DataTable dt, string[] roles)
    {
        foreach (string roleName in roles)
        {
            DataRow[] res = dt.Select("userName='" + GetStringArr(roleName, ';')[0].ToString().Replace("'", "''") + "'");
            if (res.Length == 0)
            {
                string[] sa = GetStringArr(roleName, ';');
                DataRow dr = dt.NewRow();
                dr[0] = false;
                dr[1] = sa[0];
                dr[2] = sa[1];
                dr[3] = sa[2];

                dt.Rows.Add(dr);
            }
        }
    }

    /// <summary>
    /// Same merge as AddSOToDataTable for UserList entries "name;type". Names the server does not
    /// return become new rows with status true, so "alice;User" gives false, alice, True, User.
    /// "ampersand" is turned into "&amp;" first, as in the other user lists.
    /// </summary>
    private void AddRolesToDataTable(ref DataTable dtRoles)
    {
        string includetext = GetGlobalResourceObject("Management", "ddInclude").ToString();
        string grouptext = GetGlobalResourceObject("Management", "typeGroup").ToString();
        string excludetext = GetGlobalResourceObject("Management", "ddExclude").ToString();
        string usertext = GetGlobalResourceObject("Management", "typeUser").ToString();

        if (!string.IsNullOrEmpty(Request.Form["UserList"]))
        {
            string[] usersList = GetStringArr(Request.Form["UserList"].Replace("ampersand", "&"), '☺');

            using (UserRoleManagement mgmt = new UserRoleManagement(ServerName, ServerPort))
            {

                CriteriaFilter cf = new CriteriaFilter(UserRoleAccess.WorkspaceTable);
                CriteriaColumn col = UserRoleAccess.WorkspaceTable.GetColumn("userName");

                foreach (string user in usersList)
                    cf.OR(col, GetStringArr(user, ';')[0]);

                int tmp;
                string description;
                bool isdynamic;

                cf.PageIndex = 0;
                cf.PageSize = usersList.Length + 1;

                dtRoles.Merge(mgmt.GetUserRoleDataTable(RoleName, out tmp, out description, out isdynamic, mgmt.CreateRoleCriteriaFilter(cf, "", ""), usertext, includetext, excludetext, grouptext));
            }

            foreach (string user in usersList)
            {
                DataRow[] res = dtRoles.Select("userName='" + GetStringArr(user, ';')[0].Replace("'", "''") + "'");
                if (res.Length == 0)
                {
                    DataRow dr = dtRoles.NewRow();
                    dr[0] = false;
                    dr[1] = GetStringArr(user, ';')[0];
                    dr[2] = true;
                    dr[3] = GetStringArr(user, ';')[1];

                    dtRoles.Rows.Add(dr);
                }
            }

        }
    }
    
    /// <summary>
    /// Formats the nine-column role grid built by GenerateRolesDataTable. The first four columns
    /// are visible as a check box, name, status and type. Columns 4 to 8 carry a SmartObject's
    /// inputs, property, method, IsList and GUID in hidden divs (inputs_N, prop_N, meth_N, list_N,
    /// guid_N) for the client to read.
    /// </summary>
    private void rolesMainDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = "";
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[0].VerticalAlign = VerticalAlign.Top;

            item.Cells[1].Text = Resources.Management.hdrUserGroup;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[2].Text = Resources.Management.hdrStatus;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[3].Text = Resources.Management.hdrType;
            item.Cells[3].Font.Bold = false;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

            // The SmartObject columns get empty, zero-width headers, so only Selected, name,
            // status and type show a header.
            item.Cells[4].Text = "";
            item.Cells[4].Font.Bold = false;
            item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[4].Width = Unit.Pixel(0);

            item.Cells[5].Text = "";
            item.Cells[5].Font.Bold = false;
            item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[5].Width = Unit.Pixel(0);

            item.Cells[6].Text = "";
            item.Cells[6].Font.Bold = false;
            item.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[6].Width = Unit.Pixel(0);

            item.Cells[7].Text = "";
            item.Cells[7].Font.Bold = false;
            item.Cells[7].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[7].Width = Unit.Pixel(0);

            item.Cells[8].Text = "";
            item.Cells[8].Font.Bold = false;
            item.Cells[8].HorizontalAlign = HorizontalAlign.Right;
            item.Cells[8].VerticalAlign = VerticalAlign.Top;
            item.Cells[8].Width = Unit.Pixel(0);
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlInputCheckBox cb = new HtmlInputCheckBox();
                cb.Attributes.Add("id", "chkSelected_" + _gridCounter);
                // Each check box calls the client's EnableRemoveButton when clicked. Its initial
                // state is parsed from column 0, where LoadRoleItems stores false, which reads
                // back as "False".
                cb.Attributes.Add("onclick", "javascript:EnableRemoveButton();");
                item.Cells[0].Controls.Add(cb);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[0].Width = Unit.Percentage(10);
                cb.Checked = bool.Parse(item.Cells[0].Text);
                HtmlGenericControl usergroup = new HtmlGenericControl();
                usergroup.TagName = "div";
                usergroup.Attributes.Add("id", "userName_" + _gridCounter);
                item.Cells[1].Controls.Add(usergroup);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Percentage(35);
                usergroup.InnerText = item.Cells[1].Text;
                HtmlGenericControl status = new HtmlGenericControl();
                status.TagName = "div";
                status.Attributes.Add("id", "roleStatus_" + _gridCounter);
                item.Cells[2].Controls.Add(status);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(35);
                status.InnerText = item.Cells[2].Text;
                HtmlGenericControl type = new HtmlGenericControl();
                type.TagName = "div";
                type.Attributes.Add("id", "Type_" + _gridCounter);
                item.Cells[3].Controls.Add(type);
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[3].Width = Unit.Percentage(20);
                type.InnerText = item.Cells[3].Text;
                HtmlGenericControl hgcInputs = new HtmlGenericControl();
                hgcInputs.TagName = "div";
                hgcInputs.Attributes.Add("id", "inputs_" + _gridCounter);
                hgcInputs.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[4].Controls.Add(hgcInputs);
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[4].Width = Unit.Percentage(0);
                // An empty or null cell is bound as "&nbsp;". It is cleared so the hidden div
                // carries an empty string instead of that entity, and the same step is repeated
                // for the other hidden columns.
                if (item.Cells[4].Text == "&nbsp;")
                    item.Cells[4].Text = "";
                hgcInputs.InnerText = item.Cells[4].Text;
                HtmlGenericControl hgcProp = new HtmlGenericControl();
                hgcProp.TagName = "div";
                hgcProp.Attributes.Add("id", "prop_" + _gridCounter);
                hgcProp.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[5].Controls.Add(hgcProp);
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[5].Width = Unit.Percentage(0);
                if (item.Cells[5].Text == "&nbsp;")
                    item.Cells[5].Text = "";
                hgcProp.InnerText = item.Cells[5].Text;
                HtmlGenericControl hgcMeth = new HtmlGenericControl();
                hgcMeth.TagName = "div";
                hgcMeth.Attributes.Add("id", "meth_" + _gridCounter);
                hgcMeth.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[6].Controls.Add(hgcMeth);
                item.Cells[6].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[6].Width = Unit.Percentage(0);
                if (item.Cells[6].Text == "&nbsp;")
                    item.Cells[6].Text = "";
                hgcMeth.InnerText = item.Cells[6].Text;
                HtmlGenericControl hgcList = new HtmlGenericControl();
                hgcList.TagName = "div";
                hgcList.Attributes.Add("id", "list_" + _gridCounter);
                hgcList.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[7].Controls.Add(hgcList);
                item.Cells[7].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[7].Width = Unit.Percentage(0);
                if (item.Cells[7].Text == "&nbsp;")
                    item.Cells[7].Text = "";
                hgcList.InnerText = item.Cells[7].Text;
                HtmlGenericControl hgcGuid = new HtmlGenericControl();
                hgcGuid.TagName = "div";
                hgcGuid.Attributes.Add("id", "guid_" + _gridCounter);
                hgcGuid.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[8].Controls.Add(hgcGuid);
                item.Cells[8].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[8].Width = Unit.Percentage(0);
                if (item.Cells[8].Text == "&nbsp;")
                    item.Cells[8].Text = "";
                hgcGuid.InnerText = item.Cells[8].Text;

                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }

    /// <summary>
    /// Column order for role rows: Selected, name, status, type, then the five SmartObject columns.
    /// LoadRoleItems writes by these indexes, and rolesMainDataGrid_ItemDataBound reads the same
    /// cell positions. All columns are untyped strings.
    /// </summary>
    private DataTable GenerateRolesDataTable()
    {
        DataTable dtRoles = new DataTable();
        dtRoles.Columns.Add("Selected");
        dtRoles.Columns.Add("UsersGroups");
        dtRoles.Columns.Add("Status");
        dtRoles.Columns.Add("RoleType");
        dtRoles.Columns.Add("Inputs");
        dtRoles.Columns.Add("PropertyName");
        dtRoles.Columns.Add("MethodName");
        dtRoles.Columns.Add("IsList");
        dtRoles.Columns.Add("GUID");

        return dtRoles;
    }

    /// <summary>
    /// Formats a three-column user, status and type grid using the same id and "$"-hiding scheme as
    /// the other user grids, with a status_N div for the status.
    /// </summary>
    private void usersrolesDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = Resources.Management.hdrStatus;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[2].Text = Resources.Management.hdrType;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlGenericControl widget = new HtmlGenericControl();
                widget.TagName = "div";
                widget.Attributes.Add("id", "userName_" + _gridCounter);
                item.Cells[0].Controls.Add(widget);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(40);
                widget.InnerText = item.Cells[0].Text;
                HtmlGenericControl status = new HtmlGenericControl();
                status.TagName = "div";
                status.Attributes.Add("id", "status_" + _gridCounter);
                item.Cells[2].Controls.Add(status);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(20);
                status.InnerText = item.Cells[2].Text;
                HtmlGenericControl type = new HtmlGenericControl();
                type.TagName = "div";
                type.Attributes.Add("id", "Type_" + _gridCounter);
                item.Cells[3].Controls.Add(type);
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[3].Width = Unit.Percentage(20);
                type.InnerText = item.Cells[2].Text;

                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }

    /// <summary>
    /// The LoadRoleUsers PageType is dispatched here, and the request gets an empty response.
    /// </summary>
    private void LoadRoleUsers()
    {
    }

    #endregion

    /// <summary>
    /// A role that is still found among the workflow server's roles is not deleted. Instead the
    /// exception is raised and written by Page_Load as a pageexception. Otherwise the role is
    /// deleted by the GUID from RoleGuid, which must be valid GUID text, together with its name.
    /// </summary>
    private void DeleteRole()
    {
        bool hasDependancy = CheckRoleDependancies(Request.Form["RoleName"]);
        if (!hasDependancy) RoleManager.DeleteRole(new Guid(Request.Form["RoleGuid"]), Request.Form["RoleName"]);
        else throw new Exception("Role has dependancies. Cannot delete.");
    }

    /// <summary>
    /// Returns true when a role with this name is found on the workflow management server. In Forms
    /// mode it connects with the CurrentUser, Access and SecurityLabel values of the user profile;
    /// otherwise it uses the plain server and port. An empty role collection, or an indexer that
    /// throws, counts as no dependency.
    /// </summary>
    private bool CheckRoleDependancies(string roleName)
    {
        SourceCode.Workflow.Management.WorkflowManagementServer _WFMgmt = null;

        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            _WFMgmt = new SourceCode.Workflow.Management.WorkflowManagementServer(ServerName, uint.Parse(ServerPort), System.Web.HttpContext.Current.Profile["CurrentUser"].ToString(), System.Web.HttpContext.Current.Profile["Access"].ToString(), System.Web.HttpContext.Current.Profile["SecurityLabel"].ToString(), true);
        else
            _WFMgmt = new SourceCode.Workflow.Management.WorkflowManagementServer(ServerName, uint.Parse(ServerPort));
        _WFMgmt.Open();

        SourceCode.Workflow.Management.Roles roles = _WFMgmt.GetRoles("");
        if (roles.Count > 0)
        {

            try
            {
                if (roles[roleName] != null)
                {
                    return true;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    #region LoadSmartObjectData
    /// <summary>
    /// Writes a select element "sos" that lists every SmartObject sorted by the explorer, preceded
    /// by "(None)". Option text is the display name, the value is the system name, and a guid
    /// attribute holds the SmartObject's GUID. Changing the selection calls the client's
    /// LoadSmartObjectData.
    /// </summary>
    private void LoadSmartObjects()
    {
        SmartObjectManagementServer mgmt = null;

        try
        {
            mgmt = new SmartObjectManagementServer();
            WindowsImpersonationContext imp = null;
            // Outside Forms mode the Windows user is impersonated only while the connection opens,
            // then impersonation is undone, so later calls run on the opened connection.
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                imp = Impersonate();
            }
            mgmt.CreateConnection();
            mgmt.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (imp != null)
                imp.Undo();

            SmartObjectExplorer se = mgmt.GetSmartObjects();

            HtmlSelect dlField = new HtmlSelect();
            dlField.ID = "sos";
            dlField.Items.Add("(None)");
            dlField.SelectedIndex = 0;
            dlField.Attributes.Add("onchange", "javascript:LoadSmartObjectData();");
            dlField.Attributes.Add("class", "controls");
            dlField.Style.Add("width", "80%");
            se.SmartObjects.Sort();
            foreach (SmartObjectInfo smartObject in se.SmartObjects)
            {
                ListItem listItem = new ListItem();
                listItem.Text = smartObject.Metadata.DisplayName;
                listItem.Value = smartObject.Name;
                listItem.Attributes.Add("title", smartObject.Metadata.DisplayName);
                listItem.Attributes.Add("guid", smartObject.Guid.ToString());

                dlField.Items.Add(listItem);
            }

            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter hw = new HtmlTextWriter(sw);
            dlField.RenderControl(hw);
            string writeout = sw.ToString();

            Response.Write(writeout);
        }
        finally
        {
            // The client is disposed even when listing fails. The exception still propagates to
            // Page_Load's catch.
            ConnectionClass.DisposeOfBaseApi(mgmt);
        }
    }

    /// <summary>
    /// Casts the request identity to WindowsIdentity. Under Forms authentication the cast throws,
    /// which is why callers call this only when authenticationMode is not Forms.
    /// </summary>
    private static WindowsImpersonationContext Impersonate()
    {
        IIdentity ii = HttpContext.Current.User.Identity;
        WindowsIdentity wi = (WindowsIdentity)ii;
        return wi.Impersonate();
    }

    /// <summary>
    /// Writes the table tbSOData for the SmartObject named in SOName. The first row holds the
    /// method dropdown ddSOMethods, and the second, hidden row holds the property dropdown
    /// ddSOProps. Both dropdowns start with "(None)" valued -1.
    /// </summary>
    private void LoadSmartObjectData()
    {
        SmartObjectClientServer client = null;
        try
        {
            client = new SmartObjectClientServer();
            client.CreateConnection();
            WindowsImpersonationContext imp = null;
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                imp = Impersonate();
            }

            client.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (imp != null)
                imp.Undo();

            string[] roleItems = new[] { Request.Form["SOName"] };
            using (SmartObject so = client.GetSmartObject(roleItems[0]))
            {
                HtmlTable hTable = new HtmlTable();
                hTable.ID = "tbSOData";
                hTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                hTable.Width = "100%";
                hTable.CellPadding = 2;
                hTable.CellSpacing = 0;
                hTable.Style.Add(HtmlTextWriterStyle.ZIndex, "15000");
                HtmlTableRow hRow = new HtmlTableRow();
                HtmlTableRow hRow1 = new HtmlTableRow();
                hRow1.ID = "SmartObjectRow2";
                hRow1.Style.Add("display", "none");
                HtmlSelect methodselect = new HtmlSelect();
                methodselect.Attributes.Add("id", "ddSOMethods");
                methodselect.Attributes.Add("class", "controls");
                methodselect.Style.Add("width", "80%");
                HtmlSelect propSelect = new HtmlSelect();
                propSelect.Attributes.Add("id", "ddSOProps");
                propSelect.Attributes.Add("onchange", "javascript:displaytbSOData2()");
                propSelect.Style.Add("width", "80%");
                propSelect.Attributes.Add("class", "controls");
                HtmlTableCell hCell = new HtmlTableCell();
                HtmlTableCell hCell1 = new HtmlTableCell();
                HtmlTableCell hCell2 = new HtmlTableCell();
                HtmlTableCell hCell3 = new HtmlTableCell();
                hCell.Width = "25%";
                hCell.Align = "left";
                hCell1.Width = "25%";
                hCell1.Align = "left";
                hCell2.Width = "60%";
                hCell2.Align = "left";
                hCell3.Width = "60%";
                hCell3.Align = "left";

                methodselect.Attributes.Add("onchange", "javascript:LoadSORequirePropsAndInputs(this);");
                methodselect.Items.Add(new ListItem("(None)", "-1"));
                // Ordinary methods are listed first with listmethod="false", then list methods
                // with listmethod="true". Each option's id and value are the method's system name,
                // so the client can tell the kinds apart when it requests the inputs.
                foreach (SmartMethod m in so.Methods)
                {
                    ListItem item = new ListItem();
                    item.Text = m.Metadata.DisplayName;
                    item.Value = m.Name;
                    item.Attributes.Add("listmethod", "false");
                    item.Attributes.Add("id", m.Name);
                    methodselect.Items.Add(item);
                }
                foreach (SmartListMethod m in so.ListMethods)
                {
                    ListItem item = new ListItem();
                    item.Text = m.Metadata.DisplayName;
                    item.Value = m.Name;
                    item.Attributes.Add("listmethod", "true");
                    item.Attributes.Add("id", m.Name);
                    methodselect.Items.Add(item);
                }
                System.IO.StringWriter sw2 = new System.IO.StringWriter();
                HtmlTextWriter hw2 = new HtmlTextWriter(sw2);
                methodselect.RenderControl(hw2);
                string ddMeth = sw2.ToString();
                hCell.InnerHtml = Resources.Management.lblMethodName;
                hCell2.InnerHtml = ddMeth;
                propSelect.Items.Add(new ListItem("(None)", "-1"));
                foreach (SmartProperty sp in so.Properties)
                {
                    ListItem item = new ListItem();
                    item.Text = sp.Metadata.DisplayName;
                    item.Value = sp.Name;
                    propSelect.Items.Add(item);
                }
                // The "(None)" property is preselected, so no property is chosen until the user
                // picks one and the client's displaytbSOData2 runs.
                propSelect.Items[0].Selected = true;
                sw2 = new System.IO.StringWriter();
                hw2 = new HtmlTextWriter(sw2);
                propSelect.RenderControl(hw2);
                string ddProp = sw2.ToString();
                hCell1.InnerHtml = Resources.Management.lblPropertyName;
                hCell3.InnerHtml = ddProp;
                hRow.Cells.Add(hCell);
                hRow.Cells.Add(hCell2);
                hRow1.Cells.Add(hCell1);
                hRow1.Cells.Add(hCell3);
                hTable.Rows.Add(hRow);
                hTable.Rows.Add(hRow1);

                HtmlTableRow tRow = new HtmlTableRow();
                System.IO.StringWriter sw = new System.IO.StringWriter();
                HtmlTextWriter hw = new HtmlTextWriter(sw);
                hTable.RenderControl(hw);
                string widget2 = sw.ToString();

                Response.Write(widget2);

            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(client);
        }
    }

    /// <summary>
    /// Writes the hidden table tbSOData2 with one row per input property of the method named in
    /// SOMethod. The posted IsList flag decides whether list methods or ordinary methods are
    /// searched. Each row has a label, a required marker, a text box prop_N and a cell prop_req_N.
    /// </summary>
    private void LoadSmartObjectRequiredInputsAndProperties()
    {
        SmartObjectClientServer client = null;

        try
        {
            client = new SmartObjectClientServer();
            client.CreateConnection();
            WindowsImpersonationContext imp = null;
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                imp = Impersonate();
            }

            client.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (imp != null)
                imp.Undo();

            string[] roleItems = new[] { Request.Form["SOName"] };
            using (SmartObject so = client.GetSmartObject(roleItems[0]))
            {
                HtmlTable hTable = new HtmlTable();
                hTable.ID = "tbSOData2";
                hTable.Width = "100%";
                hTable.Style.Add("display", "none");
                hTable.CellPadding = 1;
                hTable.CellSpacing = 0;
                HtmlInputText tbSOProp;

                HtmlTableRow hRow = new HtmlTableRow();
                // IsList must be posted as a boolean, or bool.Parse throws and the error reaches
                // Page_Load's catch.
                if (bool.Parse(Request.Form["IsList"]))
                {
                    foreach (SmartListMethod slm in so.ListMethods)
                    {
                        if (slm.Name == Request.Form["SOMethod"])
                        {
                            foreach (SmartProperty sp in slm.InputProperties)
                            {
                                hRow = new HtmlTableRow();
                                HtmlTableCell hCell1 = new HtmlTableCell();
                                HtmlTableCell hCell2 = new HtmlTableCell();
                                HtmlTableCell hCell3 = new HtmlTableCell();
                                HtmlTableCell hCell4 = new HtmlTableCell();
                                hCell1.InnerText = sp.Metadata.DisplayName + ":";
                                // The label cell keeps the property's system name in a data_name_N
                                // attribute and has the id propname_N, so the client can pair each
                                // text box prop_N with its property.
                                hCell1.Attributes.Add("data_name_" + _gridCounter, sp.Name);
                                hCell1.Attributes.Add("id", "propname_" + _gridCounter);
                                hCell1.Width = "27%";
                                hRow.Cells.Add(hCell1);

                                // The required marker image is shown when the RequiredProperties
                                // indexer returns without throwing. If the lookup throws, a blank
                                // cell is used instead.
                                try
                                {
                                    SmartProperty reqProp = slm.RequiredProperties[sp.Name];

                                    hCell2 = new HtmlTableCell();
                                    hCell2.InnerHtml = "<img style=\"vertical-align: top; width: 5px; height: 20px;\" src=\"../../../../Images/ReportWizard/required.gif\" alt=\"\" />";
                                    hCell2.Width = "2%";
                                    hCell2.Align = "right";
                                    hRow.Cells.Add(hCell2);
                                    hTable.Rows.Add(hRow);
                                }
                                catch
                                {
                                    hCell2 = new HtmlTableCell();
                                    hCell2.InnerHtml = "&nbsp;";
                                    hCell2.Width = "2%";
                                    hRow.Cells.Add(hCell2);
                                }

                                hCell3 = new HtmlTableCell();
                                hCell3.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");

                                tbSOProp = new HtmlInputText();
                                tbSOProp.Style.Add(HtmlTextWriterStyle.Width, "320px");
                                tbSOProp.ID = "prop_" + _gridCounter;
                                tbSOProp.Style.Add(HtmlTextWriterStyle.Height, "16px");
                                tbSOProp.Attributes.Add("class", "controls");
                                hCell3.Controls.Add(tbSOProp);
                                hCell3.Width = "56%";
                                hCell3.Align = "left";
                                hRow.Cells.Add(hCell3);

                                hCell4 = new HtmlTableCell();
                                hCell4.Width = "15%";
                                hCell4.Attributes.Add("id", "prop_req_" + _gridCounter);
                                hCell4.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                                hCell4.InnerText = "";
                                // The required_N attribute, holding the localized "required"
                                // label, is set only when the method has required properties and
                                // this property is one of them.
                                if (slm.RequiredProperties.Count > 0)
                                {
                                    if (slm.RequiredProperties[sp.Name] != null)
                                    {
                                        hCell4.Attributes.Add("required_" + _gridCounter, Resources.Management.lblRequired);
                                    }
                                }
                                hRow.Cells.Add(hCell4);
                                hTable.Rows.Add(hRow);
                                // One counter step per input row, so three inputs give propname_0
                                // to propname_2 and prop_0 to prop_2 when the counter starts at 0.
                                _gridCounter++;
                            }
                        }
                    }
                }
                else
                {
                    foreach (SmartMethod sm in so.Methods)
                    {
                        if (sm.Name == Request.Form["SOMethod"])
                        {
                            foreach (SmartProperty sp in sm.InputProperties)
                            {
                                hRow = new HtmlTableRow();
                                HtmlTableCell hCell1 = new HtmlTableCell();
                                HtmlTableCell hCell2 = new HtmlTableCell();
                                HtmlTableCell hCell3 = new HtmlTableCell();
                                HtmlTableCell hCell4 = new HtmlTableCell();
                                hCell1.InnerText = sp.Metadata.DisplayName + ":";
                                hCell1.Attributes.Add("data_name_" + _gridCounter, sp.Name);
                                hCell1.Attributes.Add("id", "propname_" + _gridCounter);
                                hCell1.Width = "27%";
                                hRow.Cells.Add(hCell1);

                                try
                                {
                                    SmartProperty reqProp = sm.RequiredProperties[sp.Name];

                                    hCell2 = new HtmlTableCell();
                                    hCell2.InnerHtml = "<img style=\"vertical-align: top; width: 5px; height: 20px;\" src=\"../../../../Images/ReportWizard/required.gif\" alt=\"\" />";
                                    hCell2.Width = "2%";
                                    hCell2.Align = "right";
                                    hRow.Cells.Add(hCell2);
                                }
                                catch
                                {
                                    hCell2 = new HtmlTableCell();
                                    hCell2.InnerHtml = "&nbsp;";
                                    hCell2.Width = "2%";
                                    hRow.Cells.Add(hCell2);
                                }

                                hCell4 = new HtmlTableCell();

                                tbSOProp = new HtmlInputText();
                                tbSOProp.Style.Add(HtmlTextWriterStyle.Width, "320px");
                                tbSOProp.ID = "prop_" + _gridCounter;
                                tbSOProp.Style.Add(HtmlTextWriterStyle.Height, "16px");
                                tbSOProp.Attributes.Add("class", "controls");


                                hCell4.Controls.Add(tbSOProp);
                                hCell4.Width = "56%";
                                hCell4.Align = "left";
                                hRow.Cells.Add(hCell4);

                                hCell3 = new HtmlTableCell();
                                hCell3.Width = "15%";
                                hCell3.Attributes.Add("id", "prop_req_" + _gridCounter);
                                hCell3.InnerText = "";
                                if (sm.RequiredProperties.Count > 0)
                                {
                                    if (sm.RequiredProperties[sp.Name] != null)
                                    {
                                        hCell3.Attributes.Add("required_" + _gridCounter, Resources.Management.lblRequired);
                                    }
                                }
                                hRow.Cells.Add(hCell3);
                                hTable.Rows.Add(hRow);
                                _gridCounter++;
                            }
                        }
                    }
                }

                
                System.IO.StringWriter sw = new System.IO.StringWriter();
                HtmlTextWriter hw = new HtmlTextWriter(sw);
                hTable.RenderControl(hw);
                string widget2 = sw.ToString();

                Response.Write(widget2);
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(client);
        }
    }

    /// <summary>
    /// Rebuilds the role grid from everything posted: linked roles, linked SmartObjects, users, and
    /// the new SmartObject when Inputs is posted. Entries already in the table are skipped, so
    /// earlier sources win over later ones. UserList must be posted, because Replace is called on
    /// it before any emptiness check.
    /// </summary>
    private void AddSmartObjectToGrid()
    {
        DataTable dtGroupRole = UserRoleAccess.GenerateUserRoleDataTable();
        string soName = Request.Form["SOName"];
        string status = Request.Form["Status"];
        string type = Resources.Management.lblSmartObject.Replace(":", "");
        string prop = Request.Form["SOProperty"];
        string meth = Request.Form["SOMethod"];
        string isList = Request.Form["IsList"];
        string guid = Request.Form["GUID"];
        string userList = Request.Form["UserList"].Replace("ampersand", "&");
        if (!string.IsNullOrEmpty(Request.Form["LinkedRoles"])) AddLinkedRolesToDatatable(ref dtGroupRole, GetStringArr(Request.Form["LinkedRoles"], '☺'));
        if (!string.IsNullOrEmpty(Request.Form["LinkedSO"])) AddLinkedSOToDataTable(ref dtGroupRole, GetStringArr(Request.Form["LinkedSO"], '☺'));
        if (!string.IsNullOrEmpty(Request.Form["UserList"])) AddRolesToDataTable(ref dtGroupRole);
        if (!string.IsNullOrEmpty(Request.Form["Inputs"]))
        {
            AddSOToDataTable(ref dtGroupRole, soName, status, type, Request.Form["Inputs"], prop, meth, isList, guid);
        }
        int totalPage = 0;
        CriteriaFilter item = new CriteriaFilter(UserRoleAccess.WorkspaceTable);

        string roleGroup = FilterToFilterConvertion.BuildDataGrid(dtGroupRole, UserRoleAccess.WorkspaceTable, "", "", item, totalPage, "../../../../", FunctionColumn.None, "", false, 0, 0);
        Response.Write(roleGroup + "<asp:HiddenField ID='hdnEditMode' runat='server' Value='true' /> ");
    }

    /// <summary>
    /// Adds the named SmartObject once. It first merges any rows the server has for that name under
    /// RoleName. If the server returned none, it adds a row from the posted values with status true
    /// and the localized SmartObject label, with its colon removed, as the type. An empty name adds
    /// nothing.
    /// </summary>
    private void AddSOToDataTable(ref DataTable dt, string soName, string status, string type, string inputs, string prop, string meth, string list, string guid)
    {
        if (string.IsNullOrEmpty(soName)) return;
        DataRow[] res;
        using (UserRoleManagement mgmt = new UserRoleManagement(ServerName, ServerPort))
        {

            CriteriaFilter cf = new CriteriaFilter(UserRoleAccess.WorkspaceTable);
            CriteriaColumn col = UserRoleAccess.WorkspaceTable.GetColumn("userName");
            cf.OR(col, soName);
            int tmp;
            string description;
            bool isdynamic;
            string includetext = GetGlobalResourceObject("Management", "ddInclude").ToString();
            string grouptext = GetGlobalResourceObject("Management", "typeGroup").ToString();
            string excludetext = GetGlobalResourceObject("Management", "ddExclude").ToString();
            string usertext = GetGlobalResourceObject("Management", "typeUser").ToString();

            dt.Merge(mgmt.GetUserRoleDataTable(RoleName, out tmp, out description, out isdynamic, mgmt.CreateRoleCriteriaFilter(cf, "", ""), usertext, includetext, excludetext, grouptext));
        }
        res = dt.Select("userName='" + soName.Replace("'", "''") + "'");
        if (res.Length == 0)
        {
            DataRow dr = dt.NewRow();
            dr[0] = false;
            dr[1] = soName;
            dr[2] = true;
            // The type text is the resource label with every colon removed, so a label ending in
            // ":" loses only that colon.
            dr[3] = Resources.Management.lblSmartObject.Replace(":", "");
            dr[4] = inputs;
            dr[5] = prop;
            dr[6] = meth;
            dr[7] = list;
            dr[8] = guid;

            dt.Rows.Add(dr);
        }
    }

    #endregion

    #region License manager methods
    private enum LicenseType
    {
        Trial,
        SeatCALPerpetual,
        SeatCALSubscription
    }

    /// <summary>
    /// Reads the server's license key table, reshapes it into the ten display columns, and writes
    /// it as the tbLicenseDetails grid. Errors are thrown again as a new exception with the same
    /// message and reach Page_Load's catch.
    /// </summary>
    private void GetLicenseDetails()
    {
        SourceCode.Hosting.Client.LicenseManagementAPI apiMgmt = null;
        try
        {
            apiMgmt = new SourceCode.Hosting.Client.LicenseManagementAPI();
            apiMgmt.CreateConnection();
            apiMgmt.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            string systemKey = string.Empty;

            DataTable origModleDatatable = apiMgmt.GetLicenseKeysTable();

            DataTable dtLicenseKeys = GenerateLicenseModelDataTable(origModleDatatable, "");
            
            string widget = GenerateDataSet(dtLicenseKeys, licenseDataGrid_ItemDataBound, "tbLicenseDetails", Unit.Percentage(100));

            Response.Write(widget);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(apiMgmt);
        }
    }

    /// <summary>
    /// Builds one display row per source row. Column 8 of the source names the license kind:
    /// "Evaluation" becomes a trial row, and "Software" becomes a subscription or a perpetual row
    /// depending on the boolean in column 12. Rows of any other kind are left out, and for Software
    /// rows column 12 must parse as a boolean.
    /// </summary>
    private DataTable GenerateLicenseModelDataTable(DataTable origModel, string systemKey)
    {
        DataTable dtUsers = new DataTable();
        dtUsers.Columns.Add("LicenseID");
        dtUsers.Columns.Add("LicensedProduct");
        dtUsers.Columns.Add("LicenseType");
        dtUsers.Columns.Add("LicenseKey");
        dtUsers.Columns.Add("SystemKey");
        dtUsers.Columns.Add("LicensedUsers");
        dtUsers.Columns.Add("LicensedProcessors");
        dtUsers.Columns.Add("ExpiryDate");
        dtUsers.Columns.Add("HostServerName");
        dtUsers.Columns.Add("HostServerPort");
        foreach (DataRow lm in origModel.Rows)
        {
            switch (lm[8].ToString())
            {
                case "Evaluation":
                    AddTrialLicenseModelTable(ref dtUsers, lm, systemKey);
                    break;
                case "Software":
                    if (Boolean.Parse(lm[12].ToString()))
                    {
                        AddSubscriptionLicenseModelTable(ref dtUsers, lm, systemKey);
                    }
                    else
                    {
                        AddPerpetualLicenseModelTable(ref dtUsers, lm, systemKey);
                    }
                    break;
            }
        }
        return dtUsers;
    }

    /// <summary>
    /// Source columns map as: 0 id, 7 product, 3 license key, 6 system key, 11 expiry, 4 host
    /// server, 5 port. Trial rows leave the user and processor counts empty.
    /// </summary>
    private void AddTrialLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];
        dr[1] = origModel[7];
        dr[2] = "Trial";
        dr[3] = origModel[3];
        dr[4] = origModel[6];
        dr[5] = "";
        dr[6] = "";
        dr[7] = origModel[11];
        dr[8] = origModel[4];
        dr[9] = origModel[5];

        dt.Rows.Add(dr);
    }
    /// <summary>
    /// Perpetual rows carry the user count from column 9 and the processor count from column 10,
    /// and leave the expiry empty. A DBNull value converts to empty text, so missing counts become
    /// empty strings.
    /// </summary>
    private void AddPerpetualLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];
        dr[1] = origModel[7];
        dr[2] = "Seat CAL Perpetual";
        dr[3] = origModel[3];
        dr[4] = origModel[6];
        dr[5] = !string.IsNullOrEmpty(origModel[9].ToString()) ? origModel[9].ToString() : "";
        dr[6] = !string.IsNullOrEmpty(origModel[10].ToString()) ? origModel[10].ToString() : "";
        dr[7] = "";
        dr[8] = origModel[4];
        dr[9] = origModel[5];

        dt.Rows.Add(dr);
    }
    /// <summary>
    /// Subscription rows fill every column: the user and processor counts as in the perpetual rows,
    /// plus the expiry from column 11.
    /// </summary>
    private void AddSubscriptionLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];
        dr[1] = origModel[7];
        dr[2] = "Seat CAL Subscription";
        dr[3] = origModel[3];
        dr[4] = origModel[6];
        dr[5] = !string.IsNullOrEmpty(origModel[9].ToString()) ? origModel[9].ToString() : "";
        dr[6] = !string.IsNullOrEmpty(origModel[10].ToString()) ? origModel[10].ToString() : "";
        dr[7] = origModel[11];
        dr[8] = origModel[4];
        dr[9] = origModel[5];

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Formats the license grid. The id, host server and port stay in hidden divs, and every
    /// visible div calls the client's selectLicenseToEdit with the row number N. Id, product, type
    /// and key are read from the bound row; the other columns are read from the cell text, where
    /// "&amp;nbsp;" becomes empty.
    /// </summary>
    private void licenseDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = "";
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[1].Text = this.GetGlobalResourceObject("Management", "hdrProduct").ToString();
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[2].Text = this.GetGlobalResourceObject("Management", "hdrType").ToString();
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[3].Text = this.GetGlobalResourceObject("Management", "hdrLicenseKey").ToString();
            item.Cells[3].Font.Bold = false;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[4].Text = this.GetGlobalResourceObject("Management", "hdrSystemKey").ToString();
            item.Cells[4].Font.Bold = false;
            item.Cells[4].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[5].Text = this.GetGlobalResourceObject("Management", "hdrUsers").ToString();
            item.Cells[5].Font.Bold = false;
            item.Cells[5].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[6].Text = this.GetGlobalResourceObject("Management", "hdrProcessors").ToString();
            item.Cells[6].Font.Bold = false;
            item.Cells[6].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[7].Text = this.GetGlobalResourceObject("Management", "hdrExpiryDate").ToString();
            item.Cells[7].Font.Bold = false;
            item.Cells[7].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[8].Text = "";

            item.Cells[9].Text = "";
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlGenericControl licenseID = new HtmlGenericControl();
                licenseID.TagName = "div";
                licenseID.Attributes.Add("id", "licenseID_" + _gridCounter);
                licenseID.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[0].Controls.Add(licenseID);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(0);
                licenseID.InnerText = ((DataRowView)item.DataItem).Row.ItemArray[0].ToString();

                HtmlGenericControl licensedProduct = new HtmlGenericControl();
                licensedProduct.TagName = "div";
                licensedProduct.Attributes.Add("id", "status_" + _gridCounter);
                licensedProduct.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[1].Controls.Add(licensedProduct);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Pixel(100);
                licensedProduct.InnerText = ((DataRowView)item.DataItem).Row.ItemArray[1].ToString();

                HtmlGenericControl licenseType = new HtmlGenericControl();
                licenseType.TagName = "div";
                licenseType.Attributes.Add("id", "Type_" + _gridCounter);
                licenseType.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[2].Controls.Add(licenseType);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Pixel(125);
                licenseType.InnerText = ((DataRowView)item.DataItem).Row.ItemArray[2].ToString();

                HtmlGenericControl licKey = new HtmlGenericControl();
                licKey.TagName = "div";
                licKey.Attributes.Add("id", "licKey_" + _gridCounter);
                licKey.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                licKey.Style.Add("width", "98%");
                // A hidden text box licKeyTxt_N is pre-filled with the same key, next to the key
                // div, so the client can edit the key in place.
                HtmlInputText tbLicKey = new HtmlInputText();
                tbLicKey.Attributes.Add("id", "licKeyTxt_" + _gridCounter);
                tbLicKey.Attributes.Add("class", "controls");
                tbLicKey.Style.Add("width", "98%");
                tbLicKey.Style.Add("display", "none");
                item.Cells[3].Controls.Add(licKey);
                item.Cells[3].Controls.Add(tbLicKey);
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[3].Width = Unit.Pixel(175);
                licKey.InnerText = ((DataRowView)item.DataItem).Row.ItemArray[3].ToString();
                tbLicKey.Value = ((DataRowView)item.DataItem).Row.ItemArray[3].ToString();
                
                HtmlGenericControl machineCode = new HtmlGenericControl();
                machineCode.TagName = "div";
                machineCode.Attributes.Add("id", "machineCode_" + _gridCounter);
                machineCode.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[4].Controls.Add(machineCode);
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[4].Width = Unit.Pixel(75);
                machineCode.InnerText = item.Cells[4].Text;

                HtmlGenericControl users = new HtmlGenericControl();
                users.TagName = "div";
                users.Attributes.Add("id", "Type_" + _gridCounter);
                users.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[5].Controls.Add(users);
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[5].Width = Unit.Pixel(25);
                users.InnerText = item.Cells[5].Text != "&nbsp;" ? item.Cells[5].Text : "";

                HtmlGenericControl processors = new HtmlGenericControl();
                processors.TagName = "div";
                processors.Attributes.Add("id", "Type_" + _gridCounter);
                processors.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[6].Controls.Add(processors);
                item.Cells[6].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[6].Width = Unit.Pixel(25);
                processors.InnerText = item.Cells[6].Text != "&nbsp;" ? item.Cells[6].Text : "";

                HtmlGenericControl expiry = new HtmlGenericControl();
                expiry.TagName = "div";
                expiry.Attributes.Add("id", "Type_" + _gridCounter);
                expiry.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                item.Cells[7].Controls.Add(expiry);
                item.Cells[7].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[7].Width = Unit.Pixel(150);
                expiry.InnerText = item.Cells[7].Text != "&nbsp;" ? item.Cells[7].Text : "";

                HtmlGenericControl serverName = new HtmlGenericControl();
                serverName.TagName = "div";
                serverName.Attributes.Add("id", "serverName_" + _gridCounter);
                serverName.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[8].Width = Unit.Percentage(0);
                item.Cells[8].Controls.Add(serverName);
                serverName.InnerText = item.Cells[8].Text != "&nbsp;" ? item.Cells[8].Text : "";

                HtmlGenericControl serverPort = new HtmlGenericControl();
                serverPort.TagName = "div";
                serverPort.Attributes.Add("id", "serverPort_" + _gridCounter);
                serverPort.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[9].Width = Unit.Percentage(0);
                item.Cells[9].Controls.Add(serverPort);
                serverPort.InnerText = item.Cells[9].Text != "&nbsp;" ? item.Cells[9].Text : "";
                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }

    /// <summary>
    /// Saves an edited key by adding the new key first and then removing the old key by LicenseID,
    /// so the old key stays when the new one is rejected. An empty result from AddLicenseKey is
    /// treated as rejection. ServerName and ServerPort here are the license's own fields, not
    /// HostServerName and HostServerPort.
    /// </summary>
    private void SaveLicenseDetails()
    {
        SourceCode.Hosting.Client.LicenseManagementAPI apiMgmt = null;
        try
        {
            apiMgmt = new SourceCode.Hosting.Client.LicenseManagementAPI();
            apiMgmt.CreateConnection();
            apiMgmt.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            string s = apiMgmt.AddLicenseKey(string.Empty, string.Empty, Request.Form["LicenseKey"].Trim(), Request.Form["ServerName"].Trim(), int.Parse(Request.Form["ServerPort"]), Request.Form["MachineCode"].Trim());
            if (!string.IsNullOrEmpty(s))
            {
                apiMgmt.RemoveLicenseKey(Request.Form["LicenseID"].Trim());
            }
            else
                throw new Exception("License details could not be saved. Invalid license key supplied.");
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // The grid is written again even after a failure. Because the exception still
            // propagates, the response can contain the grid followed by Page_Load's pageexception
            // text.
            GetLicenseDetails();
            ConnectionClass.DisposeOfBaseApi(apiMgmt);
        }
    }

    /// <summary>
    /// Resets the validation count for NewLicenseKey and writes nothing on success. The port is
    /// parsed as ushort here, so it must be in the range 0 to 65535.
    /// </summary>
    public void ResetLicenseKey()
    {
        SourceCode.Hosting.Client.LicenseManagementAPI api = null;
        try
        {
            api = new SourceCode.Hosting.Client.LicenseManagementAPI();
            api.CreateConnection();
            api.Connection.Open(ConnectionClass.GetConnectionString(this._serverName, ushort.Parse(this._serverPort)));

            api.ResetValidationCount(NewLicenseKey);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

        finally
        {
            ConnectionClass.DisposeOfBaseApi(api);
        }
    }

    /// <summary>
    /// Lists the users in the server's credential cache: source column 0 gives the credential id
    /// and column 4 the user name. The rows are sorted by UserName through a DataView and rendered
    /// as tbLicenseUsers with one check box per user.
    /// </summary>
    public void GetLicensedUsers()
    {
        SourceCode.Hosting.Client.SecurityManagementAPI api = null;
        try
        {
            api = new SourceCode.Hosting.Client.SecurityManagementAPI();
            api.CreateConnection();
            api.Connection.Open(ConnectionClass.GetConnectionString(this._serverName, ushort.Parse(this._serverPort)));
            
            DataTable origModleDatatable = api.GetClearedSecurityCredentialCache();
            DataTable dtLicenseKeys = GenerateUsersModelDataTable(origModleDatatable, "");

            DataView dv = new DataView(dtLicenseKeys);
            dv.Sort = "UserName";
            
            string widget = GenerateDataSet(dv, UserDataGrid_ItemDataBound, "tbLicenseUsers", Unit.Percentage(100));

            Response.Write(widget);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(api);
        }
    }

    /// <summary>
    /// Copies each credential row into a two-column table of CredentialID and UserName. The column
    /// indexes are those read by UserDataGrid_ItemDataBound.
    /// </summary>
    private DataTable GenerateUsersModelDataTable(DataTable origModel, string systemKey)
    {
        DataTable dtUsers = new DataTable();
        dtUsers.Columns.Add("CredentialID");
        dtUsers.Columns.Add("UserName");

        foreach (DataRow cred in origModel.Rows)
        {
            AddLicensedUserModelTable(ref dtUsers, cred, "");
        }
        return dtUsers;
    }

    private void AddLicensedUserModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();

        dr[0] = origModel[0];
        dr[1] = origModel[4];

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Formats the licensed-users grid. The check box credentialID_N has the credential id as its
    /// value, so the client can post the checked ids for removal. The name div userName_N takes its
    /// text from the bound row.
    /// </summary>
    private void UserDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {

        int itemCnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = " ";
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[1].Text = Resources.Management.bcUsersGroups;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!item.Cells[0].Text.Contains("$"))
            {
                HtmlInputCheckBox licenseID = new HtmlInputCheckBox();
                licenseID.Attributes.Add("id", "credentialID_" + _gridCounter);
                licenseID.Style.Add(HtmlTextWriterStyle.Width, "15px");
                licenseID.Style.Add(HtmlTextWriterStyle.Height, "15px");
                licenseID.Value = ((DataRowView)item.DataItem).Row.ItemArray[0].ToString();
                item.Cells[0].Controls.Add(licenseID);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(5);

                HtmlGenericControl widget = new HtmlGenericControl();
                widget.TagName = "div";
                widget.Attributes.Add("id", "userName_" + _gridCounter);
                item.Cells[1].Controls.Add(widget);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Pixel(300);
                widget.InnerText = ((DataRowView)item.DataItem).Row.ItemArray[1].ToString();

                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
                item.Cells[2].Visible = false;
                item.Cells[0].Text = "";
                item.Cells[1].Text = "";
                item.Cells[2].Text = "";
            }
        }
    }

    /// <summary>
    /// CredentialID must be at least one character long. Its last character is dropped and the rest
    /// is parsed as XML, and every id element at any depth is removed as a credential.
    /// "&lt;ids&gt;&lt;id&gt;5&lt;/id&gt;&lt;id&gt;9&lt;/id&gt;&lt;/ids&gt;," removes credentials 5
    /// and 9.
    /// </summary>
    public void RemoveLicensedUsers()
    {
        SourceCode.Hosting.Client.SecurityManagementAPI api = null;
        try
        {
            api = new SourceCode.Hosting.Client.SecurityManagementAPI();
            api.CreateConnection();
            api.Connection.Open(ConnectionClass.GetConnectionString(this._serverName, ushort.Parse(this._serverPort)));

            CredentialID = CredentialID.Substring(0, CredentialID.Length - 1);

            XmlDocument xmldoc = new XmlDocument();
            // With no XmlResolver, external resources referenced in the posted XML are not fetched
            // during LoadXml.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(CredentialID);
            XmlNodeList xmlNode = xmldoc.SelectNodes("//id");
            foreach (XmlNode xn in xmlNode) {
                List<String> updatedUsers = api.RemoveCredential(xn.InnerText);
            }

            xmldoc = null;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(api);
        }
    }
    #endregion
    /// <summary>
    /// Disposes the user-role server connection if it is still set when the page unloads. After
    /// Page_Load's finally block it is already null, so this runs only if something has created it
    /// since.
    /// </summary>
    protected override void OnUnload(EventArgs e)
    {
        if (_usrSvr != null)
        {
            ConnectionClass.DisposeOfBaseApi(_usrSvr);
        }
        base.OnUnload(e);
    }
}
