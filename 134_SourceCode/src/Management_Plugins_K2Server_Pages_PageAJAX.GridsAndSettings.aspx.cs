/*
 * This code answers AJAX form posts by writing HTML fragments, XML or short status strings
 * straight to the response. Role and activity lists are put into DataTables and rendered through
 * GenerateDataSet. Item-bound handlers then replace the bound cell text with generated controls
 * whose ids end in the shared running counter _gridCounter, so client script can find each row.
 * Other methods read the server configuration into hidden inputs, save it back from posted fields,
 * and delete process definitions. The rest list or change the run-as credentials of process events
 * through a WorkflowManagementServer connection that each call opens and closes in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Xsl;
using SourceCode.WorkSpace.Web.BOL;
using Resources;
using SourceCode.Workflow.Management;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
    #region Protected Vars
    /// <summary>
    /// Shared by both item-bound handlers and incremented once per data row, giving id suffixes 0,
    /// 1, 2 and so on; nothing here resets it, so a second grid rendered in the same request
    /// continues the numbering.
    /// </summary>
    protected int _gridCounter = 0;
    #endregion

    #region Scheduler Private Vars
    Dictionary<int, int> _monday = null;
    Dictionary<int, int> _tuesday = null;
    Dictionary<int, int> _wednesday = null;
    Dictionary<int, int> _thursday = null;
    Dictionary<int, int> _friday = null;
    Dictionary<int, int> _saturday = null;
    Dictionary<int, int> _sunday = null;
    string _zoneDesc = string.Empty;
    string _zoneOffset = string.Empty;
    string _zoneExDates = string.Empty;
    string _zoneSpecDates = string.Empty;
    bool _isDefaultZone = false;
    #endregion

    #region Protected Vars
    /// <summary>
    /// Several methods read these fields instead of taking parameters: processFolder and
    /// processName are joined with a backslash to name a process, and hostServerName and
    /// hostServerPort select the management server, the port being parsed as UInt32 so an empty
    /// value throws.
    /// </summary>
    protected string serverName = string.Empty;
    protected string serverPort = string.Empty;
    protected string connString = string.Empty;
    protected string processFolder = string.Empty;
    protected string processName = string.Empty;
    protected string procSetId = string.Empty;
    protected string procId = string.Empty;
    protected string domain = string.Empty;
    protected string hostServerName = string.Empty;
    protected string hostServerPort = string.Empty;

    protected bool isRadioButton = false;
    protected string actID = string.Empty;

    /// <summary>
    /// The version-delete methods pass deleteLogEntries and version straight to
    /// DeleteProcessDefinition; DeleteProcess passes 0 and false instead.
    /// </summary>
    protected bool deleteLogEntries = false;
    protected int version = 0;
    string _folio = string.Empty;
    #endregion

    #region Data Grid Creation
    /// <summary>
    /// Populate Role DataGrid on the fly
    /// </summary>
    private void roleDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        int iItems = e.Item.Cells.Count;
        System.Web.UI.WebControls.DataGridItem dgi = e.Item;

        // Header row: blank the checkbox column, set the localized Name and Description titles,
        // and fix widths of 10 pixels, 30%, 60% and 7%.
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Header)
        {
            dgi.Cells[0].Text = "";
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            dgi.Cells[0].Width = System.Web.UI.WebControls.Unit.Pixel(10);
            dgi.Cells[1].Text = Resources.Management.hdrName;
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            dgi.Cells[1].Width = System.Web.UI.WebControls.Unit.Percentage(30);
            dgi.Cells[2].Text = Resources.Management.hdrDescription;
            dgi.Cells[2].Font.Bold = false;
            dgi.Cells[2].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            dgi.Cells[2].Width = System.Web.UI.WebControls.Unit.Percentage(60);
            dgi.Cells[3].Text = "Dynamic";
            dgi.Cells[3].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            dgi.Cells[3].Width = System.Web.UI.WebControls.Unit.Percentage(7);
        }

        // Only data rows get controls; footer, pager and separator rows keep their bound text.
        if ((e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item) ||
            (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem) ||
            (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.SelectedItem))
        {
            // One suffix per row ties the row to its controls, so the first row gets row_0,
            // chkSelected_0, roleName_0, roleDesc_0 and chkDynamic_0.
            dgi.ID = "row_" + _gridCounter.ToString();

            //CheckBox
            System.Web.UI.HtmlControls.HtmlInputCheckBox htmlCB = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            htmlCB.Attributes.Add("id", "chkSelected_" + _gridCounter.ToString());
            dgi.Cells[0].Controls.Add(htmlCB);
            dgi.Cells[0].Width = System.Web.UI.WebControls.Unit.Pixel(10);
            dgi.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            // The bound value is still readable from the cell's Text after the control is added,
            // and the rendered cell shows the control; Boolean.Parse throws unless the text is
            // True or False in any casing.
            htmlCB.Checked = System.Boolean.Parse(dgi.Cells[0].Text);

            //Name
            System.Web.UI.HtmlControls.HtmlGenericControl htmlDivName = new System.Web.UI.HtmlControls.HtmlGenericControl();
            htmlDivName.TagName = "div";
            htmlDivName.Attributes.Add("id", "roleName_" + _gridCounter.ToString());
            dgi.Cells[1].Controls.Add(htmlDivName);
            dgi.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            htmlDivName.InnerText = dgi.Cells[1].Text;

            //Description
            System.Web.UI.HtmlControls.HtmlGenericControl htmlDivDesc = new System.Web.UI.HtmlControls.HtmlGenericControl();
            htmlDivDesc.TagName = "div";
            htmlDivDesc.Attributes.Add("id", "roleDesc_" + _gridCounter.ToString());
            dgi.Cells[2].Controls.Add(htmlDivDesc);
            dgi.Cells[2].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            // DataGrid renders an empty value as the entity &nbsp;, and InnerText would encode it
            // and show it literally, so it is replaced by an empty string.
            if (dgi.Cells[2].Text != "&nbsp;")
            {
                htmlDivDesc.InnerText = dgi.Cells[2].Text;
            }
            else
            {
                htmlDivDesc.InnerText = "";
            }


            //Dynamic CheckBox
            System.Web.UI.HtmlControls.HtmlInputCheckBox htmlDynamicCB = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            htmlDynamicCB.Attributes.Add("id", "chkDynamic_" + _gridCounter.ToString());
            dgi.Cells[3].Controls.Add(htmlDynamicCB);
            dgi.Cells[3].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            dgi.Cells[3].Width = System.Web.UI.WebControls.Unit.Percentage(7);
            // Same parse as the selection checkbox, so a dynamic value that is empty or not
            // boolean throws FormatException.
            htmlDynamicCB.Checked = System.Boolean.Parse(dgi.Cells[3].Text);

            // Incremented only after every id in the row is set, so all controls of one row share
            // the same suffix.
            _gridCounter++;
        }
    }

    private void AddRolesToMainGrid()
    {
        //Variables
        Roles roles = new Roles();
        // Existing roles are fetched for the path Folder\Name built from the posted fields, so
        // that names already on the server can be skipped.
        Roles managementRoles = API.GetRoles(string.Format("{0}\\{1}", Request.Form["ProcessFolder"], Request.Form["ProcessName"]));
        // Roles and IsDynamic are parallel lists split on the same separator character. The loop
        // stops at Length - 1 and ignores the last piece: "A☺B☺" splits into "A", "B" and "", and
        // counter runs only over 0 and 1.
        String[] splitRoles = Request.Form["Roles"].Split("☺".ToCharArray());
        String[] splitDynamic = Request.Form["IsDynamic"].Split("☺".ToCharArray());

        //Loop thru all of the roles
        for (int counter = 0; counter < splitRoles.Length - 1; counter++)
        {
            bool exitLoop = false;

            //If the Role already exists then skip it
            // - This fixes the problem with adding roles more then once
            foreach (Role role in managementRoles)
            {
                // string.Equals compares ordinally, so a name that differs only in case from an
                // existing role counts as new.
                if (string.Equals(splitRoles[counter], role.Name))
                {
                    exitLoop = true;
                    break;
                }
            }

            //Create the Role
            if (!exitLoop)
            {
                Role role = new Role();
                role.Name = splitRoles[counter];
                // New roles always get interval 600, empty data, and the posted process folder as
                // their root.
                role.Interval = 600;
                role.Data = "";
                role.Root = Request.Form["ProcessFolder"].ToString();
                // splitDynamic is indexed with the same counter as splitRoles, so it needs at
                // least as many entries, each True or False, or the loop throws.
                role.Dynamic = bool.Parse(splitDynamic[counter]);
                roles.Add(role);
            }
        }

        //Create the Roles
        if (roles.Count > 0) API.CreateRoles(roles);
        // The refresh runs whether or not anything was created, so the client always receives the
        // current role list.
        GetRoles();
    }

    private void GetActivitiesToGoto()
    {
        // A missing or non-numeric ExecutingProcID throws before any output is written.
        int processId = System.Int32.Parse(Request.Form["ExecutingProcID"]);
        Activities activities = API.GetProcActivities(processId);
        DataTable dt = GenerateActivitiesDataTable();

        foreach (SourceCode.Workflow.Management.Activity activity in activities)
        {
            // The image column is left empty here; actsDataGrid_ItemDataBound fills in the image
            // markup for each row.
            AddActivitiesToDataTable(ref dt, activity.Name, activity.DisplayName);
        }

        // Rendered as the table tbActs at 100% width, with actsDataGrid_ItemDataBound shaping each
        // row, then written as the whole response.
        string htmlTable = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(actsDataGrid_ItemDataBound), "tbActs", System.Web.UI.WebControls.Unit.Percentage(100));
        Response.Write(htmlTable);
    }

    /// <summary>
    /// Column positions must match GenerateActivitiesDataTable: 0 image, 1 name, 2 display name.
    /// The item-bound handler reads column 2 by index.
    /// </summary>
    private void AddActivitiesToDataTable(ref DataTable dt, string name, string displayName)
    {
        DataRow dr = dt.NewRow();
        dr[0] = string.Empty;
        dr[1] = name;
        dr[2] = displayName;
        dt.Rows.Add(dr);
    }

    private DataTable GenerateActivitiesDataTable()
    {
        DataTable dt = new DataTable();

        //Image
        dt.Columns.Add("Image");
        //Activity Name
        dt.Columns.Add("ActName");
        //Activity Display Name
        dt.Columns.Add("ActDisplayName");
        return dt;
    }

    private void actsDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        int iItems = e.Item.Cells.Count;
        System.Web.UI.WebControls.DataGridItem dgi = e.Item;

        // Only two titles are set because the third column is removed from every item at the end
        // of the handler.
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Header)
        {
            dgi.Cells[0].Text = "";
            dgi.Cells[0].Font.Bold = false;
            dgi.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            dgi.Cells[1].Text = Resources.Management.hdrActivityName;
            dgi.Cells[1].Font.Bold = false;
            dgi.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
        }

        if ((e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item) ||
            (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem) ||
            (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.SelectedItem))
        {
            dgi.ID = "row_" + _gridCounter.ToString();
            dgi.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            // The image gets the id imagAct_n, using the same counter as the row and name ids.
            dgi.Cells[0].Text = "<image src=\"../images/activity.gif\" id=\"imagAct_" + _gridCounter + "\" />";

            System.Web.UI.HtmlControls.HtmlGenericControl htmlDivName = new System.Web.UI.HtmlControls.HtmlGenericControl();
            htmlDivName.TagName = "div";
            htmlDivName.Attributes.Add("id", "actName_" + _gridCounter.ToString());
            // The click handler gets a 1-based index while the ids are 0-based: the row with
            // actName_0 calls higlightAct(1, ...).
            int tempCounter = _gridCounter + 1;
            // The cell text is the activity name, not the display name. Single quotes in it are
            // backslash-escaped so the JavaScript string literal stays closed, e.g. O'Neil becomes
            // O\'Neil.
            htmlDivName.Attributes.Add("onclick", "javascript:higlightAct(" + tempCounter + ", '" + dgi.Cells[1].Text.Replace("'", "\\'") + "');");
            htmlDivName.Style.Add(System.Web.UI.HtmlTextWriterStyle.Width, "100%");
            dgi.Cells[1].Controls.Add(htmlDivName);
            dgi.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            // The visible text is the display name, taken from column 2 of the underlying
            // DataRowView, while the click passes the activity name. An empty name cell, rendered
            // as &nbsp;, leaves the div blank.
            htmlDivName.InnerText = (dgi.Cells[1].Text != "&nbsp;") ? ((DataRowView)e.Item.DataItem).Row.ItemArray[2].ToString() : "";
            _gridCounter++;
        }

        //Remove the HTML Display name
        dgi.Cells.RemoveAt(2);
    }

    /// <summary>
    /// Goto an Activity
    /// </summary>
    private void GotoActivity()
    {
        // ProcInstId must parse as an integer, and ActivityName is passed unchanged to the server.
        try
        {
            // Move the activity
            bool actResult = API.GotoActivity(System.Int32.Parse(Request.Form["ProcInstId"]), Request.Form["ActivityName"]);

            // if the activity moved, then update the display
            if (actResult)
            {
                // get the process definitions
                if (Request.Form["ProcSetId"] != "0")
                {
                    //flag to force clear of cached process instances
                    GetProcessInstances(true);
                }
                else
                    GetProcessInstances(true);
            }
            else
            {
                // The catch below wraps this again, so the message that reaches the caller reads
                // ERROR:ERROR:Goto Activity failed.
                throw new Exception("ERROR:Goto Activity failed.");
            }
        }
        catch (Exception ex)
        {
            // Every failure, including a parse error, is rethrown as a plain Exception with an
            // ERROR: prefix, which drops the original exception type.
            throw new Exception("ERROR:" + ex.Message);
        }
    }
    #endregion

    #region Settings Stuff
    /// <summary>
    /// Get the data from the server about server configuration
    /// </summary>
    private void GetServerConfigSettings()
    {
        //Variables
        SourceCode.Workflow.Management.Server server = API.GetServerData();
        // String values are HTML-encoded before going into the value attributes. Booleans and
        // numbers are written with ToString, so booleans appear as True or False.
        StringBuilder xmlBuilder = new StringBuilder();

        xmlBuilder.Append("<input type=\"hidden\" id=\"hidSvrName\" value=\"" + Server.HtmlEncode(server.Name) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidSvrPort\" value=\"" + Server.HtmlEncode(server.Port) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidCPUConfig\" value=\"" + Server.HtmlEncode(server.CPUConfig) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidDBSvrName\" value=\"" + Server.HtmlEncode(server.DBServer) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidDBName\" value=\"" + Server.HtmlEncode(server.DBName) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidDBUseWinAuth\" value=\"" + server.DBUseWinAuth.ToString() + "\" />");
        // The database user and password inputs are emitted only when Windows authentication is
        // off, so client script must handle their absence.
        if (!server.DBUseWinAuth)
        {
            xmlBuilder.Append("<input type=\"hidden\" id=\"hidDBUsrName\" value=\"" + Server.HtmlEncode(server.DBUser) + "\" />");
            xmlBuilder.Append("<input type=\"hidden\" id=\"hidDBUsrPwd\" value=\"" + Server.HtmlEncode(server.DBPassword) + "\" />");
        }
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidLogDBSvrName\" value=\"" + Server.HtmlEncode(server.LogDBServer) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidLogDBName\" value=\"" + Server.HtmlEncode(server.LogDBName) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidLogDBUseWinAuth\" value=\"" + server.LogDBUseWinAuth.ToString() + "\" />");
        // Same rule for the log database: its credential inputs exist only when LogDBUseWinAuth is
        // false.
        if (!server.LogDBUseWinAuth)
        {
            xmlBuilder.Append("<input type=\"hidden\" id=\"hidLogDBUsrName\" value=\"" + Server.HtmlEncode(server.LogDBUser) + "\" />");
            xmlBuilder.Append("<input type=\"hidden\" id=\"hidLogDBUsrPwd\" value=\"" + Server.HtmlEncode(server.LogDBPassword) + "\" />");
        }
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidThreadCount\" value=\"" + server.ThreadPoolingCount.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidThreadPriority\" value=\"" + Server.HtmlEncode(server.ThreadPoolingPriority.ToString()) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidNumProcs\" value=\"" + server.NumberOfProcessors.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidNumUsers\" value=\"" + server.NumberOfUsers.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidChkTrace\" value=\"" + server.Trace.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidTraceFile\" value=\"" + Server.HtmlEncode(server.TraceFile.ToString()) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidRetryCount\" value=\"" + server.IPCRetryCount.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidRetryInt\" value=\"" + server.IPCRetryInterval.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidmngUsers\" value=\"" + server.ManagedUsersEnableForWorklist.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidDefPlatform\" value=\"" + Server.HtmlEncode(server.DefaultPlatform) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidChkAnon\" value=\"" + server.AllowAnonymous.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidDynQueues\" value=\"" + server.DynamicQueues.ToString() + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidUMName\" value=\"" + Server.HtmlEncode(server.UMName) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidUMAssembly\" value=\"" + Server.HtmlEncode(server.UMAssembly) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidUMType\" value=\"" + Server.HtmlEncode(server.UMType) + "\" />");
        xmlBuilder.Append("<input type=\"hidden\" id=\"hidUMData\" value=\"" + Server.HtmlEncode(server.UMData) + "\" />");
        Response.Write(xmlBuilder.ToString());
    }

    /// <summary>
    /// Save the Server Configuration Data
    /// </summary>
    private void SaveServerConfigSettings()
    {
        //Server Object
        SourceCode.Workflow.Management.Server server = new SourceCode.Workflow.Management.Server();
        // Each property is copied directly from a posted field of matching meaning; the object is
        // built fresh, so any property not set here keeps the Server class's default.
        server.Name = Request.Form["ServerName"];
        server.Port = Request.Form["ServerPort"];
        server.CPUConfig = Request.Form["CPUConfig"];
        server.DBServer = Request.Form["DBServerName"];
        server.DBName = Request.Form["DBName"];
        // Convert.ToBoolean turns a missing field into false, and Convert.ToInt32 turns a missing
        // RetryCount or RetryInt into 0.
        server.DBUseWinAuth = Convert.ToBoolean(Request.Form["DBUseWinAuthentication"]);
        server.DBUser = Request.Form["DBUserName"];
        server.DBPassword = Request.Form["DBPassword"];
        server.LogDBServer = Request.Form["LogDBServerName"];
        server.LogDBName = Request.Form["LogDBName"];
        server.LogDBUseWinAuth = Convert.ToBoolean(Request.Form["LogDBUseWinAuthentication"]);
        server.LogDBUser = Request.Form["LogDBUserName"];
        server.LogDBPassword = Request.Form["LogDBPassword"];
        server.Trace = Convert.ToBoolean(Request.Form["Trace"]);
        server.TraceFile = Request.Form["TraceFile"];
        server.IPCRetryCount = Convert.ToInt32(Request.Form["RetryCount"]);
        server.IPCRetryInterval = Convert.ToInt32(Request.Form["RetryInt"]);
        server.ManagedUsersEnableForWorklist = Convert.ToBoolean(Request.Form["ManagedUsers"]);
        server.AllowAnonymous = Convert.ToBoolean(Request.Form["AllowAnonymous"]);
        server.DynamicQueues = Convert.ToBoolean(Request.Form["DynamicQueues"]);
        server.FrameworkVersion = Request.Form["FrameworkVersion"];
        server.DefaultPlatform = Request.Form["DefaultPlatform"];
        // int.Parse, unlike the Convert calls above, throws when ThreadPoolingCount is missing or
        // not numeric, so nothing is saved.
        server.ThreadPoolingCount = int.Parse(Request.Form["ThreadPoolingCount"]);
        server.ThreadPoolingPriority = Request.Form["ThreadPoolingPriority"];
        server.UMName = Request.Form["UMName"];
        server.UMAssembly = Request.Form["UMAssembly"];
        server.UMType = Request.Form["UMType"];
        server.UMData = Request.Form["UMData"];

        // The response is "true" whatever SaveServerData returns; only an exception stops it from
        // being written.
        bool retVal = API.SaveServerData(server);
        Response.Write("true");
    }

    /// <summary>
    /// Setup the needed fields to delete a process
    /// </summary>
    private void DeleteProcess()
    {
        try
        {
            // Passes version 0 and false for the log-entry flag, unlike the two version-delete
            // methods, which pass the version and deleteLogEntries fields.
            string proc = processFolder + "\\" + processName;
            API.DeleteProcessDefinition(proc, 0, false);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Delete a single version of a process definition from the server
    /// </summary>
    private void DeleteProcessDefinitionVersion()
    {
        try
        {
            string proc = processFolder + "\\" + processName;
            // After the delete, GetProcesses re-renders the process list as the response.
            API.DeleteProcessDefinition(proc, version, deleteLogEntries);
            GetProcesses();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Reports the outcome as the text Successful or Failed: followed by the message, and never
    /// throws to the caller.
    /// </summary>
    private void DeleteProcessDef()
    {
        try
        {
            string proc = processFolder + "\\" + processName;
            API.DeleteProcessDefinition(proc, version, deleteLogEntries);
            Response.Write("Successful");
        }
        catch (Exception ex)
        {
            Response.Write("Failed: " + ex.Message);
        }
    }
    #endregion

    #region Server Events
    private void GetProcessVersionServerEvents(string orderby, string direction)
    {
        // The port is parsed before the try block, so an invalid hostServerPort throws without
        // reaching the Failed: output or the finally close.
        var client = new WorkflowManagementServer(hostServerName, UInt32.Parse(hostServerPort));
        try
        {
            client.Open();

            // This local version hides the version field; the value comes from the posted Version
            // field.
            Int32 version = Int32.Parse(Request.Form["Version"]);
            Processes procList = client.GetProcessVersions(Int32.Parse(procSetId));
            Process process = null;

            // Linear search for the process whose VersionNumber equals the posted version; the
            // first match wins.
            foreach (Process pTemp in procList)
            {
                if (pTemp.VersionNumber == version)
                {
                    process = pTemp;
                    break;
                }
            }

            //Get the Events for only this version
            Events events = client.GetProcessEvents(process.ProcID);

            //Get Activities so that we can map the event coming back by ID to a name
            Activities actName = client.GetProcActivities(process.ProcID);
            StringBuilder xmlData = new StringBuilder();
            // Omitting the declaration makes the output a bare events element, and entitizing
            // newlines keeps line breaks in names intact inside the XML.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.OmitXmlDeclaration = true;
            xmlSettings.NewLineHandling = NewLineHandling.Entitize;

            using (XmlWriter writer = XmlWriter.Create(xmlData, xmlSettings))
            {
                writer.WriteStartElement("events");
                foreach (Event evt in events)
                {
                    // Message events are left out; every other event becomes one event element.
                    if (evt.EventType != EventTypes.MessageEvent)
                    {
                        writer.WriteStartElement("event");
                        //Start - ActivityName
                        string actStr = "";
                        // Event records carry only an activity ID, so the name is found by
                        // scanning the activities; with no match the element is empty.
                        foreach (SourceCode.Workflow.Management.Activity act in actName)
                        {
                            if (act.ID == evt.ActID)
                            {
                                actStr = act.Name;
                                break;
                            }
                        }
                        writer.WriteElementString("activity", actStr);
                        //End - ActivityName
                        writer.WriteElementString("name", evt.Name);
                        writer.WriteElementString("runas", evt.CredentialUser);
                        writer.WriteElementString("processid", process.ProcID.ToString());
                        // This code is the Guid that SaveRunAsCredentials later receives as
                        // EventCode to find the event again.
                        writer.WriteElementString("code", evt.Code.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            Response.ContentType = "text/xml";
            Response.Write(xmlData.ToString());
        }
        catch (Exception ex)
        {
            Response.Write("Failed: " + ex.Message);
        }
        finally
        {
            // Runs on success and on failure, so the management connection is always closed after
            // Open.
            client.Connection.Close();
        }
    }

    private void SaveRunAsCredentials()
    {
        // Two connections are used: the management client reads and updates events, and the
        // security API only tests the new credentials by logging in with them.
        var client = new WorkflowManagementServer(hostServerName, UInt32.Parse(hostServerPort));
        var api = new SourceCode.Hosting.Client.SecurityManagementAPI();
        try
        {
            client.Open();
            api.CreateConnection();
            var processId = Int32.Parse(procId);
            Process process = client.GetProcess(processId);
            Events events = client.GetProcessEvents(processId);
            Event evt = null;
            var connectionString = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
            // A malformed EventCode throws FormatException, which the outer catch reports as
            // Failed: followed by the message.
            var eventCode = new Guid(Request.Form["EventCode"]);

            foreach (Event evtX in events)
            {
                if (evtX.Code == eventCode)
                {
                    evt = evtX;
                    break;
                }
            }

            // If no event has the posted code, nothing is written to the response.
            if (evt != null)
            {
                //Delete the user if the user says to run as service account
                if (Boolean.Parse(Request.Form["ServiceAccount"]))
                {
                    if (evt.CredentialUser != "")
                    {
                        // Delete the CredentialUser and CredentialPassword from K2.Event
                        client.DeleteRunAsUser(eventCode, processId);
                    }
                }
                else
                {
                    var isLoggedIn = false;

                    // A login test runs when the user name changed, or when it is the same but the
                    // password (lower-cased) differs from the fixed string compared here.
                    // Otherwise the credentials count as unchanged and OK is reported without
                    // logging in.
                    if (evt.CredentialUser != Request.Form["UserName"] || (evt.CredentialUser == Request.Form["UserName"] && Request.Form["Password"].ToLower() != "00000000000000000000"))
                    {
                        // Builds a non-integrated primary-login connection string for the same
                        // host and port as the management client, using the posted security label.
                        connectionString.SecurityLabelName = Request.Form["SecurityLabel"];
                        connectionString.UserID = Request.Form["UserName"];
                        connectionString.Password = Request.Form["Password"];
                        connectionString.AuthData = "";
                        connectionString.Host = hostServerName;
                        connectionString.Port = UInt32.Parse(hostServerPort);
                        connectionString.Integrated = false;
                        connectionString.IsPrimaryLogin = true;

                        try
                        {
                            // SetRunAsUser is called only after the connection is both connected
                            // and authenticated, so credentials that fail to log in are never
                            // stored.
                            isLoggedIn = api.Connection.Open(connectionString.ConnectionString);
                            if (api.Connection.IsConnected && api.Connection.IsAuthenticated)
                            {
                                // Update the Event with the new user that needs to be impersonated
                                client.SetRunAsUser(connectionString.UserID, connectionString.Password, connectionString.SecurityLabelName, eventCode, processId);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Execution continues after this write. If Open threw, isLoggedIn is
                            // still false and LabelNOK follows; if SetRunAsUser threw after a
                            // successful Open, LabelOK follows. Either way the response holds two
                            // tilde-separated messages.
                            Response.Write("pageexception~" + ex.Message);
                        }

                        if (isLoggedIn)
                        {
                            Response.Write("LabelOK~" + Resources.SecurityLabel.msgLabelOK);
                        }
                        else
                        {
                            Response.Write("LabelNOK~" + Resources.SecurityLabel.msgLabelNOK);
                        }
                    }
                    else
                    {
                        isLoggedIn = true;
                        Response.Write("LabelOK~" + Resources.SecurityLabel.msgLabelOK);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Response.Write("Failed: " + ex.Message);
        }
        finally
        {
            // Both connections are released here, whatever happened in the try block.
            client.Connection.Close();
            ConnectionClass.DisposeOfBaseApi(api);
        }
    }
    #endregion
}
