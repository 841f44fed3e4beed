/*
 * Handles AJAX posts for a workflow server management plugin. Page_Load copies the posted form
 * fields into page state, then dispatches on PageType to one handler, and most handlers write
 * their result straight into the response body. The API and UsrSvr properties create connections
 * to the host named by the posted HostServerName and HostServerPort, so those fields must be set
 * before any handler reads either property. A finally block disposes both connections and clears
 * their fields, so nothing stays connected between requests. Errors reach the caller as response
 * text starting with INFORMATION: or pageexception:, not as HTTP failures.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;

using SourceCode.Management.Plugins;
using SourceCode.Management.Plugins.K2Server;
using Plugin = SourceCode.Management.Plugins.K2Server.K2ServerPlugin;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.Filtering;

using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Workflow.Client;

using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing;

using UserRoleManager = SourceCode.Security.UserRoleManager.Management;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{

 #region Fields

        private bool _loading = false;
        /// <summary>
        /// Backing field for API; Page_Load's finally block disposes its connection and sets it to
        /// null, so every request starts without one.
        /// </summary>
        private WorkflowManagement _api;
        /// <summary>
        /// Holds the posted SecurityLabel with a colon appended, e.g. "Label" is stored as
        /// "Label:"; a missing field gives just ":", because concatenating null yields an empty
        /// string.
        /// </summary>
        private string _securityLabel;
        private string _defZone;
        /// <summary>
        /// Selects which GetConnectionString overload UsrSvr uses; false unless set.
        /// </summary>
        private bool _useIntegrated = false;
        /// <summary>
        /// Created at most once per request by UsrSvr, then disposed and cleared in Page_Load's
        /// finally block.
        /// </summary>
        private SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer _usrSvr;
        List<string> _availZones;
        private UserRoleManager.UserRoleManager _roleManager;

        #endregion
 
        #region Properties
        /// <summary>
        /// Returns the workflow management object. It builds a new one when none exists or its
        /// Connection is null, and reopens the existing connection when it has dropped. A newly
        /// built instance is returned as the constructor leaves it. It reads hostServerName and
        /// hostServerPort, so it must not be used before Page_Load has set them.
        /// </summary>
        private WorkflowManagement API
        {
            get
            {
                if (_api == null)
                {
                    _api = new WorkflowManagement(hostServerName, hostServerPort);
                }
                else if (_api.Connection == null)
                {
                    _api = new WorkflowManagement(hostServerName, hostServerPort);
                }
                else if (_api.Connection.IsConnected == false)
                {
                    // Reuses the same object and reopens its connection instead of constructing a
                    // replacement.
                    _api.Open();
                }
                return _api;
            }
        }
        public String SecurityLabel
        {
            get
            {
                return _securityLabel;
            }
            set
            {
                _securityLabel = value;
            }
        }

        public String DefZone
        {
            get
            {
                return _defZone;
            }
            set
            {
                _defZone = value;
            }
        }
        public bool UseIntegrated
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
        /// <summary>
        /// Creates the user role manager client once and calls CreateConnection on every read. It
        /// opens the connection only when it is not yet connected, using a connection string built
        /// from the posted host and port.
        /// </summary>
        public SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer UsrSvr
        {
            get
            {
                String cstr = string.Empty;
                
                if (_usrSvr == null) _usrSvr = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();

                ((BaseAPI)_usrSvr).CreateConnection();
                // Opening only when unconnected lets several reads in one request share the open
                // connection.
                if (((BaseAPI)_usrSvr).Connection.IsConnected == false)
                {
                    if (UseIntegrated == false)
                    {
                        // UInt32.Parse turns "5555" into 5555 but throws on a null, empty or
                        // non-numeric port such as "abc"; Page_Load's catch then writes the error
                        // as a pageexception message.
                        cstr = ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort));
                    }
                    else
                    {
                        // The integrated branch differs only by the extra false argument; what it
                        // changes is decided inside ConnectionClass.
                        cstr = ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort), false);
                    }
                    ((BaseAPI)_usrSvr).Connection.Open(cstr);

                }
                return _usrSvr;
            }
        } 
 #endregion
  /// <summary>
  /// Runs once per request. A post sets the page fields from the form and runs exactly one handler
  /// chosen by PageType, and an unknown PageType runs none. Any exception is turned into response
  /// text. The finally block always releases both connections, whether the handler succeeded or
  /// failed.
  /// </summary>
  protected void Page_Load(object sender, EventArgs e)
  {
      try
      {
          // Only requests that carry form fields are dispatched; a request with none writes
          // nothing here.
          if (Request.Form.Count > 0)
          {
              // These must be read before dispatch because the handlers and the API and UsrSvr
              // properties use them; a missing key leaves the field null.
              processFolder = Request.Form["ProcessFolder"];
              processName = Request.Form["ProcessName"];
              procSetId = Request.Form["ProcSetId"];
              domain = Request.Form["Domain"];
              
              hostServerName = Request.Form["HostServerName"];
              hostServerPort = Request.Form["HostServerPort"];              
              actID = Request.Form["ActID"];
              procId = Request.Form["ProcID"];
              SecurityLabel = Request.Form["SecurityLabel"] + ":";

              //Save Changes on K2 Rights
              if (Request.Form["PageType"] == "SaveK2Rights")
              {
                  //Flag to check if its a new user group permission
                  if (Request.Form["IsNew"] != null)
                  {
                      // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                      // other value, e.g. "1", throws FormatException, and SaveUserPermissions is
                      // then never reached.
                      bool isNew = Convert.ToBoolean(Request.Form["IsNew"].ToString());

                      SaveUserPermissions();

                  }
              }
              //Filter Query
              else if (Request.Form["PageType"] == "SetQueryGrid")
              {
                  // Writes the markup returned by SetPagedListView for the current filter.
                  Response.Write(SetPagedListView());
              }
              //Save User Page Size
              else if (Request.Form["PageType"] == "SaveUserPageSize")
              {
                  Response.Write(TopQueryBuilder.SaveUserpageSize());
              }
              //Save User Preferences
              else if (Request.Form["PageType"] == "SaveUserPreference")
              {
                  // A missing ListName makes ToString throw NullReferenceException, which the
                  // outer catch reports.
                  string lstName = Request.Form["ListName"].ToString();
                  Response.Write(TopQueryBuilder.SaveUserPreference(lstName));
              }
              //Get User Data
              else if (Request.Form["PageType"] == "GetSoumData")
              {
                  string dtResults = GetUserData();
                  Response.Write(dtResults);
              }
              //Get Security Users Data
              else if (Request.Form["PageType"] == "GetSecSoumData")
              {
                  string dtResults = GetSecurityUsersData();
                  Response.Write(dtResults);
              }
              
              //Add SOUM User Groups and K2 Permission
              else if (Request.Form["PageType"] == "AddSOUMData")
              {
                  GetInitialUserGroupPermissions();
              }
              //Add Security User Groups and K2 Permission
              else if (Request.Form["PageType"] == "AddSecuritySOUMData")
              {
                  AddAdminPermissions();
              }
              //Get Process Instances
              else if (Request.Form["PageType"] == "GetProcInstances")
              {
                  GetProcessInstances(false);
              }
              //Search for Process Instances
              else if (Request.Form["PageType"] == "FindProcInstances")
              {
                  GetProcessInstances(true);
              }
              //Start Process
              else if (Request.Form["PageType"] == "StartProcess")
              {
                  StartProcessInstance();
              }
              //Stop Process
              else if (Request.Form["PageType"] == "StopProcess")
              {
                  StopProcessInstance();
              }
              //Delete Process
              else if (Request.Form["PageType"] == "DeleteProcess")
              {
                  DeleteProcessInstance();
              }
              //Create Process
              else if (Request.Form["PageType"] == "CreateProcess")
              {
                  CreateProcessInstance();
              }

              else if(Request.Form["PageType"] == "GetDataFields")
                  {
                GetDataFields();
                  }


              else if (Request.Form["PageType"] == "ShowExistingUsers")
              {
                  // ShowExistingUsers(true) serves the user pages and ShowExistingUsers(false) the
                  // security user pages; AddUsers and AddSecurityUsers below make the same two
                  // calls.
                  Response.Write(ShowExistingUsers(true));
              }
              else if (Request.Form["PageType"] == "ShowExistingSecUsers")
              {
                  Response.Write(ShowExistingUsers(false));
              }

              //Add New Users
              else if (Request.Form["PageType"] == "AddUsers")
              {
                  Response.Write(ShowExistingUsers(true));
              }
              else if (Request.Form["PageType"] == "AddSecurityUsers")
              {
                  Response.Write(ShowExistingUsers(false));
              }
              //Save Security Admin User Permissions
              else if (Request.Form["PageType"] == "SaveSecUsers")
              {
                  if (Request.Form["IsNew"] != null)
                  {
                      // Parses IsNew just as the SaveK2Rights branch does, so a value other than
                      // true or false stops before SaveAdminPermissions runs.
                      bool isNew = Convert.ToBoolean(Request.Form["IsNew"].ToString());
                      SaveAdminPermissions();
                  }
              }
              //Set process Version to default
              else if (Request.Form["PageType"] == "SetDefaultVersion")
              {
                  SetProcessVersion();
              }
              //Get Process Version
              else if (Request.Form["PageType"] == "GetDefaultVersion")
              {
                  GetProcesses();
              }
              //Get Process Default Version
              else if (Request.Form["PageType"] == "GetProcessSetDefaultVersion")
              {
                  Response.Write(GetProcessSetDefaultVersion());
              }
              //Get Worklist Items
              else if (Request.Form["PageType"] == "GetWorklists")
              {
                  GetWorklistItems(Request.Form["Destination"], Request.Form["Process"], Request.Form["Activity"],
                      Request.Form["Event"], Request.Form["Folio"]);
              }
              //Get Worklist Items or Gets ProcessErrorProfile properties
              else if (Request.Form["PageType"] == "GetProcesses")
              {
                  // A non-empty Process loads the error profiles of that process; an empty or
                  // missing Process lists all processes instead.
                  if (!string.IsNullOrEmpty(Request.Form["Process"]))
                  {
                      GetProcessErrorProfiles(Request.Form["Process"]);
                  }
                  else
                  {
                      Response.Write(GetAllProcesses());
                  }
              }
              //Get user to redirect worklist items to
              else if (Request.Form["PageType"] == "GetRedirUserList")
              {
                  Response.Write(GetWorklistItemRedirectUsers());
              }
              //Redirect worklist Items
              else if (Request.Form["PageType"] == "RedirWorklists")
              {
                  RedirWorklistItems();
              }
              //Release a locked worklist item
              else if (Request.Form["PageType"] == "ReleaseWorklist")
              {
                  ReleaseWorkListItem();

              }
              else if (Request.Form["PageType"] == "Security")
              {
                  GetServerPermissions();

              }
              else if (Request.Form["PageType"] == "ViewUserDetails")
              {
                  GetUserGroupPermissions();
              }
              else if (Request.Form["PageType"] == "SaveUserDetails")
              {
                  SaveUserGroupPermissions();
              }
              else if (Request.Form["PageType"] == "GetStringTable")
              {
                  GetStringTable();
              }
              else if (Request.Form["PageType"] == "SetStringTable")
              {
                  SetStringTable(false);
              }
              else if (Request.Form["PageType"] == "UpdateStringTable")
              {
                  SetStringTable(true);
              }
              else if (Request.Form["PageType"] == "DeleteStringTable")
              {
                  DeleteStringTable();
              }
              else if (Request.Form["PageType"] == "AddServer")
              {
                  AddNewServer();
              }
              else if (Request.Form["PageType"] == "GetServerData")
              {
                  GetServerData();
              }
              else if (Request.Form["PageType"] == "SaveServerConfig")
              {
                  SaveServerConfigSettings();
              }
              else if (Request.Form["PageType"] == "DeleteServer")
              {
                  DeleteServer();
              }
              else if (String.Equals(Request.Form["PageType"], "GetClientEvents", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetClientEvents();
              }
              else if (String.Equals(Request.Form["PageType"], "BuildScheduler", StringComparison.InvariantCultureIgnoreCase))
              {
                  BuildScheduleControl();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveZoneData", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveZoneData();
              }
              else if (String.Equals(Request.Form["PageType"], "LoadZoneUsers", StringComparison.InvariantCultureIgnoreCase))
              {
                  LoadZoneUsers();
              }
              else if (String.Equals(Request.Form["PageType"], "ListZoneUsers", StringComparison.InvariantCultureIgnoreCase))
              {
                  ListZoneUsers();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveZoneUsers", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveZoneUsers();
              }
              else if (String.Equals(Request.Form["PageType"], "FindZoneUsers", StringComparison.InvariantCultureIgnoreCase))
              {
                  FindZoneUsers();
              }
              else if (String.Equals(Request.Form["PageType"], "LoadZone", StringComparison.InvariantCultureIgnoreCase))
              {
                  LoadZone();
              }
              else if (String.Equals(Request.Form["PageType"], "GetAllAvailableZones", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetAllAvailableZones(true);
              }
              else if (String.Equals(Request.Form["PageType"], "AddZoneUsersToMainGrid", StringComparison.InvariantCultureIgnoreCase))
              {
                  AddZoneUsersToMainGrid();
              }
              else if (String.Equals(Request.Form["PageType"], "DeleteZone", StringComparison.InvariantCultureIgnoreCase))
              {
                  DeleteZone();
              }
              else if (String.Equals(Request.Form["PageType"], "GetEventActionRights", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetListOfTaskRightsPerEvent("");
              }
              else if (String.Equals(Request.Form["PageType"], "AddTaskUsersMainGrid", StringComparison.InvariantCultureIgnoreCase))
              {
                  AddTaskUsersMainGrid();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveTaskRights", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveTaskRights();
              }
              else if (String.Equals(Request.Form["PageType"], "GetRoles", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetRoles();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveRoleData", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveRoleData();
              }
              else if (String.Equals(Request.Form["PageType"], "RefreshInterval", StringComparison.InvariantCultureIgnoreCase))
              {
                  RefreshInterval();
              }
              else if (String.Equals(Request.Form["PageType"], "GetErrorLogs", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetErrorLogs();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveErrorProfile", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveErrorProfile();
              }
              else if (String.Equals(Request.Form["PageType"], "DeleteErrorProfile", StringComparison.InvariantCultureIgnoreCase))
              {
                  DeleteErrorProfile();
              }
              else if (String.Equals(Request.Form["PageType"], "RetryError", StringComparison.InvariantCultureIgnoreCase))
              {
                  RetryError();
              }
              else if (String.Equals(Request.Form["PageType"], "FindRoles", StringComparison.InvariantCultureIgnoreCase))
              {
                  FindRoles();
              }
              else if (String.Equals(Request.Form["PageType"], "AddRolesToMainGrid", StringComparison.InvariantCultureIgnoreCase))
              {
                  AddRolesToMainGrid();
              }
              else if (String.Equals(Request.Form["PageType"], "GetActivitiesToGoto", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetActivitiesToGoto();
              }
              else if (String.Equals(Request.Form["PageType"], "GotoActivity", StringComparison.InvariantCultureIgnoreCase))
              {
                  GotoActivity();
              }
              else if (String.Equals(Request.Form["PageType"], "GetServerConfig", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetServerConfigSettings();
              }
              else if (String.Equals(Request.Form["PageType"], "SaveRunAsCredentials", StringComparison.InvariantCultureIgnoreCase))
              {
                  SaveRunAsCredentials();
              }
              else if (String.Equals(Request.Form["PageType"], "GetProcessVersionServerEvents", StringComparison.InvariantCultureIgnoreCase))
              {
                  GetProcessVersionServerEvents(Request.Form["OrderBy"], Request.Form["Direction"]);
              }
              else if (String.Equals(Request.Form["PageType"], "LoadWorklistUser", StringComparison.InvariantCultureIgnoreCase))
              {
                  // Convert.ToInt32 returns 0 for a missing RowCount, ProcInstID or ActInstID, but
                  // throws FormatException for non-numeric text.
                  GetWorklistUsers(Request.Form["ParentID"], Convert.ToInt32(Request.Form["RowCount"]), 
                      Convert.ToInt32(Request.Form["ProcInstID"]), Convert.ToInt32(Request.Form["ActInstID"]),
                      Request.Form["Destination"], Request.Form["ProcessName"], Request.Form["ActName"],
                      Request.Form["EventName"], Request.Form["Folio"], Request.Form["StartDate"], Request.Form["ProcInstStatus"],
                      Request.Form["ActID"], Request.Form["ActInstDestID"], Request.Form["EventID"], Request.Form["ActionName"], Request.Form["ActionerType"], Request.Form["actDisplayName"]);
              }
          }

          // Runs after the form dispatch, so the handlers above have already used the posted host
          // values; these assignments only replace them for whatever runs later in this request.
          if (Request.QueryString.Count > 0)
          {
              hostServerName = Request.QueryString["HostServerName"];
              hostServerPort = Request.QueryString["HostServerPort"];
          }
      }
      catch (Exception ex)
      {
          // Messages containing "does not have" are written as a plain notice with an INFORMATION:
          // prefix. Every other error is written as pageexception: followed by source, message and
          // stack trace, separated by ~.
          if (ex.Message.Contains("does not have"))
          {
              Response.Write("INFORMATION:" + ex.Message);
          }
          else
          {
              Response.Write("pageexception:~Error Occurred~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
          }
      }
      finally
      {
          // Runs after both success and failure; the connection is disposed and the field cleared,
          // so a later read of API would build a new instance.
          if (_api != null)
          {
              if (_api.Connection != null)
              {
                  _api.Connection.Dispose();
              }
              _api = null;
          }

          if (_usrSvr != null)
          {
              // DeleteConnection is called only when a connection exists, but the field is cleared
              // in every case.
              if (((BaseAPI)_usrSvr).Connection != null)
              {
                  ((BaseAPI)_usrSvr).Connection.Dispose();
                  ((BaseAPI)_usrSvr).DeleteConnection();
              }
              _usrSvr = null;
          }

      }


  }

    #region MiscFunctions
    /// <summary>
    /// Lists every saved server, adds one unselected row per entry and writes the rendered grid to
    /// the response. Each value must be a Dictionary&lt;string, string&gt; holding HostServerName
    /// and HostServerPort. Another type throws InvalidCastException here, and a missing key throws
    /// KeyNotFoundException in AddToDataTable.
    /// </summary>
    void GetServerData()
    {
        DataTable dtServer;
        dtServer = GenServerDataTable();
        Dictionary<string, object> lst;
        Dictionary<string, string> xVal = new Dictionary<string, string>();
        // An empty result still produces a table with the three columns and no rows.
        lst = K2ServerData.GetAllServerData();
        string sMsg;
        foreach (KeyValuePair<string, object> kp in lst)
        {
            string s1;
            s1 = kp.Key;
            xVal = (Dictionary<string, string>)kp.Value;
            AddToDataTable(ref dtServer, xVal);
        }

        // serverDataGrid_ItemDataBound formats each row as it is bound, adding the radio button
        // and the numbered divs.
        sMsg = GenerateDataSet(dtServer, new DataGridItemEventHandler(serverDataGrid_ItemDataBound), "tbServer", Unit.Percentage(100));
        Response.Write(sMsg);
    }

    /// <summary>
    /// Column order is relied on elsewhere: AddToDataTable and serverDataGrid_ItemDataBound address
    /// cells by index, so Selected, HostServerName and HostServerPort must stay at 0, 1 and 2.
    /// </summary>
    private DataTable GenServerDataTable()
    {
        //Generate empty table to allow bindings to datagrid
        DataTable dtServer = new DataTable();
        // Only Selected is typed as Boolean; the two columns added without a type default to
        // string.
        dtServer.Columns.Add("Selected", Type.GetType("System.Boolean"));

        dtServer.Columns.Add("HostServerName");
        dtServer.Columns.Add("HostServerPort");
        return dtServer;
    }

    /// <summary>
    /// Fills the row by position to match GenServerDataTable, and every row starts unselected.
    /// </summary>
    private void AddToDataTable(ref DataTable dtServer, Dictionary<string, string> xVal)
    {
        DataRow drServer = dtServer.NewRow();
        drServer[0] = false;
        drServer[1] = xVal["HostServerName"];
        drServer[2] = xVal["HostServerPort"];
        dtServer.Rows.Add(drServer);

    }

    /// <summary>
    /// Adds onmouseover and onmouseleave script calls to data rows only (item, alternating and
    /// selected); header, footer and separator rows are left unchanged.
    /// </summary>
    void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        DataGridItem item = e.Item;
        if ((e.Item.ItemType == ListItemType.Item) ||
            (e.Item.ItemType == ListItemType.AlternatingItem) ||
            (e.Item.ItemType == ListItemType.SelectedItem))
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }

        /// <summary>
        /// Formats the server grid. The header row gets labels and column widths. Each data row
        /// gets a radio button and two divs whose ids carry the shared _gridCounter, which advances
        /// once per data row.
        /// </summary>
        void serverDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            int cells = e.Item.Cells.Count;
            DataGridItem item = e.Item;
            if (e.Item.ItemType == ListItemType.Header)
            {
                    // The first header cell is left blank because that column holds the row radio
                    // buttons; the widths set here are 5%, 15% and 7.5%.
                    item.Cells[0].Text = "";
                    item.Cells[0].Font.Bold = false;
                    item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
                    item.Cells[0].Width = Unit.Percentage(5);

                    item.Cells[1].Text = "Hosted Server Name";
                    item.Cells[1].Font.Bold = false;
                    item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                    item.Cells[1].Width = Unit.Percentage(15);

                    item.Cells[2].Text = "Hosted Server Port";
                    item.Cells[2].Font.Bold = false;
                    item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                    item.Cells[2].Width = Unit.Percentage(7.5);
            }
            if ((e.Item.ItemType == ListItemType.Item) ||
                (e.Item.ItemType == ListItemType.AlternatingItem) ||
                (e.Item.ItemType == ListItemType.SelectedItem))
            {
                // All buttons share the name stable, so only one server row can be checked at a
                // time. Ids end in the current counter value, e.g. a counter of 2 gives
                // rdoSelected_2.
                string ctrl = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\"" +
                         " onclick=\"javascript:EnableButtons(this);\" />";
                item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[0].Text = ctrl;

                HtmlGenericControl host = new HtmlGenericControl();
                host.TagName = "div";
                // Host div ids include an underscore but the port div ids below do not, e.g. a
                // counter of 3 gives hostName_3 and hostPort3. Script that looks these ids up has
                // to use both forms.
                host.Attributes.Add("id", "hostName_" + _gridCounter);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Wrap = true;
                item.Cells[1].Controls.Add(host);
                // The div is filled from the cell's bound Text. A cell that has child controls
                // renders those instead of its Text, so the value appears once, inside the div,
                // and InnerText HTML-encodes it.
                host.InnerText = item.Cells[1].Text;



                HtmlGenericControl port = new HtmlGenericControl();
                port.TagName = "div";
                port.Attributes.Add("id", "hostPort" + _gridCounter);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Wrap = true;
                item.Cells[2].Controls.Add(port);
                port.InnerText = item.Cells[2].Text;

                // Advanced only for data rows, so the header uses no number and consecutive data
                // rows get consecutive ids.
                _gridCounter = _gridCounter + 1;
            }


        }
        /// <summary>
        /// Deletes the entry by posted host name alone; the port is not consulted and nothing is
        /// written to the response.
        /// </summary>
        private void DeleteServer()
        {
            K2ServerData.DeleteServerData(Request.Form["HostServerName"]);

        }

        /// <summary>
        /// Saves the posted host and port, then writes the refreshed server grid. An exception from
        /// either step is replaced by "Server has already been added", including a failure while
        /// rendering the grid. Page_Load then writes it as a pageexception carrying that message,
        /// not the original one.
        /// </summary>
        private void AddNewServer()
        {
            try
            {
                K2ServerData.SaveK2ServerData(Request.Form["HostServerName"], Request.Form["HostServerPort"]);
                GetServerData();
            }
            catch
            {

                throw new Exception("Server has already been added");
                
            }
            
            
        }

    /// <summary>
    /// Builds the query with TopQueryBuilder.SetQueryGrid and returns the markup from
    /// GetFilterList; the total record count that GetFilterList outputs is discarded.
    /// </summary>
    string SetPagedListView()
    {
        int _totalRecords = 0;
        return GetFilterList(TopQueryBuilder.SetQueryGrid(), out _totalRecords);
    }

    /// <summary>
    /// Marks the first regular filter as an opening bracket and the last as a closing one, so the
    /// group is evaluated as one parenthesised clause. With fewer than two filters nothing changes.
    /// </summary>
    private void WrapFiltersInBrackets(CriteriaFilter filter, bool isQuickSearchFilter)
    {
        int count = filter.RegularFilterCollection.Count;
        if (count >= 2)
        {
            if (isQuickSearchFilter) //The first filter for this is the quick filter
            {
                // In quick search mode the first filter becomes AND_OPEN whatever its condition
                // was, so the quick filter is always ANDed with the rest.
                filter.RegularFilterCollection[0].Condition = RegularFilter.FilterCondition.AND_OPEN;
            }
            else
            {
                // Otherwise the first filter keeps its kind of connector, e.g. OR becomes OR_OPEN;
                // a condition that is neither AND nor OR is left unchanged and no opening bracket
                // is added.
                if (filter.RegularFilterCollection[0].Condition == RegularFilter.FilterCondition.OR)
                {
                    filter.RegularFilterCollection[0].Condition = RegularFilter.FilterCondition.OR_OPEN;
                }
                else if (filter.RegularFilterCollection[0].Condition == RegularFilter.FilterCondition.AND)
                {
                    filter.RegularFilterCollection[0].Condition = RegularFilter.FilterCondition.AND_OPEN;
                }
            }

            // Set last condition between selected regular filters to close
            if (filter.RegularFilterCollection[count - 1].Condition == RegularFilter.FilterCondition.AND)
            {
                // Example with three filters AND, OR, AND: the first becomes AND_OPEN, the middle
                // stays as it is and the last becomes AND_CLOSE. A last condition that is neither
                // AND nor OR is left unchanged.
                filter.RegularFilterCollection[count - 1].Condition = RegularFilter.FilterCondition.AND_CLOSE;
            }
            else if (filter.RegularFilterCollection[count - 1].Condition == RegularFilter.FilterCondition.OR)
            {
                filter.RegularFilterCollection[count - 1].Condition = RegularFilter.FilterCondition.OR_CLOSE;
            }
        }
    }

    #endregion
}
