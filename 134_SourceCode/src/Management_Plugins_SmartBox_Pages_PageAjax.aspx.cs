/*
 * Handles the page's AJAX form posts. Page_Load copies the server name, port, domain and security
 * label from the post, then dispatches on PageType to handlers that read or save object and system
 * action rights, search users and groups, turn a SmartObject into a lookup, and create data-level
 * security mappings. Most handlers open a new API connection, build a DataTable, render it through
 * GenerateDataSet into DataGrid HTML and write that HTML to the response. Unless appSettings
 * authenticationMode is Forms, the Windows caller is impersonated only while a connection opens.
 * The shared _gridCounter numbers the element ids that the row binders emit.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Hosting.Client;
using SourceCode.Framework.Serialization;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.Web.Utilities;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Server.Interfaces;

public partial class Management_Plugins_SmartBox_Pages_PageAjax : System.Web.UI.Page
{
    /// <summary>
    /// Running suffix for every element id the row binders emit, such as userName_0, chk_1_0 or
    /// row_0. It grows by one per data row and is shared by all grids in a request, except where a
    /// handler resets it to 0 before rendering a grid so that grid's ids start again at 0.
    /// </summary>
    protected long _gridCounter = 0;
    protected string userName = string.Empty;
    /// <summary>
    /// Passed as the application argument when AddActionsDataToTable reads mappings and as the
    /// object type when SaveActionData saves them, so reads and saves use the same value.
    /// </summary>
    protected string objectType = "SmartBox";
    /// <summary>
    /// Set by Page_Load to Actions or SysActions before GetManagementData or SaveObjectMappings
    /// runs. AddActionsDataToTable compares it case-insensitively with SysActions to choose
    /// application-level mappings over per-object ones. The SaveActions path leaves it empty, which
    /// selects the per-object branch.
    /// </summary>
    protected string actionType = @"";
    //properties
    protected Dictionary<string, string> _actions = null;
    private string _serverName = null;
    private string _serverPort = null;
    private string _domain = null;
    /// <summary>
    /// Once Page_Load has run this always ends with a colon, because the posted label gets ':'
    /// appended. A missing label therefore becomes just ':', which the prefixing code treats as no
    /// label and leaves names unchanged.
    /// </summary>
    private string _securityLabel = null;

    /// <summary>
    /// Chooses between the plain and the integrated connection string in the UsrSvr getter.
    /// FindUsers and FindGroups set it from authenticationMode just before they touch UsrSvr, so
    /// the choice is made before the connection opens.
    /// </summary>
    private bool _useIntegrated = false;

    /// <summary>
    /// Cached user role manager client, created on first use of UsrSvr and disposed in OnUnload.
    /// </summary>
    UserRoleManagerServer _usrSvr;
    public string SecurityLabel
    {
        get { return _securityLabel; }
        set { this._securityLabel = value; }
    }
    public bool UseIntegrated
    {
        get { return _useIntegrated; }
        set { this._useIntegrated = value; }
    }
    /// <summary>
    /// Creates the client once per page instance, calls CreateConnection on every read, and opens
    /// the connection only when it is not already connected. ServerPort must parse as a uint, so a
    /// missing or non-numeric port throws here. UseIntegrated is read only at the moment the
    /// connection opens, so changing it later does not affect a connection that is already open.
    /// </summary>
    public UserRoleManagerServer UsrSvr
    {
        get
        {
            string connStr = string.Empty;
            if (_usrSvr == null)
                _usrSvr = new UserRoleManagerServer();

            _usrSvr.CreateConnection();
            if (!_usrSvr.Connection.IsConnected)
            {
                if (!UseIntegrated)
                {
                    connStr = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                }
                else
                {
                    connStr = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true);
                }
                _usrSvr.Connection.Open(connStr);
            }
            return _usrSvr;
        }
    }
    public string Domain
    {
        get { return _domain; }
        set { this._domain = value; }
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
    /// <summary>
    /// Lazily supplies an empty dictionary so the binders can iterate it before any handler has
    /// loaded actions. Handlers replace the backing field directly with the parsed or fetched set;
    /// its order becomes the column order of the action grids.
    /// </summary>
    public Dictionary<string, string> Actions
    {
        get
        {
            if (_actions == null)
            {
                _actions = new Dictionary<string, string>();
            }
            return _actions;
        }
        set { _actions = value; }
    }

    #region events
    /// <summary>
    /// Only posts that carry form fields are handled, so a GET or an empty post produces an empty
    /// response. The common fields are copied first because every handler builds its connection
    /// string from ServerName and ServerPort. PageType values up to GetDataLevelMapping are matched
    /// case-sensitively and the later ones case-insensitively. An unknown value writes nothing.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (Request.Form.Count > 0)
            {
                ServerName = Request.Form["ServerName"];
                ServerPort = Request.Form["ServerPort"];
                Domain = Request.Form["Domain"];
                SecurityLabel = Request.Form["SecurityLabel"] + ":";
                //actions retrieval
                if (Request.Form["PageType"] == "Actions")
                {

                    actionType = "Actions";
                    GetManagementData();
                }
                else if (Request.Form["PageType"] == "SysActions")
                {


                    actionType = "SysActions";
                    GetManagementData();
                }

                //set actions
                else if (Request.Form["PageType"] == "SaveActions")
                {
                    // actionType stays empty here, so the reload after saving reads per-object
                    // mappings. SaveActionData itself branches on the posted ActionType field
                    // instead.
                    SaveObjectMappings();
                }
                else if (Request.Form["PageType"] == "SaveSysActions")
                {
                    actionType = "SysActions";
                    SaveObjectMappings();
                }

                //users management
                else if (Request.Form["PageType"] == "SOUM")
                {
                    string html = GetSOUMData();
                    Response.Write(html);
                }

                //add data to management grid
                else if (Request.Form["PageType"] == "AddSOUMData")
                {
                    string html = AddSOUMData();
                    Response.Write(html);
                }
                else if (Request.Form["PageType"] == "ShowExistingUsers")
                {
                    string html = ShowExistingUsers();
                    Response.Write(html);
                }
                else if (Request.Form["PageType"] == "AddUsers")
                {
                    // AddUsers renders exactly the same existing-users grid as ShowExistingUsers.
                    string html = ShowExistingUsers();
                    Response.Write(html);
                }
                else if (Request.Form["PageType"] == "GetDataLevelMapping")
                {
                    // Unlike the other handlers, the data-level handlers write their own output to
                    // Response instead of returning HTML here.
                    GetDataLevelMappingInfo();

                }
                else if (string.Equals(Request.Form["PageType"], "PopDLUsers", StringComparison.InvariantCultureIgnoreCase))
                {
                    PopulateDataLevelMappedUsers();
                }
                else if (string.Equals(Request.Form["PageType"], "ChangeToLookup", StringComparison.InvariantCultureIgnoreCase))
                {
                    ChangeSmartObjectToLookup();
                }
                else if (string.Equals(Request.Form["PageType"], "ListPropData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetListPropData();
                }
                else if (string.Equals(Request.Form["PageType"], "GetDataForSO", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetDataForSmartObject();
                }
                else if (string.Equals(Request.Form["PageType"], "MapRights", StringComparison.InvariantCultureIgnoreCase))
                {
                    MapRights();
                }
                else if (string.Equals(Request.Form["PageType"], "SaveUserMappings", StringComparison.InvariantCultureIgnoreCase))
                {
                    SaveDataLevelUserMappings();
                }
                else if (string.Equals(Request.Form["PageType"], "GetMappedUsers", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetDataLevelMappedUsers();
                }
            }
        }
        catch (Exception ex)
        {
            // A failure in any handler is reported in the response body rather than as an HTTP
            // error. The body is the fixed pageexception marker, a localized error text, the
            // exception source, message and stack trace, joined by tildes. Anything a handler
            // wrote before it threw stays in front of this text.
            Response.Write(@"pageexception:~"
                                        + Resources.Management.ex_Error
                                        + @"~" + ex.Source + @"~"
                                        + ex.Message + "~"
                                        + ex.StackTrace);
        }
    }
    #endregion

    #region ajax result call methods
    private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet ds = new DataSet();
        DataGrid dg = new DataGrid();
        ds.Tables.Add(dt);
        // The caller's binder is attached first, so for each item it runs before dg_ItemDataBound
        // adds the hover handlers.
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.ItemStyle.Height = Unit.Pixel(20);
        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.ID = id;
        dg.GridLines = GridLines.None;
        // A caller passing Unit.Empty gets a full-width grid; every caller in this page passes
        // 100% explicitly.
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
        // Wrap is set after DataBind, but item styles are applied at render time, so it still
        // takes effect.
        dg.ItemStyle.Wrap = true;
        System.IO.StringWriter swriter = new System.IO.StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(swriter);
        dg.RenderControl(writer);
        string gridHTML = swriter.ToString();
        return gridHTML;
    }
    /// <summary>
    /// Adds the client hover handlers to data rows only, so the header row never calls
    /// showSelectedPluginx or hideSelectedPluginx.
    /// </summary>
    private void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        DataGridItem dgi = e.Item;
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
            || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }

    /// <summary>
    /// Builds the SmartBox actions grid for the posted UID. The server returns the action set,
    /// which replaces _actions, and GenerateDataTable turns it into an empty table with one column
    /// per action display name. The manager is constructed from the ConnString query-string value,
    /// while the data-level handlers read ConnString from the form.
    /// </summary>
    private void GetSmartBoxActionData()
    {
        SmartBoxManager sbMngSvr = new SmartBoxManager(Request.QueryString["ConnString"]);
        WindowsImpersonationContext impContext = null;
        try
        {
            sbMngSvr.CreateConnection();
            if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                // Impersonation covers only the Open call; the inner finally undoes it even when
                // Open throws, so the later GetActions call runs under the process identity.
                impContext = Impersonate();
            }
            try
            {
                // Convert.ToUInt16 limits the port to 0 through 65535, and a larger value throws
                // OverflowException, whereas the other handlers parse the port as a uint.
                sbMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, Convert.ToUInt16(ServerPort)));

            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (impContext != null)
                    impContext.Undo();
            }

            _actions = sbMngSvr.GetActions((Request.Form["UID"]));
            DataTable dt = GenerateDataTable();
            string html = GenerateDataSet(dt, new DataGridItemEventHandler(dataGrid_ItemDataBound), "tbSBActions", Unit.Percentage(100));


            Response.Write(html);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(sbMngSvr);
        }
    }

    /// <summary>
    /// Casts the current request identity to WindowsIdentity and starts impersonating it. Under
    /// forms authentication the identity is not a WindowsIdentity and the cast throws, which is why
    /// callers call this only when authenticationMode is not Forms. The caller owns the returned
    /// context and must call Undo on it.
    /// </summary>
    private WindowsImpersonationContext Impersonate()
    {
        System.Security.Principal.IIdentity cWindowsIdentity = System.Web.HttpContext.Current.User.Identity;
        System.Security.Principal.WindowsIdentity cIdentity = (System.Security.Principal.WindowsIdentity)cWindowsIdentity;
        return cIdentity.Impersonate();

    }

    /// <summary>
    /// Builds an empty table with UsersGroups and one Boolean column per action named by the
    /// action's display value, whereas GenerateActionsDataTable names its columns by action key.
    /// Two actions with the same value make Columns.Add throw DuplicateNameException.
    /// </summary>
    private DataTable GenerateDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        foreach (KeyValuePair<string, string> pair in Actions)
        {
            dt.Columns.Add(pair.Value, Type.GetType("System.Boolean"));
        }
        return dt;
    }

    /// <summary>
    /// In the header row, cell 0 gets the user/group caption and each following cell gets an action
    /// value in dictionary order, with underscores shown as spaces, so Can_Edit becomes Can Edit.
    /// In each data row the name moves into a div userName_n, and every action cell gets a checkbox
    /// with id chk_{column}_{row}; the second action on the third data row of a fresh counter is
    /// chk_2_2.
    /// </summary>
    private void dataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        int controlActionColIndex = 1;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            foreach (var action in Actions)
            {
                dgi.Cells[controlActionColIndex].Text = action.Value.Replace("_", " ");
                dgi.Cells[controlActionColIndex].Font.Bold = false;
                dgi.Cells[controlActionColIndex].HorizontalAlign = HorizontalAlign.Center;
                controlActionColIndex++;
            }
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            HtmlGenericControl usr = new HtmlGenericControl();
            usr.TagName = "div";
            usr.Attributes.Add("id", "userName_" + _gridCounter);
            // Once a control is added, the cell renders its controls instead of its Text, so the
            // name now shows through the div; Text can still be read on the next lines.
            dgi.Cells[0].Controls.Add(usr);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            usr.InnerText = dgi.Cells[0].Text;
            int index = 1;
            foreach (var action in Actions)
            {
                HtmlInputCheckBox ctrl1 = new HtmlInputCheckBox();
                ctrl1.Attributes.Add("id", "chk_" + index + @"_" + _gridCounter);
                dgi.Cells[index].Controls.Add(ctrl1);
                dgi.Cells[index].HorizontalAlign = HorizontalAlign.Center;
                // Every action cell must hold True or False here. An empty cell, which a DataGrid
                // shows as &nbsp;, is tolerated only by actionsDataGrid_ItemDataBound.
                ctrl1.Checked = Boolean.Parse(dgi.Cells[index].Text);
                index++;
            }
            _gridCounter++;
        }
    }

    /// <summary>
    /// Renders the three-column existing-users grid (name, hidden selection flag, type) from the
    /// posted UsersList. UsersList must be posted, since Split is called on it directly. Its
    /// entries are separated by semicolons and read name☺type, and entries with an empty name,
    /// including the one after a trailing semicolon, are skipped by AddExistingUsersToTable.
    /// </summary>
    private string ShowExistingUsers()
    {
        DataTable dtActionUserList = null;

        dtActionUserList = GenerateExistingUsersDataTable();

        string[] existingUsers = Request.Form["UsersList"].Split(";".ToCharArray());
        if (existingUsers.Length != 0)
        {
            AddExistingUsersToTable(ref dtActionUserList, existingUsers, false);
        }
        string html = GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(usersDataGrid_ItemDataBound), "tbExistUsers", Unit.Percentage(100));
        return html;
    }

    #region Object Actions
    /// <summary>
    /// Parses the posted action keys and values into _actions, then builds an empty table with one
    /// Boolean column per action key. AddActionsDataToTable fills it with the current user and
    /// group mappings from the server: application-level when actionType is SysActions, otherwise
    /// for the posted UID. The grid is rendered with actionsDataGrid_ItemDataBound, whose header
    /// shows the action values.
    /// </summary>
    private void GetManagementData()
    {
        DataTable dtActionUserList = null;
        _actions = GetActionsFromQueryString(null, null);
        dtActionUserList = GenerateActionsDataTable();

        // The table built above is handed over by ref and comes back replaced by the server's user
        // table, with the group rows merged in and a trailing Type column.
        AddActionsDataToTable(ref dtActionUserList, "", "users", "", "", "", "", objectType);

        foreach (DataRow row in dtActionUserList.Rows)
        {
            string userOrGroup = row[0].ToString();
            string addUser = row[1].ToString();
            string editUser = row[2].ToString();
            string deleteUser = row[3].ToString();
            string reportUser = row[4].ToString();
        }

        string html = GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100));


        Response.Write(html);
    }


    /// <summary>
    /// Save then reload. The posted grid state becomes rows, SaveActionData splits them into group
    /// and user rows and saves both, and the table is then emptied and refilled from the server.
    /// The returned grid therefore shows the mappings as the server now reports them, not as they
    /// were posted.
    /// </summary>
    private void SaveObjectMappings()
    {


        _actions = GetActionsFromQueryString(null, null);


        DataTable dtActions = GenerateActionsDataTable();

        AddMappingsToDataTable(ref dtActions);

        SaveActionData(dtActions);
        // Clear removes the rows but keeps the columns, including the Type column added by
        // AddMappingsToDataTable, so the reload finds Type already present and does not add it
        // again.
        dtActions.Clear();
        AddActionsDataToTable(ref dtActions, "", Request.Form["Groups"], Request.Form["Users"], "", "", "", objectType);
        string html = GenerateDataSet(dtActions, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100));


        Response.Write(html);
    }

    /// <summary>
    /// Parses UsersList into rows. Entries are separated by semicolons, and the fields in each
    /// entry are separated by ☺ in column order: the name, one flag per action, then the type text.
    /// With two actions and label LBL:, usr1☺True☺False☺T fills UsersGroups with LBL:usr1, the two
    /// action columns with True and False, and Type with T.
    /// </summary>
    private void AddMappingsToDataTable(ref DataTable dtActions)
    {
        string[] existingUsers = Request.Form["UsersList"].Split(";".ToCharArray());
        // Type is appended after the action columns, so the table must come straight from
        // GenerateActionsDataTable. Field j of an entry then always lands in column j, and the
        // last field lands in Type.
        dtActions.Columns.Add("Type");

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] userActions = existingUsers[i].Split("☺".ToCharArray());
            string slUser = "";
            if (userActions[0].Contains(":") || SecurityLabel == ":")
            {
                slUser = userActions[0].ToString();
            }
            else
                slUser = SecurityLabel + userActions[0];
            DataRow dr = dtActions.NewRow();
            dr[0] = slUser;
            for (int j = 1; j < userActions.Length; j++)
            {
                dr[j] = userActions[j];
            }
            dtActions.Rows.Add(dr);

        }
    }

    /// <summary>
    /// Adds rows for users already shown in a grid, skipping names already in the table. The all
    /// flag selects whether per-action flags are copied (the actions grid) or only a selection flag
    /// is cleared (the existing-users grid). The type is always written to the last column, so the
    /// table's last column must be Type.
    /// </summary>
    private void AddExistingUsersToTable(ref DataTable dtActionUserList, string[] existingUsers, bool all)
    {

        bool found = false;

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] userActions = existingUsers[i].Split("☺".ToCharArray());
            if (!string.IsNullOrEmpty(userActions[0]))
            {
                // The duplicate test is a DataTable filter, so single quotes in the name are
                // doubled. O'Hara becomes UsersGroups='O''Hara'. The raw posted name is compared,
                // before any label prefix is added.
                DataRow[] duplicates = dtActionUserList.Select(@"UsersGroups='" + userActions[0].ToString().Replace("'", "''") + "'");
                if (duplicates.Length > 0)
                    found = true;

                if (!found)
                {
                    DataRow dr = dtActionUserList.NewRow();
                    if (userActions[0].Contains(":") || SecurityLabel == ":")
                    {
                        dr[0] = userActions[0];
                    }
                    else
                        dr[0] = SecurityLabel + userActions[0];
                    // Entries with three or more fields come from the actions grid. With all set,
                    // the flags for columns 1 through Count-2 are parsed and each must read True
                    // or False. Without all, only column 1 is cleared, which fits the three-column
                    // existing-users table.
                    if (userActions.Length > 2)
                    {
                        if (all)
                        {
                            for (int j = 1; j < dtActionUserList.Columns.Count - 1; j++)
                            {
                                dr[j] = bool.Parse(userActions[j]);
                            }
                        }
                        else
                        {
                            dr[1] = false;
                        }

                        // The last field always goes to the last column. For name☺True☺False☺T in
                        // a four-column table that is T into Type.
                        dr[dtActionUserList.Columns.Count - 1] = userActions[userActions.Length - 1];



                    }
                    else
                    {
                        // Two-field entries read name☺type. This branch checks for the label
                        // itself rather than any colon and writes the type to column 2, so it
                        // assumes the three-column existing-users layout.
                        if (userActions[0].Contains(SecurityLabel) || SecurityLabel == ":")
                        {
                            dr[0] = userActions[0];
                        }
                        else
                            dr[0] = SecurityLabel + userActions[0];
                        dr[1] = false;
                        dr[2] = userActions[1];
                    }
                    dtActionUserList.Rows.Add(dr);
                }
                // The flag is cleared after each entry so one duplicate does not suppress the
                // entries that follow it.
                found = false;
            }


        }


    }
    /// <summary>
    /// Adds rows for users or groups just picked in the search dialog, skipping names already in
    /// the table. Each entry reads name;type, and the last entry is skipped, matching a list that
    /// ends with a separator. usr1;T☺grp1;G☺ yields two rows. Only the name and the last column are
    /// set, so the action cells stay DBNull and render unchecked; no label is prefixed.
    /// </summary>
    private void AddSelectedUsersToTable(ref DataTable dtActionUserList, string[] selectedUsers)
    {

        for (int i = 0; i < selectedUsers.Length - 1; i++)
        {
            bool found = false;
            string[] userActions = selectedUsers[i].Split(";".ToCharArray());
            string type = string.Empty;
            if (userActions == null)
            {
                userActions = selectedUsers[i].Split("☺".ToCharArray());
                type = userActions[userActions.Length - 1];
            }
            else
            {
                // Each entry must contain a semicolon, since the type is read from the second
                // part.
                type = userActions[1];
            }

            DataRow[] duplicates = dtActionUserList.Select(@"UsersGroups='" + userActions[0].ToString().Replace("'", "''") + "'");
            if (duplicates.Length > 0)
                found = true;

            if (!found)
            {
                DataRow dr = dtActionUserList.NewRow();
                dr[0] = userActions[0];
                dr[dtActionUserList.Columns.Count - 1] = type;
                dtActionUserList.Rows.Add(dr);
            }
            found = false;
        }
    }

    /// <summary>
    /// Loads the current mappings for the actions in _actions and returns them as one table with a
    /// Type column that tells users from groups. The server fills a role (group) table and a user
    /// table from the passed-in table. Because dtActions is a ref parameter, the caller's variable
    /// ends up pointing at the returned user table.
    /// </summary>
    private DataTable AddActionsDataToTable(ref DataTable dtActions, string userName, string group, string name,
                                                string desc, string email,
                                                string manager, string application)
    {
        SecurityManagementAPI secMngSvr = null;
        WindowsImpersonationContext impContext = null;

        try
        {
            secMngSvr = new SecurityManagementAPI();

            secMngSvr.CreateConnection();
            // ServerPort must parse as a uint; the string is built before any impersonation
            // starts.
            string connStr = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
            // Impersonation covers only opening the connection. It is undone straight after Open,
            // so the mapping reads run under the process identity.
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                impContext = Impersonate();
            }

            secMngSvr.Connection.Open(connStr);
            if (impContext != null)
            {
                impContext.Undo();
            }

            DataTable groupDTTemp = new DataTable();
            groupDTTemp.Columns.Add("UsersGroups");
            foreach (KeyValuePair<string, string> pair in Actions)
            {
                groupDTTemp.Columns.Add(pair.Key, Type.GetType("System.Boolean"));
            }
            // actionType is set by Page_Load, so GetManagementData with SysActions reads
            // application-level mappings and every other path reads the mappings of the posted
            // UID.
            if (string.Equals(actionType, "SysActions", StringComparison.InvariantCultureIgnoreCase))
            {
                groupDTTemp = secMngSvr.GetApplicationRoleMappings(dtActions, application, Domain);
                dtActions = secMngSvr.GetApplicationUserMappings(dtActions, application, Domain);
                foreach (DataRow dr in dtActions.Rows)
                {
                    string curVal = dr[0].ToString();
                }
            }
            else
            {
                groupDTTemp = secMngSvr.GetObjectRoleMappings(dtActions, Request.Form["UID"], application, Domain);
                dtActions = secMngSvr.GetObjectUserMappings(dtActions, Request.Form["UID"], application, Domain);
            }
            // Type is added only when missing, because a table refilled after Clear in
            // SaveObjectMappings may already carry it.
            if (dtActions.Columns["Type"] == null)
            {
                dtActions.Columns.Add("Type", Type.GetType("System.String"));
            }
            if (groupDTTemp.Columns["Type"] == null)
            {
                groupDTTemp.Columns.Add("Type", Type.GetType("System.String"));
            }
            // Rows are tagged with the localized user and group texts; SaveActionData later
            // selects rows by exactly these texts to decide which save call each row goes to.
            foreach (DataRow dr in dtActions.Rows)
            {
                dr["Type"] = Resources.Management.typeUser;
            }
            foreach (DataRow dr in groupDTTemp.Rows)
            {
                dr["Type"] = Resources.Management.typeGroup;

            }
            // Both tables are committed before merging, so every merged row is in the Unchanged
            // state, and the group rows are merged into the user table to give one list.
            groupDTTemp.AcceptChanges();

            dtActions.AcceptChanges();
            dtActions.Merge(groupDTTemp);
            dtActions.AcceptChanges();
            return dtActions;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secMngSvr);
        }
    }

    /// <summary>
    /// Adds the action data from query string.
    /// </summary>
    /// <param name="dtActions">The dt actions.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="group">The group.</param>
    /// <param name="name">The name.</param>
    /// <param name="desc">The desc.</param>
    /// <param name="email">The email.</param>
    /// <param name="manager">The manager.</param>
    /// <param name="application">The application.</param>
    /// <returns></returns>
    private DataTable AddActionsDataToTableFromQueryString(ref DataTable dtActions, string userName, string group, string name,
                                               string desc, string email,
                                               string manager, string application)
    {

        // Same steps as AddActionsDataToTable, except that the application-versus-object choice
        // comes from the posted ActionType field being SysAction rather than from the actionType
        // field set in Page_Load.
        SecurityManagementAPI secMngSvr = null;
        WindowsImpersonationContext impContext = null;
        try
        {
            secMngSvr = new SecurityManagementAPI();
            secMngSvr.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                impContext = Impersonate();
            }
            secMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (impContext != null)
            {
                impContext.Undo();
            }

            DataTable groupDTTemp = new DataTable();
            groupDTTemp.Columns.Add("UsersGroups");
            foreach (KeyValuePair<string, string> pair in Actions)
            {
                groupDTTemp.Columns.Add(pair.Key, Type.GetType("System.Boolean"));
            }
            if (Request.Form["ActionType"] == "SysAction")
            {
                groupDTTemp = secMngSvr.GetApplicationRoleMappings(dtActions, application, Domain);
                dtActions = secMngSvr.GetApplicationUserMappings(dtActions, application, Domain);
            }
            else
            {
                groupDTTemp = secMngSvr.GetObjectRoleMappings(dtActions, Request.Form["UID"], application, Domain);
                dtActions = secMngSvr.GetObjectUserMappings(dtActions, Request.Form["UID"], application, Domain);
            }
            if (dtActions.Columns["Type"] == null)
            {
                dtActions.Columns.Add("Type", Type.GetType("System.String"));
            }
            if (groupDTTemp.Columns["Type"] == null)
            {
                groupDTTemp.Columns.Add("Type", Type.GetType("System.String"));
            }
            foreach (DataRow dr in dtActions.Rows)
            {
                dr["Type"] = Resources.Management.typeUser;
            }
            foreach (DataRow dr in groupDTTemp.Rows)
            {
                dr["Type"] = Resources.Management.typeGroup;

            }
            groupDTTemp.AcceptChanges();

            dtActions.AcceptChanges();
            dtActions.Merge(groupDTTemp);
            dtActions.AcceptChanges();
            return dtActions;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secMngSvr);
        }
    }
    /// <summary>
    /// Starts the actions table with UsersGroups followed by one Boolean column per action key in
    /// dictionary order. Headers later show the action values, but column names and the server
    /// mapping calls use the keys. Keys are unique in a dictionary, so column names collide only if
    /// a key equals UsersGroups.
    /// </summary>
    private DataTable GenerateActionsDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        foreach (KeyValuePair<string, string> pair in Actions)
        {
            dt.Columns.Add(pair.Key, Type.GetType("System.Boolean"));
        }
        return dt;
    }

    /// <summary>
    /// Binder for the existing-users grid. The header shows the user/group and type captions over a
    /// zero-width middle column. Each data row gets the id row_n, the name in div userNameExist_n,
    /// a hidden zero-width checkbox chkSelectedExist_n and the type in div TypeExist_n. Every row
    /// added by AddExistingUsersToTable sets column 1 to false, so the flag is always parseable.
    /// </summary>
    private void usersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[1].Width = Unit.Percentage(0);
            dgi.Cells[2].Text = Resources.Management.hdrType;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter;
            HtmlGenericControl usr = new HtmlGenericControl();
            usr.TagName = "div";
            usr.Attributes.Add("id", "userNameExist_" + _gridCounter);
            dgi.Cells[0].Controls.Add(usr);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            usr.InnerText = dgi.Cells[0].Text;
            HtmlInputCheckBox chk = new HtmlInputCheckBox();
            chk.Attributes.Add("id", "chkSelectedExist_" + _gridCounter);
            chk.Style.Add(HtmlTextWriterStyle.Display, "none");
            chk.Style.Add(HtmlTextWriterStyle.Width, "0px");
            dgi.Cells[1].Controls.Add(chk);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            chk.Checked = Boolean.Parse(dgi.Cells[1].Text);
            HtmlGenericControl type = new HtmlGenericControl();
            type.TagName = "div";
            type.Attributes.Add("id", "TypeExist_" + _gridCounter);
            dgi.Cells[2].Controls.Add(type);
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            type.InnerText = dgi.Cells[2].Text;
            _gridCounter++;
        }
    }

    /// <summary>
    /// Binder for the actions grid. The header shows the user/group caption, one action value per
    /// column (underscores as spaces) and a literal Type. Each data row gets div userName_n,
    /// checkboxes chk_{column}_{row} and the type in div Type_n. The table must have exactly
    /// UsersGroups, one column per action in Actions order, then Type.
    /// </summary>
    private void actionsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        int controlActionColIndex = 1;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            foreach (var action in Actions)
            {
                dgi.Cells[controlActionColIndex].Text = action.Value.Replace("_", " ");
                dgi.Cells[controlActionColIndex].Font.Bold = false;
                dgi.Cells[controlActionColIndex].HorizontalAlign = HorizontalAlign.Center;
                controlActionColIndex++;
            }
            dgi.Cells[controlActionColIndex].Text = "Type";
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            HtmlGenericControl usr = new HtmlGenericControl();
            usr.TagName = "div";
            usr.Attributes.Add("id", "userName_" + _gridCounter);
            dgi.Cells[0].Controls.Add(usr);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            usr.InnerText = dgi.Cells[0].Text;
            int index = 1;
            foreach (var action in Actions)
            {
                HtmlInputCheckBox ctrl1 = new HtmlInputCheckBox();
                ctrl1.Attributes.Add("id", "chk_" + index + @"_" + _gridCounter);
                dgi.Cells[index].Controls.Add(ctrl1);
                dgi.Cells[index].HorizontalAlign = HorizontalAlign.Center;

                // Rows added from the search dialog leave action cells DBNull, which the grid
                // renders as &nbsp;; such cells keep an unchecked box instead of reaching
                // Boolean.Parse.
                if (!string.Equals(dgi.Cells[index].Text, @"&nbsp;", StringComparison.InvariantCultureIgnoreCase))
                {
                    ctrl1.Checked = Boolean.Parse(dgi.Cells[index].Text);
                }
                index++;
            }
            HtmlGenericControl appType = new HtmlGenericControl();
            appType.TagName = "div";
            appType.Attributes.Add("id", "Type_" + _gridCounter);
            // After the action loop, index points at the column after the last action, which is
            // the Type column.
            appType.InnerText = dgi.Cells[index].Text;
            dgi.Cells[index].Controls.Add(appType);
            _gridCounter++;
        }
    }

    /// <summary>
    /// Saves the posted mappings in two passes, first the group rows and then the user rows, each
    /// through the application-level or the per-object API depending on the posted ActionType.
    /// </summary>
    private bool SaveActionData(DataTable dtActions)
    {
        SecurityManagementAPI secMngSvr = null;
        WindowsImpersonationContext impContext = null;

        bool res = false;
        try
        {
            secMngSvr = new SecurityManagementAPI();

            secMngSvr.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                impContext = Impersonate();
            }
            secMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (impContext != null)
            {
                impContext.Undo();
            }

            DataTable roleAction = new DataTable();
            // Clone copies only the schema, so ImportRow can copy the matching rows into an empty
            // table of the same shape. Type is removed only after the filter, because the filter
            // needs it.
            roleAction = dtActions.Clone();
            // The filter compares Type with the localized group text written by
            // AddActionsDataToTable; rows whose Type is neither text are saved by neither pass.
            string expr = @"Type='" + Resources.Management.typeGroup + @"'";
            DataRow[] foundRows = dtActions.Select(expr);
            for (int i = 0; i < foundRows.Length; i++)
            {
                roleAction.ImportRow(foundRows[i]);
            }

            // A pass with no matching rows makes no save call.
            if (roleAction.Rows.Count > 0)
            {
                roleAction.Columns.Remove("Type");
                if (Request.Form["ActionType"] == "SysAction")
                {

                    res = secMngSvr.SaveApplicationRoleMappings(roleAction, "", objectType, Domain);
                }
                else
                {

                    res = secMngSvr.SaveObjectRoleMappings(roleAction, Request.Form["UID"], objectType, Domain);
                }
            }
            roleAction.Clear();
            roleAction.Dispose();
            foundRows = null;
            DataTable userAction = new DataTable();
            string exprUser = @"Type='" + Resources.Management.typeUser + @"'";
            DataRow[] foundUserRows = dtActions.Select(exprUser);

            userAction = dtActions.Clone();
            for (int i = 0; i < foundUserRows.Length; i++)
            {
                userAction.ImportRow(foundUserRows[i]);
            }
            if (userAction.Rows.Count > 0)
            {
                userAction.Columns.Remove("Type");
                if (Request.Form["ActionType"] == "SysAction")
                {
                    res = secMngSvr.SaveApplicationUserMappings(userAction, objectType, Domain);
                }
                else
                {

                    res = secMngSvr.SaveObjectUserMappings(userAction, Request.Form["UID"], objectType, Domain);
                }
            }
            // res is the result of the last save performed: the user save when there were user
            // rows, otherwise the group save, and false when the table had rows of neither kind.
            return res;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secMngSvr);

        }
    }

    /// <summary>
    /// With keys null, reads the posted ActionKeys and ActionValues, both separated by semicolons;
    /// otherwise uses the arrays given. Keys and values are paired by position, so fewer values
    /// than keys throws IndexOutOfRangeException, and a repeated key makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, string> GetActionsFromQueryString(string[] keys, string[] values)
    {
        Dictionary<string, string> actions = null;
        string[] actionKeys = null;
        string[] actionValues = null;
        if (keys == null)
        {
            actionKeys = Request.Form["ActionKeys"].Split(";".ToCharArray());
            actionValues = Request.Form["ActionValues"].Split(";".ToCharArray());
        }
        else
        {
            actionKeys = keys;
            actionValues = values;
        }
        actions = new Dictionary<string, string>();
        // The last element is never used, matching lists that end with a semicolon. ActionKeys
        // Add;Edit; with ActionValues Add_Item;Edit_Item; gives Add mapped to Add_Item and Edit
        // mapped to Edit_Item.
        for (int i = 0; i < actionKeys.Length - 1; i++)
        {
            actions.Add(actionKeys[i], actionValues[i]);
        }
        return actions;
    }

    #endregion

    #region SOUM

    /// <summary>
    /// Renders the search-result grid. The posted Groups and Users act as group and name search
    /// text and Email as the email filter; each row carries a selection checkbox and its type.
    /// </summary>
    private string GetSOUMData()
    {
        DataTable dtSoum = GenerateSOUMDataTable();
        AddSOUMDataToTable(ref dtSoum, "", Request.Form["Groups"], Request.Form["Users"], "", Request.Form["Email"], "");
        return GenerateDataSet(dtSoum, new DataGridItemEventHandler(soumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));

    }

    /// <summary>
    /// Merges the current grid with users chosen in the search dialog into one actions grid.
    /// CurUserList entries are separated by semicolons and read name☺flags…☺type; they keep their
    /// flags. UserList entries are separated by ☺ and read name;type, and they are added with no
    /// flags. Existing rows go in first, so a picked name that is already listed is skipped.
    /// </summary>
    private string AddSOUMData()
    {
        string html = string.Empty;
        try
        {
            DataTable dtActionUserList = null;
            _actions = GetActionsFromQueryString(null, null);
            dtActionUserList = GenerateActionsDataTable();

            string[] existingUsers = Request.Form["CurUserList"].Split(";".ToCharArray());
            string[] selectedUsers = Request.Form["UserList"].Split("☺".ToCharArray());
            // Type must be the last column before AddExistingUsersToTable runs, because that
            // method writes the type into the table's last column.
            dtActionUserList.Columns.Add("Type", Type.GetType("System.String"));
            if (existingUsers.Length != 0)
            {
                AddExistingUsersToTable(ref dtActionUserList, existingUsers, true);

            }

            if (selectedUsers.Length != 0)
            {
                AddSelectedUsersToTable(ref dtActionUserList, selectedUsers);
            }

            html = GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100));
            return html;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Same three-column layout as GenerateExistingUsersDataTable: the name, a Boolean selection
    /// flag and the type text, in the order the SOUM binder indexes them.
    /// </summary>
    private DataTable GenerateSOUMDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dt.Columns.Add("Type", Type.GetType("System.String"));
        return dt;
    }
    private DataTable GenerateExistingUsersDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dt.Columns.Add("Type", Type.GetType("System.String"));
        return dt;
    }
    /// <summary>
    /// Fills the search grid. Users are searched when a name or email is given; the anonymous entry
    /// is offered when the name matches its caption; groups are searched only when no name was
    /// posted. Found ids have the security label stripped.
    /// </summary>
    private DataTable AddSOUMDataToTable(ref DataTable dtSoum, string userName, string group, string name,
                                                string desc, string email,
                                               string manager)
    {
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(email))
        {
            IUserCollection userCollection = FindUsers(group, name, desc, email, manager);

            if (userCollection != null)
            {
                foreach (IUser user in userCollection)
                {
                    DataRow dr = dtSoum.NewRow();
                    dr[0] = user.UserID.Replace(SecurityLabel, "");
                    dr[1] = "false";
                    dr[2] = Resources.Management.typeUser;
                    dtSoum.Rows.Add(dr);
                }
            }
        }
        if (name != null)
        {
            // Asterisks are dropped and the rest is matched case-insensitively as a substring of
            // the anonymous caption, so anon* matches as anon. An empty name matches too, since
            // every string contains the empty string.
            if (Resources.Management.userAnonymous.ToLower().Contains(name.Replace("*", "").ToLower()))
            {
                DataRow drAnon = dtSoum.NewRow();
                drAnon[0] = Resources.Management.userAnonymous;
                drAnon[1] = false;
                drAnon[2] = Resources.Management.typeUser;
                dtSoum.Rows.Add(drAnon);
            }
        }
        else if (!string.IsNullOrEmpty(group))
        {
            IGroupCollection groupCollection = FindGroups(group, name, desc);
            foreach (IGroup g in groupCollection)
            {
                DataRow dr = dtSoum.NewRow();
                dr[0] = g.GroupID.Replace(SecurityLabel, "");
                dr[1] = "false";
                dr[2] = Resources.Management.typeGroup;
                dtSoum.Rows.Add(dr);
            }
            // Any group search text starting with e or E also adds the everyone entry, for example
            // e*.
            if (group.ToLower().StartsWith(@"e"))
            {
                DataRow dr = dtSoum.NewRow();
                dr[0] = Resources.Management.typeEveryone;
                dr[1] = false;
                dr[2] = Resources.Management.typeGroup;
                dtSoum.Rows.Add(dr);
            }
        }
        return dtSoum;
    }
    /// <summary>
    /// Standalone renderer for the SOUM table with a fixed id tbSoumUsers, padding 5 and an
    /// alternating row style. Unlike GenerateDataSet it attaches no hover handlers. The table must
    /// not already belong to a DataSet.
    /// </summary>
    private string GenerateSOUMDataSet(DataTable dtSoum)
    {
        DataSet ds = new DataSet();
        ds.Tables.Add(dtSoum);
        DataGrid dg = new DataGrid();
        dg.ItemDataBound += new DataGridItemEventHandler(soumDataGrid_ItemDataBound);
        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.PagerStyle.Visible = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.ItemStyle.CssClass = "normalItem";
        dg.AlternatingItemStyle.CssClass = "AlternateRow";
        dg.CellPadding = 5;
        dg.ID = "tbSoumUsers";
        dg.Width = Unit.Percentage(100);
        dg.DataSource = ds;
        dg.DataBind();
        System.IO.StringWriter swriter = new System.IO.StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(swriter);
        dg.RenderControl(writer);
        string gridHTML = swriter.ToString();
        return gridHTML;
    }

    /// <summary>
    /// Binder for the search grid. Each data row gets div userName_n, a visible checkbox
    /// chkSelected_n and div Type_n. Every row AddSOUMDataToTable adds sets the Selected column, so
    /// Boolean.Parse always gets True or False.
    /// </summary>
    private void soumDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[2].Text = Resources.Management.hdrType;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            HtmlGenericControl usr = new HtmlGenericControl();
            usr.TagName = "div";
            usr.Attributes.Add("id", "userName_" + _gridCounter);
            dgi.Cells[0].Controls.Add(usr);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            usr.InnerText = dgi.Cells[0].Text;
            HtmlInputCheckBox chk = new HtmlInputCheckBox();
            chk.Attributes.Add("id", "chkSelected_" + _gridCounter);
            dgi.Cells[1].Controls.Add(chk);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            chk.Checked = Boolean.Parse(dgi.Cells[1].Text);
            HtmlGenericControl type = new HtmlGenericControl();
            type.TagName = "div";
            type.Attributes.Add("id", "Type_" + _gridCounter);
            dgi.Cells[2].Controls.Add(type);
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            type.InnerText = dgi.Cells[2].Text;
            _gridCounter++;
        }
    }
    /// <summary>
    /// Searches users of the posted security label by name and email through the user role manager
    /// client.
    /// </summary>
    private IUserCollection FindUsers(string group, string name, string desc, string email, string manager)
    {
        Dictionary<string, object> dictUserSrch = new Dictionary<string, object>();
        // An empty email, and an empty name or a bare *, are sent as null instead of as search
        // text.
        email = (!string.IsNullOrEmpty(email)) ? email : null;
        name = (!string.IsNullOrEmpty(name) && name != @"*") ? name : null;
        // UseIntegrated must be set before UsrSvr is read, because the getter picks the connection
        // string at the moment it opens the connection.
        if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }
        // The criteria get one entry for every user property the server reports for the label,
        // with all colons removed, so LBL: becomes LBL. Only Name and Email get values; every
        // other property is sent as null.
        foreach (KeyValuePair<string, string> pair in UsrSvr.QueryUserProperties(SecurityLabel.Replace(":", "")))
        {
            if (pair.Key == "Name")
            {
                dictUserSrch.Add(pair.Key, name);
            }
            else if (pair.Key == "Email")
            {
                dictUserSrch.Add(pair.Key, email);
            }
            else
            {
                dictUserSrch.Add(pair.Key, null);
            }
        }

        IUserCollection userCollection = UsrSvr.FindUsers(null, dictUserSrch, SecurityLabel.Replace(":", ""));
        return userCollection;
    }
    /// <summary>
    /// Searches groups of the posted label by name only; an empty name or a bare * is sent as null,
    /// and every other reported group property is sent as null.
    /// </summary>
    private IGroupCollection FindGroups(string groupname, string user, string desc)
    {

        Dictionary<string, object> dictUserSrch = new Dictionary<string, object>();
        groupname = (!string.IsNullOrEmpty(groupname) && groupname != @"*") ? groupname : null;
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
                dictUserSrch.Add(pair.Key, groupname);
            }
            else
            {
                dictUserSrch.Add(pair.Key, null);
            }
        }

        IGroupCollection userCollection = UsrSvr.FindGroups(null, dictUserSrch, SecurityLabel.Replace(":", ""));
        return userCollection;
    }
    #endregion

    #region DataLevelSecurity

    /// <summary>
    /// Shows the child associations of the SmartObject tied to the posted UID. A fixed Guid and the
    /// UID select the SmartObjects and only the first one is used. When none match, an INFORMATION
    /// line is written instead of a grid. The grid HTML is written in the finally block only when
    /// non-empty, and the catch clears it before rethrowing, so a failure never writes a partial
    /// grid before the error text.
    /// </summary>
    private void GetDataLevelMappingInfo()
    {
        string html = "";
        WindowsImpersonationContext impContext = null;
        SmartObjectManagementServer soMngSvr = null;
        try
        {
            soMngSvr = new SmartObjectManagementServer();
            soMngSvr.CreateConnection();
            SmartObjectExplorer soInfoExplorer = null;
            SmartObjectInfoCollection smObjCol = null;
            // Under Forms the connection opens without impersonation and with the non-integrated
            // string. Otherwise the caller is impersonated only around Open with the integrated
            // string and undone straight after.
            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
            }
            else
            {
                impContext = Impersonate();
                try
                {
                    soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    impContext.Undo();
                }
            }
            soInfoExplorer = soMngSvr.GetSmartObjects(new Guid("E5609413-D844-4325-98C3-DB3CACBD406D"), Request.Form["UID"]);
            if (soInfoExplorer.SmartObjects.Count == 0)
            {
                Response.Write("INFORMATION: " + Resources.Management.ex_NoDataLevelMapping);
                return;
            }
            smObjCol = soInfoExplorer.SmartObjects;
            foreach (SmartObjectInfo soInfo in smObjCol)
            {
                SmartObjectDefinition soDefn = GetSmartObjectDefinition(soInfo, soMngSvr.Connection);
                GetAssociationsForSmartObject(soMngSvr, soInfo, ref html, soDefn);
                // The break stops after the first SmartObject, so at most one grid is produced.
                break;
            }
        }
        catch (Exception ex)
        {
            html = "";
            throw ex;
        }
        finally
        {
            if (impContext != null)
            {
                impContext.Undo();
            }
            if (html != "")
            {
                Response.Write(html);
            }
            ConnectionClass.DisposeOfBaseApi(soMngSvr);
        }
    }
    /// <summary>
    /// Loads a definition by name through a new management client that borrows the caller's open
    /// connection, so no second connection is opened.
    /// </summary>
    private SmartObjectDefinition GetSmartObjectDefinition(SmartObjectInfo soInfo, SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection conn)
    {
        SmartObjectManagementServer soMngSvr = new SmartObjectManagementServer();
        soMngSvr.CreateConnection();
        soMngSvr.Connection = conn;
        SmartObjectDefinition soDefn = SmartObjectDefinition.Create(soMngSvr.GetSmartObjectDefinition(soInfo.Name));

        return soDefn;
    }
    /// <summary>
    /// Finds the first association on the parent whose name contains the child's name and returns
    /// the name of the parent property that association maps to, or an empty string when no
    /// association matches.
    /// </summary>
    private string GetMapToPropertyNameHTML(SmartObjectDefinition parentSODefinition, SmartObjectDefinition childSODefinition)
    {
        string propertyName = string.Empty;

        AssociatedPropertyCollection assnProps = null;
        foreach (AssociationDefinition assnDefn in parentSODefinition.Associations)
        {
            if (assnDefn.Name.Contains(childSODefinition.Name))
            {
                assnProps = assnDefn.AssociatedProperties;
                break;
            }
        }

        if (assnProps != null)
        {
            for (int i = 0; i < assnProps.Count; i++)
            {
                // propertyName is overwritten on each pass, so with several associated properties
                // the result is the parent property mapped by the last one. Parent properties are
                // looked up by the MapTo value.
                propertyName = parentSODefinition.Properties[assnProps[i].MapTo].Name;
            }
        }
        return propertyName;
    }
    /// <summary>
    /// Lists the child SmartObjects of soInfo in the tbLookup grid, one row each. A row holds the
    /// system name, the display name, a lookup flag that is true when any of the child's Types is
    /// Lookup and false when Types is null, and the parent property its association maps to. The
    /// html passed in is replaced, not appended to.
    /// </summary>
    private void GetAssociationsForSmartObject(SmartObjectManagementServer soMngSvr, SmartObjectInfo soInfo, ref string html, SmartObjectDefinition parentSODefinition)
    {
        try
        {
            bool isLookup = false;
            string deployHtml = string.Empty;
            SmartObjectExplorer exp = soMngSvr.GetAssociationDependancies(soInfo.Guid,
                AssociationDependencyType.Children);
            SmartObjectInfoCollection smIC = exp.SmartObjects;
            int i = 1;
            DataTable lookupGrid = GenerateSmartObjectDependanciesDataTable();
            // Reset so the rows of this grid are numbered from row_0.
            _gridCounter = 0;
            foreach (SmartObjectInfo soSInfo in smIC)
            {

                if (soSInfo.Types != null)
                {
                    isLookup = false;
                    for (int k = 0; k < soSInfo.Types.Length; k++)
                    {
                        if (soSInfo.Types[k] == SmartObjectInfoType.Lookup)
                        {
                            isLookup = true;
                            break;
                        }
                    }
                    SmartObjectDefinition soDefn = AddSmartObjectDataToDataTable(ref lookupGrid, soSInfo, isLookup, ref html, i, soMngSvr.Connection, parentSODefinition);
                    i++;
                }
                else
                {
                    SmartObjectDefinition soDefn = AddSmartObjectDataToDataTable(ref lookupGrid, soSInfo, false, ref html, i, soMngSvr.Connection, parentSODefinition);
                    i++;
                }

            }
            html = GenerateDataSet(lookupGrid, new DataGridItemEventHandler(lookupGrid_ItemDataBound), "tbLookup", Unit.Percentage(100));

        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Column order matters: lookupGrid_ItemDataBound reads cell 1 as the system name, 2 as the
    /// display name, 3 as the lookup flag and 4 as the foreign key.
    /// </summary>
    private DataTable GenerateSmartObjectDependanciesDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Selected");
        dt.Columns.Add("SystemName");
        dt.Columns.Add("DisplayName");
        dt.Columns.Add("Lookup", Type.GetType("System.Boolean"));
        dt.Columns.Add("ForeignKey");
        return dt;
    }
    private SmartObjectDefinition AddSmartObjectDataToDataTable(ref DataTable dt, SmartObjectInfo soInfo,
        bool isLookup, ref string html, int i, SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection conn, SmartObjectDefinition parentSODefinition)
    {


        SmartObjectDefinition soDefn = GetSmartObjectDefinition(soInfo, conn);
        string mapToName = GetMapToPropertyNameHTML(parentSODefinition, soDefn);
        DataRow dr = dt.NewRow();
        dr[0] = false;
        dr[1] = soDefn.Name;
        dr[2] = soDefn.Metadata.DisplayName;
        dr[3] = isLookup;
        dr[4] = mapToName;
        dt.Rows.Add(dr);
        return soDefn;
    }
    /// <summary>
    /// Binder for the associations grid. Only the display-name column has a header caption. Each
    /// row gets a radio button, a visible display name, and hidden divs systemName_n, lookup_n and
    /// foreignKey_n, with row id row_n.
    /// </summary>
    private void lookupGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalProperty = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = "";
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[0].Width = Unit.Pixel(15);
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[1].Width = Unit.Pixel(0);
            dgi.Cells[2].Text = Resources.Management.hdrAssociatedSO;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[2].Width = Unit.Percentage(95);
            dgi.Cells[3].Text = "";
            dgi.Cells[3].Font.Bold = false;
            dgi.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[3].Width = Unit.Pixel(0);
            dgi.Cells[4].Text = "";
            dgi.Cells[4].Font.Bold = false;
            dgi.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[4].Width = Unit.Pixel(0);
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter;
            // The radio buttons share the name rdoAssociations, so only one child can be selected.
            // The markup goes into the cell Text rather than a control, so it renders as written.
            string radioControl = @"<input style=""width:15px;"" type=""radio"" name=""rdoAssociations"" id=""chkSelected_" + _gridCounter + @""" onclick=""javascript:EnableLookupButtons();"" />";
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[0].Text = radioControl;

            HtmlGenericControl smName = new HtmlGenericControl();
            smName.TagName = "div";
            smName.Attributes.Add("id", "systemName_" + _gridCounter);
            smName.Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[1].Controls.Add(smName);
            dgi.Cells[1].Width = Unit.Percentage(0);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            smName.InnerText = dgi.Cells[1].Text;
            HtmlGenericControl displayName = new HtmlGenericControl();
            displayName.TagName = "div";
            displayName.Attributes.Add("id", "displayName_" + _gridCounter);
            dgi.Cells[2].Controls.Add(displayName);
            dgi.Cells[2].Width = Unit.Percentage(95);
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            displayName.InnerHtml = dgi.Cells[2].Text;
            HtmlGenericControl lookup = new HtmlGenericControl();
            lookup.TagName = "div";
            lookup.Attributes.Add("id", "lookup_" + _gridCounter);
            lookup.Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[3].Controls.Add(lookup);
            dgi.Cells[3].Width = Unit.Percentage(0);
            dgi.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            // The Boolean cell renders as True or False; lowering it gives true or false in the
            // hidden div.
            lookup.InnerHtml = dgi.Cells[3].Text.ToLower();
            HtmlGenericControl keyProp = new HtmlGenericControl();
            keyProp.TagName = "div";
            keyProp.Attributes.Add("id", "foreignKey_" + _gridCounter);
            keyProp.Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[4].Controls.Add(keyProp);
            dgi.Cells[4].Width = Unit.Percentage(0);
            dgi.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            keyProp.InnerHtml = dgi.Cells[4].Text;
            _gridCounter++;
        }
    }

    /// <summary>
    /// Turns the posted SmartObject into a lookup. The list method, the key property and the
    /// display properties chosen in the dialog are set on its lookup definition, the definition and
    /// its associations are published, and the association grid is then rendered again.
    /// </summary>
    private void ChangeSmartObjectToLookup()
    {
        WindowsImpersonationContext impContext = null;
        SmartObjectManagementServer soMngSvr = null;
        try
        {
            soMngSvr = new SmartObjectManagementServer();
            soMngSvr.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
            }
            else
            {
                impContext = Impersonate();
                try
                {
                    soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    impContext.Undo();
                }
            }
            try
            {

                SmartObjectDefinition soDefinition = SmartObjectDefinition.Create(soMngSvr.GetSmartObjectDefinition(Request.Form["SmartObjectName"]));
                SmartMethodDefinition lookupMethodDefinition = new SmartMethodDefinition();
                SmartPropertyDefinition keyPropDefnInfo = new SmartPropertyDefinition();
                SmartPropertyDefinition otherPropDefnInfo = new SmartPropertyDefinition();

                LookupDefinition lkDefn = soDefinition.Lookup;
                // ListData names the list method and KeyData the key property. Both are trimmed
                // and used as indexes into the definition, so they must match existing names.
                lookupMethodDefinition = soDefinition.Methods[Request.Form["ListData"].Trim()];
                lkDefn.Method = lookupMethodDefinition;
                keyPropDefnInfo = soDefinition.Properties[Request.Form["KeyData"].Trim()];
                lkDefn.LookupKeyProperties.Add(keyPropDefnInfo);
                // PropData is separated by ☺ and ends with a separator, so the last element is
                // skipped; First☺Last☺ adds two display properties.
                string[] displayPropData = Request.Form["PropData"].Trim().Split('☺');
                for (int i = 0; i < displayPropData.Length - 1; i++)
                {
                    otherPropDefnInfo = soDefinition.Properties[displayPropData[i]];
                    lkDefn.LookupDisplayProperties.Add(otherPropDefnInfo);
                    otherPropDefnInfo = new SmartPropertyDefinition();
                }
                int oldVersion = soDefinition.Version;
                // The definition is published before its associations. GetDataLevelMappingInfo
                // then opens its own connection and writes the refreshed grid for the posted UID.
                soMngSvr.PublishSmartObjectFromLocal(soDefinition.ToXml());
                soMngSvr.PublishAssociations(soDefinition.ToAssociationDeployXml());
                GetDataLevelMappingInfo();
            }
            catch (DependancyException dEx)
            {
                throw dEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (impContext != null)
                    impContext.Undo();
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(soMngSvr);
        }
    }
    /// <summary>
    /// Renders the data-level user search grid. When nothing is found, the header-only grid is
    /// followed by a no-results table.
    /// </summary>
    private void PopulateDataLevelMappedUsers()
    {
        DataTable dtSoum = GenDataLevelDataTable();
        AddDataLevelUsersToDataTable(ref dtSoum, "", Request.Form["Groups"], Request.Form["Users"], "", "", "");
        string html = GenerateDataSet(dtSoum, new DataGridItemEventHandler(dlusersDataGrid_ItemDataBound), "tbDataLevelUsers", Unit.Percentage(100));
        if (dtSoum.Rows.Count == 0)
        {
            html += @"<table style=""width:100%; table-layout:auto""> <tr> <td style=""width:100%;text-align:center""><label style=""width:100%"">"
                                    + Resources.Management.lblNoResultsReturned
                                    + @"</label> </td></tr> </table>";
        }
        Response.Write(html);
    }

    /// <summary>
    /// Column order matters: dlusersDataGrid_ItemDataBound reads positions 0 to 6 as Fqn,
    /// TypeImage, UsersGroups, Type, Label, Domain and Map. Map is left empty and filled with a
    /// button by the binder.
    /// </summary>
    private DataTable GenDataLevelDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Fqn");
        dt.Columns.Add("TypeImage");
        dt.Columns.Add("UsersGroups");
        dt.Columns.Add("Type");
        dt.Columns.Add("Label");
        dt.Columns.Add("Domain");
        dt.Columns.Add("Map");
        return dt;
    }
    /// <summary>
    /// Adds the matching users and groups to the data level table.
    /// </summary>
    /// <param name="dtSoum">The dt soum.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="group">The group.</param>
    /// <param name="name">The name.</param>
    /// <param name="desc">The desc.</param>
    /// <param name="email">The email.</param>
    /// <param name="manager">The manager.</param>
    /// <returns></returns>
    private DataTable AddDataLevelUsersToDataTable(ref DataTable dtSoum, string userName, string group, string name,
                                                string desc, string email, string manager)
    {
        // The sorted list orders rows by full id and drops nothing, but Add throws
        // ArgumentException on a repeated key. An id returned both as a user and as a group
        // therefore fails the request.
        var list = new SortedList<string, string>();
        {
            // SearchFor 0 searches users and groups, 1 only users and 2 only groups; any other
            // value yields no rows.
            if (Request.Form["SearchFor"] == "0" || Request.Form["SearchFor"] == "1")
            {
                IUserCollection userCollection = FindUsers(group, name, desc, email, manager);

                if (userCollection != null)
                {
                    foreach (IUser user in userCollection)
                    {
                        list.Add(user.UserID, "USER");
                    }
                }
            }
            if (Request.Form["SearchFor"] == "0" || Request.Form["SearchFor"] == "2")
            {
                // The group search uses the posted Users text as the group name, so one search box
                // serves both kinds.
                IGroupCollection groupCollection = FindGroups(name, null, desc);
                if (groupCollection != null)
                {
                    foreach (IGroup g in groupCollection)
                    {
                        list.Add(g.GroupID, "GROUP");
                    }
                }
            }
            foreach (KeyValuePair<string, string> value in list)
            {
                DataRow dr = dtSoum.NewRow();
                dr[0] = RemoveLabel(value.Key);
                dr[1] = value.Value;
                dr[2] = ExtractUserName(value.Key);

                if (value.Value == "USER")
                {
                    dr[3] = Resources.Management.typeUser;
                }
                else
                {
                    dr[3] = Resources.Management.typeGroup;
                }
                dr[4] = ExtractLabel(value.Key);
                dr[5] = ExtractDomain(value.Key);
                dtSoum.Rows.Add(dr);
            }
        }
        return dtSoum;
    }

    private string RemoveLabel(string fqn)
    {
        string user = fqn.Substring(fqn.IndexOf(@":") + 1);
        return user;
    }
    private string ExtractLabel(string fqn)
    {
        int index = fqn.IndexOf(@":");
        string user = fqn.Substring(0, index);
        return user;
    }
    private string ExtractDomain(string fqn)
    {
        string domain = " ";
        int index = fqn.IndexOf(@":");
        if (index > -1)
        {
            fqn = fqn.Remove(0, index + 1);
            int firstPart = fqn.IndexOf(@"\");
            if (firstPart > -1)
                domain = fqn.Substring(0, firstPart);
        }
        return domain;
    }
    private string ExtractUserName(string fqn)
    {
        int index = fqn.IndexOf(@"\") + 1;
        string user = fqn.Substring(index);
        return user;
    }
    /// <summary>
    /// Binder for the data-level user grid. Column 0 is hidden on every item, header included,
    /// because its style is set before the item type is checked. Data rows get an icon chosen by
    /// TypeImage, size-limited divs for name, label and domain, and a map button carrying the label
    /// and the fqn.
    /// </summary>
    private void dlusersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        dgi.Cells[0].Style.Add(@"display", @"none");
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Right;
            dgi.Cells[1].Width = Unit.Pixel(20);
            dgi.Cells[2].Text = Resources.Management.hdrName;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[2].Width = Unit.Pixel(40);
            dgi.Cells[3].Text = Resources.Management.hdrType;
            dgi.Cells[3].Font.Bold = false;
            dgi.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[3].Width = Unit.Pixel(40);
            dgi.Cells[4].Text = Resources.Management.hdrLabel;
            dgi.Cells[4].Font.Bold = false;
            dgi.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[4].Width = Unit.Pixel(30);
            dgi.Cells[5].Text = Resources.Management.hdrDomain;
            dgi.Cells[5].Font.Bold = false;
            dgi.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[5].Width = Unit.Pixel(60);
            dgi.Cells[6].Text = Resources.Management.hdrMap;
            dgi.Cells[6].Font.Bold = false;
            dgi.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[6].Width = Unit.Pixel(30);
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            #region cell0
            HtmlGenericControl usr = new HtmlGenericControl();
            usr.TagName = "div";
            usr.InnerText = dgi.Cells[0].Text;
            usr.Attributes.Add("id", "userName_" + _gridCounter);
            dgi.Cells[0].Controls.Add(usr);
            #endregion
            #region cell1

            HtmlImage image = new HtmlImage();
            image.ID = "img_" + _gridCounter;
            if (dgi.Cells[1].Text == "USER")
            {
                image.Src = "../../../Images/Users.gif";
                image.Alt = Resources.Management.typeUser;
            }
            else
            {
                image.Src = "../../../Images/Groups.gif";
                image.Alt = Resources.Management.typeGroup;
            }
            // The USER or GROUP marker is cleared so only the image shows in the cell.
            dgi.Cells[1].Text = string.Empty;


            dgi.Cells[1].Controls.Add(image);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Right;
            dgi.Cells[1].Style.Add(HtmlTextWriterStyle.Width, "20px");
            #endregion
            #region cell2
            HtmlGenericControl userN = new HtmlGenericControl();
            userN.TagName = "div";
            userN.Attributes.Add("id", "userLogin_" + _gridCounter);
            userN.Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            userN.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            userN.Style.Add(HtmlTextWriterStyle.Width, "180px");
            dgi.Cells[2].Controls.Add(userN);
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[2].Wrap = true;
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.Width, "180px");
            userN.InnerHtml = dgi.Cells[2].Text;
            #endregion
            #region cell3

            HtmlGenericControl type = new HtmlGenericControl();
            type.TagName = "div";
            type.Attributes.Add("id", "Type_" + _gridCounter);
            dgi.Cells[3].Controls.Add(type);
            dgi.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[3].Width = Unit.Pixel(40);
            type.InnerText = dgi.Cells[3].Text;


            #endregion
            #region cell4

            HtmlGenericControl label = new HtmlGenericControl();
            label.TagName = "div";
            label.Attributes.Add("id", "label_" + _gridCounter);
            label.Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            label.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            label.Style.Add(HtmlTextWriterStyle.Width, "30px");
            dgi.Cells[4].Controls.Add(label);
            dgi.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[4].Wrap = true;
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.Width, "40px");
            label.InnerText = dgi.Cells[4].Text;
            #endregion
            #region cell5

            HtmlGenericControl domain = new HtmlGenericControl();
            domain.TagName = "div";
            domain.Attributes.Add("id", "domain_" + _gridCounter);
            domain.Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            domain.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            domain.Style.Add(HtmlTextWriterStyle.Width, "60px");
            dgi.Cells[5].Controls.Add(domain);
            dgi.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[5].Wrap = true;
            dgi.Cells[5].Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
            dgi.Cells[5].Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            dgi.Cells[5].Style.Add(HtmlTextWriterStyle.Width, "60px");

            domain.InnerText = dgi.Cells[5].Text;
            #endregion
            #region cell6

            string mapButton = string.Format(@"<input style=""width:30px; height:15px;"" id=""btnMap_{0}"" onclick=""javascript:MapUserRights('{1}:{2}');"" type=""button"" class=""button"" value=""..."" />"
                , _gridCounter, label.InnerText.Replace(@"\", @"\\").Replace("'", @"\'"), usr.InnerText.Replace(@"\", @"\\").Replace("'", @"\'"));
            dgi.Cells[6].Text = mapButton;
            dgi.Cells[6].Width = Unit.Pixel(30);
            dgi.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            #endregion
            _gridCounter++;
        }
    }
    /// <summary>
    /// Builds the lookup setup dialog for the SmartObject named by the posted Lookup field: a
    /// dropdown of its List methods, and a table of properties to mark as unique key or display
    /// value. Both grids are returned in one response, separated by a line break.
    /// </summary>
    private void GetListPropData()
    {

        SmartObjectClientServer soClient = null;
        try
        {
            soClient = new SmartObjectClientServer();
            soClient.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                soClient.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
            }
            else
            {
                WindowsImpersonationContext impContext = Impersonate();
                try
                {
                    soClient.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    impContext.Undo();
                }
            }
            using (SmartObject soLookup = soClient.GetSmartObject(Request.Form["Lookup"]))
            {
                SmartListMethodCollection smListMethodCol = soLookup.ListMethods;
                SmartPropertyCollection smPropCol = soLookup.Properties;
                if (smListMethodCol.Count > 0)
                {
                    DataTable dt = GenListDataTable();
                    DataTable dtProp = GenPropDataTable();
                    HtmlSelect select = new HtmlSelect();
                    select.Attributes.Add("id", "ddSmartList");
                    select.Style.Add(HtmlTextWriterStyle.Width, "98%");
                    select.Attributes.Add("class", "normalItem");
                    foreach (SmartListMethod meth in smListMethodCol)
                    {
                        // Only methods of type List are offered, because the lookup runs through
                        // ExecuteList.
                        if (meth.Type == MethodType.List)
                        {
                            ListItem li = new ListItem();
                            li.Value = meth.Name;
                            li.Text = meth.Name;
                            select.Items.Add(li);
                        }
                    }
                    System.IO.StringWriter swriter = new System.IO.StringWriter();
                    HtmlTextWriter writer = new HtmlTextWriter(swriter);
                    select.RenderControl(writer);
                    string ddHTML = swriter.ToString();
                    // The rendered dropdown is stored as the data of the single list row;
                    // listGrid_ItemDataBound places it into a div as inner HTML.
                    AddListDatatoTable(ref dt, ddHTML);
                    foreach (SmartProperty smProp in smPropCol)
                    {
                        // Binary, XML, multi-value and unset properties are left out of the
                        // property table.
                        if (smProp.Type != PropertyType.Binary && smProp.Type != PropertyType.XML &&
                            smProp.Type != PropertyType.MultiValue && smProp.Type != PropertyType.NotSet)
                        {
                            AddPropDatatoTable(ref dtProp, smProp.Name);
                        }
                    }
                    // The counter is reset before each grid, so both grids number their rows from
                    // 0 and both contain ids such as row_0.
                    _gridCounter = 0;
                    string listHTML = GenerateDataSet(dt, new DataGridItemEventHandler(listGrid_ItemDataBound), "tbList", Unit.Percentage(100));
                    _gridCounter = 0;
                    listHTML += "<br/>" + GenerateDataSet(dtProp, new DataGridItemEventHandler(propGrid_ItemDataBound), "tbProp", Unit.Percentage(100));
                    Response.Write(listHTML);
                }
                else
                {
                    // A SmartObject with no list methods at all fails here, and Page_Load reports
                    // the localized message.
                    throw new Exception(Resources.Management.ex_NoListMethods);
                }
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(soClient);
        }
    }
    /// <summary>
    /// One row per dropdown: the rendered select markup and a Lookup flag that the list binder does
    /// not display.
    /// </summary>
    private DataTable GenListDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("ListMethodName");
        dt.Columns.Add("Lookup",
                       Type.GetType("System.Boolean"));
        return dt;
    }
    private void AddListDatatoTable(ref DataTable dtList,
                                                                string listMethodName)
    {
        DataRow dr = dtList.NewRow();
        dr[0] = listMethodName;
        dr[1] = false;
        dtList.Rows.Add(dr);
    }
    /// <summary>
    /// Binder for the list-method row. Cell 0 shows the literal label Lookup Method, and cell 1
    /// shows the dropdown markup taken from cell 0 as inner HTML, at 40% and 60% width.
    /// </summary>
    private void listGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalProperty = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = "";
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter;

            HtmlGenericControl listMethodName = new HtmlGenericControl();
            listMethodName.TagName = "div";
            listMethodName.Attributes.Add("id", "listMethodName_" + _gridCounter);
            dgi.Cells[0].Controls.Add(listMethodName);
            dgi.Cells[0].Width = Unit.Percentage(40);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            listMethodName.InnerText = "Lookup Method";

            HtmlGenericControl listMethod = new HtmlGenericControl();
            listMethod.TagName = "div";
            listMethod.Attributes.Add("id", "listMethod_" + _gridCounter);
            dgi.Cells[1].Controls.Add(listMethod);
            dgi.Cells[1].Width = Unit.Percentage(60);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            listMethod.InnerHtml = dgi.Cells[0].Text;
            _gridCounter++;
        }
    }
    /// <summary>
    /// Columns are read by position in propGrid_ItemDataBound: the property name, then the unique
    /// flag, then the display flag.
    /// </summary>
    private DataTable GenPropDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("PropName");
              dt.Columns.Add("Unique", Type.GetType("System.Boolean"));
        dt.Columns.Add("Display", Type.GetType("System.Boolean"));
        return dt;
    }
    private void AddPropDatatoTable(ref DataTable dtProp, string propName)
    {
        DataRow dr = dtProp.NewRow();
        dr[0] = propName;
        dr[1] = false;
        dr[2] = false;
        dtProp.Rows.Add(dr);
    }
    /// <summary>
    /// Binder for the property table. The unique column gets a radio button from the shared group
    /// prop, so exactly one key property can be chosen. The display column gets checkbox
    /// chkSelected_n, checked from the stored flag, which AddPropDatatoTable always sets to false.
    /// </summary>
    private void propGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalActions = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[1].Text = Resources.Management.hdrUniqueID;
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[2].Text = Resources.Management.hdrDisplayName;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter;
            HtmlGenericControl propName = new HtmlGenericControl();
            propName.TagName = "div";
            propName.Attributes.Add("id", "propName_" + _gridCounter);
            dgi.Cells[0].Controls.Add(propName);
            dgi.Cells[0].Width = Unit.Percentage(40);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            propName.InnerText = dgi.Cells[0].Text;

            string uniqueCtrl = @"<input type=""radio"" name=""prop"" id=""rdoSelected_" + _gridCounter + @""" />";
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[1].Text = uniqueCtrl;

            HtmlInputCheckBox chk = new HtmlInputCheckBox();
            chk.Attributes.Add("id", "chkSelected_" + _gridCounter);
            dgi.Cells[2].Controls.Add(chk);
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            chk.Checked = Boolean.Parse(dgi.Cells[2].Text);

            _gridCounter++;
        }
    }
    private void GetDataForSmartObject()
    {

        GetDataLevelMappingInfoForSmartObject();

    }
    /// <summary>
    /// Opens a management connection the same way as GetDataLevelMappingInfo, takes the first
    /// SmartObject for the fixed Guid and posted UID, and passes it on to render the lookup data of
    /// the child named by SystemName.
    /// </summary>
    private void GetDataLevelMappingInfoForSmartObject()
    {
        WindowsImpersonationContext impContext = null;
        SmartObjectManagementServer soMngSvr = null;
        try
        {
            soMngSvr = new SmartObjectManagementServer();
            soMngSvr.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
            }
            else
            {
                impContext = Impersonate();
                try
                {
                    soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    impContext.Undo();
                }
            }
            SmartObjectExplorer soInfoExplorer = soMngSvr.GetSmartObjects(new Guid("E5609413-D844-4325-98C3-DB3CACBD406D"), Request.Form["UID"]);
            SmartObjectInfoCollection smObjCol = soInfoExplorer.SmartObjects;
            foreach (SmartObjectInfo soInfo in smObjCol)
            {
                GetAssociationsForSmartObject(soMngSvr, soInfo);
                break;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            if (impContext != null)
            {
                impContext.Undo();
            }
            ConnectionClass.DisposeOfBaseApi(soMngSvr);
        }
    }
    /// <summary>
    /// Looks among the children of soInfo for the one whose Name equals the posted SystemName,
    /// ignoring case. Children with null Types are skipped. The match is passed on with a flag
    /// telling whether any of its Types is Lookup.
    /// </summary>
    private void GetAssociationsForSmartObject(SmartObjectManagementServer soMngSvr, SmartObjectInfo soInfo)
    {
        string html = string.Empty;
        string deployHtml = string.Empty;
        string addHTML = string.Empty;
        bool isLookup = false;
        SmartObjectExplorer exp = soMngSvr.GetAssociationDependancies(soInfo.Guid,
            AssociationDependencyType.Children);
        SmartObjectInfoCollection smIC = exp.SmartObjects;
        foreach (SmartObjectInfo soSInfo in smIC)
        {
            if (soSInfo.Types != null)
            {
                if (soSInfo.Name.ToUpper() == Request.Form["SystemName"].ToUpper())
                {
                    for (int i = 0; i < soSInfo.Types.Length; i++)
                    {
                        if (soSInfo.Types[i] == SmartObjectInfoType.Lookup)
                        {
                            isLookup = true;
                            break;
                        }
                    }
                    SetSODependanciesForSmartObject(soSInfo, isLookup, soMngSvr.Connection, soInfo);
                }
            }
        }
    }
    /// <summary>
    /// Writes the checkbox list of lookup values for the posted user and child SmartObject. The
    /// lookup's list method runs, each item is shown by its display properties, and items whose key
    /// value is already in the user's mapping are checked. When the child is not a lookup, nothing
    /// is written.
    /// </summary>
    private void SetSODependanciesForSmartObject(SmartObjectInfo soSInfo, bool isLookup, BaseAPIConnection conn, SmartObjectInfo soParent)
    {

        string deployHtml = string.Empty;
        string addHTML = string.Empty;
        string fullHtml = string.Empty;
        // This manager reads and stores the data security mappings, and it opens its own
        // connection. The SmartObject calls below reuse the caller's connection instead.
        SmartBoxManager sbMngSvr = new SmartBoxManager(Request.Form["ConnString"]);
        try
        {
        sbMngSvr.CreateConnection();
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            sbMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
        }
        else
        {
            WindowsImpersonationContext impContext = Impersonate();
            try
            {
                sbMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                impContext.Undo();
            }
        }
        if (isLookup)
        {
            string soLookupDefinition = soSInfo.Name;
            SmartObjectManagementServer soMngSvr = null;
            SmartObjectClientServer soClient = null;
            try
            {
                soMngSvr = new SmartObjectManagementServer();
                soMngSvr.Connection = conn;
                SmartObjectDefinition parentSODefinition = SmartObjectDefinition.Create(soMngSvr.GetSmartObjectDefinition(soParent.Name));
                SmartObjectDefinition soLookupDefn = SmartObjectDefinition.Create(soMngSvr.GetSmartObjectDefinition(soLookupDefinition));
                LookupDefinition lkDefn = soLookupDefn.Lookup;
                string lkMethodName = string.Empty;
                string lkKeyName = string.Empty;
                List<string> lookupDisplayNames = new List<string>();
                // The lookup must have a method; its first key property supplies the value
                // compared with the stored security ids, and every display property contributes to
                // the shown text.
                if (lkDefn.Method != null)
                {

                    lkMethodName = lkDefn.Method.Name;
                    if (lkDefn.LookupKeyProperties.Count > 0)
                    {
                        lkKeyName = lkDefn.LookupKeyProperties[0].Name;

                    }

                    if (lkDefn.LookupDisplayProperties.Count > 0)
                    {
                        foreach (SmartPropertyDefinition sp in lkDefn.LookupDisplayProperties)
                        {
                            lookupDisplayNames.Add(sp.Name);
                        }

                    }
                }
                else
                {
                    // The message already starts with pageexception, and Page_Load's catch puts
                    // its own prefix in front of it.
                    throw new Exception("pageexception: Cannot perform lookup on object " + soLookupDefinition + ". No lookup information could be found.");
                }

                soClient = new SmartObjectClientServer();
                soClient.Connection = conn;
                using (SmartObject soInstance = soClient.GetSmartObject(soLookupDefinition))
                {
                    soInstance.MethodToExecute = lkMethodName;
                    SmartObjectList soListObj = soClient.ExecuteList(soInstance);
                    if (soListObj.SmartObjectsList.Count > 0)
                    {
                        SmartObject so = soListObj.SmartObjectsList[0];

                        // Doubled backslashes collapse and underscores become spaces, so
                        // DOM\\jo_an becomes DOM\jo an; the label is prefixed when absent.
                        string userName = Request.Form["UserName"].Replace(@"\\", @"\").Replace(@"_", @" ");
                        if (!userName.Contains(SecurityLabel))
                        {
                            userName = SecurityLabel + userName;
                        }
                        // Reads the user's existing mapping for the parent object and the posted
                        // foreign key property; dsm may be null, and then no item starts checked.
                        DataSecurityMapping dsm = sbMngSvr.GetUserDataSecurityMapping(userName, soParent.Name, Request.Form["ForeignKey"]);
                        string securityId = null;

                        DataTable dtSoum = GenerateDataDataTable();
                        fullHtml += "<strong>" + so.Metadata.DisplayName + "</strong><br/>";

                        fullHtml += @"<div style=""width:450px; height:200px; overflow-x:hidden; overflow-y:scroll;"">";
                        for (int i = 0; i < soListObj.SmartObjectsList.Count; i++)
                        {
                            bool isSelected = false;
                            if (dsm != null)
                            {
                                for (int j = 0; j < dsm.SecurityIds.Count; j++)
                                {
                                    // Key values are compared as strings with the stored security
                                    // ids, and the search stops at the first match.
                                    if (dsm.SecurityIds[j] == soListObj.SmartObjectsList[i].Properties[lkKeyName].Value)
                                    {
                                        securityId = dsm.SecurityIds[j];
                                        isSelected = true;
                                        break;
                                    }
                                }
                            }
                            string display = "";
                            // Display values are joined with trailing spaces, and an empty value
                            // shows as [No Data]. Values N1 and empty give N1 [No Data] .
                            for (int k = 0; k < lookupDisplayNames.Count; k++)
                            {
                                if (!string.IsNullOrEmpty(soListObj.SmartObjectsList[i].Properties[
                                       lookupDisplayNames[k]].Value))
                                {
                                    display = display +
                                              soListObj.SmartObjectsList[i].Properties[
                                                                           lookupDisplayNames[k]].Value + @" ";
                                }
                                else
                                    display += @"[No Data] ";

                            }
                            AddDataToDataTable(ref dtSoum, display, isSelected,
                                                        so.Name, lkKeyName,
                                                        soListObj.SmartObjectsList[i].Properties[lkKeyName].Value);

                        }
                        // The grid sits inside a fixed-size scrolling div. The hidden input
                        // props_{name} carries the key property name so the posted selection can
                        // name it.
                        string htmlData = GenerateDataSet(dtSoum, new DataGridItemEventHandler(datadataGrid_ItemDataBound), "tbData", Unit.Percentage(100));
                        fullHtml += htmlData;
                        fullHtml += @"</div>";
                        fullHtml += @"<input type=""hidden"" id=""props_" + so.Name + @""" value=""" + lkKeyName + @""" />";
                    }
                    // When the list returned no items, fullHtml is still empty and an empty
                    // response is written.
                    Response.Write(fullHtml);
                }
            }
            finally
            {
                ConnectionClass.DisposeOfBaseApi(soMngSvr);
                ConnectionClass.DisposeOfBaseApi(soClient);
            }
        }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(sbMngSvr);
        }
    }
    /// <summary>
    /// Selected is an untyped column, so the stored bool becomes the text True or False, which
    /// datadataGrid_ItemDataBound parses back.
    /// </summary>
    private DataTable GenerateDataDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Display");
        dt.Columns.Add("Selected");
        dt.Columns.Add("SOName");
        dt.Columns.Add("SOKey");
        dt.Columns.Add("OtherVal");
        return dt;
    }
    private void AddDataToDataTable(ref DataTable dt, string display, bool isSelected,
                                                string soName, string soKey, string otherVal)
    {
        DataRow dr = dt.NewRow();
        dr[0] = display;
        dr[1] = isSelected;
        dr[2] = soName;
        dr[3] = soKey;
        dr[4] = otherVal;
        dt.Rows.Add(dr);
    }
    /// <summary>
    /// Binder for the lookup-value grid. The display text goes into a div whose id joins the
    /// SmartObject name, the word div and the key value with ☺, and whose name and key attributes
    /// carry the SmartObject and key property names. The three helper columns are hidden and zero
    /// width, and the checkbox comes from Selected.
    /// </summary>
    private void datadataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int totalProperty = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrDisplayName;
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            dgi.Cells[1].Text = "";
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[2].Text = "";
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[3].Text = "";
            dgi.Cells[3].Font.Bold = false;
            dgi.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[3].Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[4].Text = "";
            dgi.Cells[4].Font.Bold = false;
            dgi.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)
           || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter;
            HtmlGenericControl displayName = new HtmlGenericControl();
            displayName.TagName = "div";
            displayName.Attributes.Add("id", dgi.Cells[2].Text + "☺div☺" + dgi.Cells[4].Text);
            displayName.Attributes.Add("name", dgi.Cells[2].Text);
            displayName.Attributes.Add("key", dgi.Cells[3].Text);
            dgi.Cells[0].Controls.Add(displayName);
            dgi.Cells[0].Width = Unit.Percentage(40);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            displayName.InnerText = dgi.Cells[0].Text;
            HtmlInputCheckBox chk = new HtmlInputCheckBox();
            chk.Attributes.Add("id", "chkSelected_" + _gridCounter);
            dgi.Cells[1].Controls.Add(chk);
            dgi.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            chk.Checked = Boolean.Parse(dgi.Cells[1].Text);
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[2].Style.Add(HtmlTextWriterStyle.Width, "0px");
            dgi.Cells[3].Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[3].Style.Add(HtmlTextWriterStyle.Width, "0px");
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.Display, "none");
            dgi.Cells[4].Style.Add(HtmlTextWriterStyle.Width, "0px");
            _gridCounter++;
        }
    }

    /// <summary>
    /// Rebuilds the parent's association to the lookup. It finds the association whose name
    /// contains the lookup's name and whose Version equals oldVersion, removes it, and adds one
    /// association per former associated property mapped to the same parent property. The parent
    /// and the lookup's associations are then published. When no association matches, nothing is
    /// changed or published.
    /// </summary>
    private void ResetAssocationMapping(SmartObjectDefinition soLookupDefinition, int oldVersion, SmartObjectDefinition parentSODefinition, SmartObjectManagementServer soMngSvr)
    {
        AssociationDefinition assnDefn = null;
        AssociatedPropertyCollection assnProps = null;
        foreach (AssociationDefinition tAssnDefn in parentSODefinition.Associations)
        {
            if (tAssnDefn.Name.Contains(soLookupDefinition.Name) && tAssnDefn.Version == oldVersion)
            {
                assnDefn = tAssnDefn;
                assnProps = tAssnDefn.AssociatedProperties;
                break;
            }
        }

        if (assnDefn != null && assnProps != null)
        {
            parentSODefinition.RemoveAssociation(assnDefn);
            SmartPropertyDefinition[] AssProps = new SmartPropertyDefinition[assnProps.Count];
            for (int i = 0; i < assnProps.Count; i++)
            {
                parentSODefinition.AddAssociation(soLookupDefinition, soLookupDefinition.Properties[assnProps[i].Name], parentSODefinition.Properties[assnProps[i].MapTo], soLookupDefinition.Name, new Display(@"", @""));
            }
            soMngSvr.PublishSmartObject(parentSODefinition.ToSmartObjectDeployXml());
            soMngSvr.PublishAssociations(soLookupDefinition.ToAssociationDeployXml());
        }

    }

    #region map rights
    /// <summary>
    /// Produces the same output as the GetDataForSO request.
    /// </summary>
    private void MapRights()
    {
        GetDataForSmartObject();

    }
    #endregion
    #endregion
    #region data level user mapping
    /// <summary>
    /// Replaces a user's data-level mapping for the posted UID. The first stored mapping whose user
    /// matches the posted UserName, ignoring case, is removed, and new mappings are then created
    /// from MapData.
    /// </summary>
    private void SaveDataLevelUserMappings()
    {
        SmartBoxManager sbMngr = new SmartBoxManager(Request.Form["ConnString"]);
        try
        {
        sbMngr.CreateConnection();
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            sbMngr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
        }
        else
        {
            WindowsImpersonationContext impContext = Impersonate();
            try
            {
                sbMngr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                impContext.Undo();
            }
        }
        // Only the first matching mapping is removed; the loop stops there.
        DataSecurityMapping[] dsmArr = sbMngr.GetUserObjectSecurityMappings(Request.Form["UID"]);
        if (dsmArr != null)
        {
            for (int i = 0; i < dsmArr.Length; i++)
            {
                if (string.Equals(dsmArr[i].User, Request.Form["UserName"].Replace("\\\\", "\\"), StringComparison.InvariantCultureIgnoreCase))
                {
                    sbMngr.RemoveDataSecurityMapping(dsmArr[i]);
                    break;
                }
            }
            dsmArr = null;
        }
        // MapData entries are separated by semicolons and end with a semicolon, and each entry
        // reads lookup☺x☺keyvalue. The first field groups the entries and the third is the
        // security id.
        string[] mappedData = Request.Form["MapData"].Split(";".ToCharArray());
        string[] keyData = Request.Form["KeyData"].Split("☺".ToCharArray());
        string foreignKey = Request.Form["ForeignKey"];
        DataSecurityMapping dsm = new DataSecurityMapping();
        for (int i = 0; i < mappedData.Length - 1; i++)
        {
            string[] d = mappedData[i].Split("☺".ToCharArray());
            string sysObjName = Request.Form["UID"];
            string lookupName = d[0];
            string foreignKeyValue = d[2];
            string foreignKeyDispValue = string.Empty;
            if (string.IsNullOrEmpty(dsm.SystemObjectName))
            {
                dsm.PropertyName = foreignKey;
                dsm.User = Request.Form["UserName"].Replace("\\\\", "\\");
                dsm.SystemObjectName = sysObjName;
            }
            int j = i + 1;
            // Consecutive entries with the same first field become one mapping. A mapping is
            // created when the next entry is empty or starts a different group. A☺x☺1;A☺x☺2;B☺y☺7;
            // saves A with ids 1 and 2, then B with id 7. The trailing empty entry keeps j in
            // range, because the loop stops one short of it.
            if (string.IsNullOrEmpty(mappedData[j]) || mappedData[j].Split("☺".ToCharArray())[0] != mappedData[i].Split("☺".ToCharArray())[0])
            {
                dsm.SecurityIds.Add(foreignKeyValue);
                sbMngr.CreateDataSecurityMapping(dsm);
                dsm = null;
                dsm = new DataSecurityMapping();
            }
            else
            {
                dsm.SecurityIds.Add(foreignKeyValue);
            }
        }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(sbMngr);
        }
    }
    #endregion
    /// <summary>
    /// Lists every user that has a data-level mapping on the posted UID in the tbSoumUsers grid,
    /// one row per mapping, so a user with several mappings appears several times. When the server
    /// returns no array, an empty response is written.
    /// </summary>
    private void GetDataLevelMappedUsers()
    {
        SmartBoxManager sbMngr = new SmartBoxManager(Request.Form["ConnString"]);
        try
        {
        sbMngr.CreateConnection();
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            sbMngr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false));
        }
        else
        {
            WindowsImpersonationContext impContext = Impersonate();
            try
            {
                sbMngr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), true));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                impContext.Undo();
            }
        }
        DataTable dtSoum = GenDataLevelDataTable();
        DataSecurityMapping[] dsmArr = sbMngr.GetUserObjectSecurityMappings(Request.Form["UID"]);
        string html = string.Empty;
        if (dsmArr != null)
        {
            for (int i = 0; i < dsmArr.Length; i++)
            {
                DataSecurityMapping dsm = dsmArr[i];
                string userName = dsm.User;
                AddExistingUsersToDataTable(ref dtSoum, userName);
            }
            html = GenerateDataSet(dtSoum, new DataGridItemEventHandler(dlusersDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));
        }
        Response.Write(html);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(sbMngr);
        }
    }
    #region private methods
    /// <summary>
    /// Adds an already mapped user to the data table.
    /// </summary>
    /// <param name="dtSoum">The dt soum.</param>
    /// <param name="userName">Name of the user.</param>
    private void AddExistingUsersToDataTable(ref DataTable dtSoum, string userName)
    {


        // Same column mapping as AddDataLevelUsersToDataTable, but always typed as a user. Map
        // stays empty for the binder's button, and userName must contain a colon for ExtractLabel.
        DataRow dr = dtSoum.NewRow();
        dr[0] = RemoveLabel(userName);
        dr[1] = "USER";
        dr[2] = ExtractUserName(userName);
        dr[3] = Resources.Management.typeUser;

        dr[4] = ExtractLabel(userName);
        dr[5] = ExtractDomain(userName);

        dtSoum.Rows.Add(dr);
    }
    /// <summary>
    /// Returns the name of the first key property of the named SmartObject's lookup, or an empty
    /// string when the lookup has no method. When a method is set, both the key and the display
    /// property collections are indexed at 0, so neither may be empty.
    /// </summary>
    private string GetLookupPropertyName(string SmartObjectName)
    {
        SmartObjectManagementServer soMngSvr = null;
        WindowsImpersonationContext impContext = null;
        try
        {
            soMngSvr = new SmartObjectManagementServer();
            soMngSvr.CreateConnection();
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                impContext = Impersonate();
            }
            soMngSvr.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            if (impContext != null)
            {
                impContext.Undo();
            }
            SmartObjectDefinition soDefinition = SmartObjectDefinition.Create(soMngSvr.GetSmartObjectDefinition(SmartObjectName));
            LookupDefinition myLookup = soDefinition.Lookup;
            string lookupListMethodName = string.Empty;
            string lookupKeyPropName = string.Empty;
            string lookupDisplayPropName = string.Empty;
            if (myLookup.Method != null)
            {

                lookupListMethodName = myLookup.Method.Name;
                lookupKeyPropName = myLookup.LookupKeyProperties[0].Name;
                lookupDisplayPropName = myLookup.LookupDisplayProperties[0].Name;
            }
            return lookupKeyPropName;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(soMngSvr);
        }
    }

    /// <summary>
    /// Called when unload.
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
    protected override void OnUnload(EventArgs e)
    {
        // Disposes the user role manager client that UsrSvr may have created during the request,
        // then continues the normal unload.
        if (_usrSvr != null)
        {
            ConnectionClass.DisposeOfBaseApi(_usrSvr);
        }
        base.OnUnload(e);
    }
    #endregion
    #endregion
}
