/*
 * Handles AJAX form posts for a workflow management page. Its request handlers read values from
 * Request.Form, call the management API or a user-role manager, and write an HTML grid fragment
 * back with Response.Write. Each grid follows one path: a Gen or Generate method builds an empty
 * DataTable with fixed columns, an Add method fills the rows, and GenerateDataSet renders the
 * table through an ItemDataBound handler that turns each cell into inputs and divs whose ids end
 * in the shared _gridCounter. Multi-item posts hold records separated by "☺" with fields separated
 * by ";", and each loop over such a split stops one short of its length, so the empty piece after
 * the final separator is skipped. Several saving methods write through the API and then call a
 * getter, so the client receives a refreshed grid.
 */
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using SourceCode.Workflow.Management;

using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Xslt.RenderCatTree;
using SourceCode.WorkSpace.Web.Xslt.EventBus;
using SourceCode.WorkSpace.Web.Xslt.EventAssemblyList;
using SourceCode.WorkSpace.Web.Xslt.EventAssemblyClassList;
using SourceCode.WorkSpace.Web.Xslt.EventAssemblyClassMethodList;
using SourceCode.WorkSpace.Web.Xslt.EventAssemblyMethodParamList;
using SourceCode.WorkSpace.Web.Xslt.EventAssemblyMethodsHTMLList;
using SourceCode.WorkSpace.Web.Xslt.PopulateTreeNode;
using SourceCode.WorkSpace.Web.Xslt.renderPluginTree;
using SourceCode.WorkSpace.Web.Xslt.Reports;
using SourceCode.WorkSpace.Web.Xslt.ServicesTree;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page {
    /// <summary>
    /// Builds the task-rights grid by merging the rights already stored for the posted event and
    /// action with the users posted in UserList. Stored rights go in first, so a posted name
    /// already present in the Roles column is not added twice. Posted newcomers start with Execute
    /// true and Denied false.
    /// </summary>
    private void AddTaskUsersMainGrid() {
        DataTable dt = GenerateTaskRightsDataTable();

        ActionRights actionRights = new ActionRights();
        // EventID must hold an integer. Int32.Parse throws FormatException on other text and
        // ArgumentNullException if the field is absent.
        actionRights = API.GetActionRights(Int32.Parse(Request.Form["EventID"]), Request.Form["ActionName"]);

        foreach (ActionRight _actionRight in actionRights) {
            string _actionType = string.Empty;
            // Any actioner type other than User is labelled with the role text.
            if (_actionRight.Actioner.ActionerType == ActionerType.User)
            {
                _actionType = Resources.Management.typeUser;
            }
            else
            {
                _actionType = Resources.Management.typeRole;
            }
            AddTaskRightsToDataTable(ref dt, _actionRight.Actioner.Name, _actionRight.Execute, _actionRight.Denied, _actionType);
        }
        // Each record is "name;type" followed by "☺". For example, "u1;User☺r1;Role☺" splits into
        // three pieces, the last one empty, so the loop below handles two records.
        string[] _usersList = Request.Form["UserList"].Split("☺".ToCharArray());

        for (int i = 0; i < _usersList.Length - 1; i++) {
            string[] _userInformation = _usersList[i].Split(";".ToCharArray());
            // Single quotes are doubled so that a name containing an apostrophe still forms a
            // valid DataTable.Select string literal and is matched as itself.
            if (dt.Select("Roles = '" + _userInformation[0].Replace("'", "''") + "'").Length == 0) AddTaskRightsToDataTable(ref dt, _userInformation[0], true, false, _userInformation[1]);
        }

        string tasKrightsDt = GenerateDataSet(dt, taskrightsDataGrid_ItemDataBound, "tbTaskRights", Unit.Percentage(100));
        Response.Write(tasKrightsDt);
    }
    /// <summary>
    /// Lists the roles of the posted ProcessFolder in the editable roles grid. It serves direct
    /// requests and is also the refresh step at the end of SaveRoleData.
    /// </summary>
    private void GetRoles()
    {
        DataTable dt = GenRolesDataTable();
        SourceCode.Workflow.Management.Roles roles = API.GetRoles(Request.Form["ProcessFolder"]);

        foreach (SourceCode.Workflow.Management.Role role in roles)
        {
            // The interval is divided by 60 using integer division, so a stored 600 shows as 10
            // and 90 shows as 1. SaveRoleData multiplies the edited value back by 60.
            AddRolesToDataTable(ref dt, role.ID,role.Name, role.Root, role.Data,role.Interval/60,role.Dynamic);
        }

        string rolesDt = GenerateDataSet(dt, rolesDataGrid_ItemDataBound, "tbRoles", Unit.Percentage(100));
        Response.Write(rolesDt);
    }
    /// <summary>
    /// Creates the role manager once and keeps it in _roleManager, but it calls CreateConnection
    /// and Connection.Open on every read. Each caller therefore owns a newly opened connection and
    /// must close it, as SaveTaskRights does after each role record. The connection string is built
    /// only when the connection reports that it is not connected, and UseIntegrated selects the
    /// overload that takes true.
    /// </summary>
    public SourceCode.Security.UserRoleManager.Management.UserRoleManager RoleManager
    {
        get
        {
            string urlHost = string.Empty;
            if (_roleManager == null)
                _roleManager = new SourceCode.Security.UserRoleManager.Management.UserRoleManager();
            _roleManager.CreateConnection();
            if (!_roleManager.Connection.IsConnected)
            {
                if (!UseIntegrated)
                {
                    urlHost = ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort));
                }
                else
                {
                    urlHost = ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort), true);
                }
            }
            _roleManager.Connection.Open(urlHost);
            return _roleManager;
        }
    }
    /// <summary>
    /// Turns the posted UserList into one ActionRights set for the posted activity, event and
    /// action, and saves it in a single call. Fields 0, 2, 3 and 4 of each record are read as name,
    /// Execute, Denied and type label. Role actioners are also added to the process folder's role
    /// list when no role of that name exists yet. If the API is not connected, nothing is saved or
    /// written.
    /// </summary>
    private void SaveTaskRights() {
        try {
            ActionRights actionRights = new ActionRights();

            if (API.Connection.IsConnected) {
                
                    string[] _userList = Request.Form["UserList"].Split("☺".ToCharArray());

                    for (int i = 0; i < _userList.Length - 1; i++) {
                        string[] _userInformation = _userList[i].Split(";".ToCharArray());
                        Actioner actioner = new Actioner();
                        actioner.Name = _userInformation[0];

                        // The type label is compared case-insensitively with the localized user
                        // label. Any other value, including an unknown one, makes the actioner a
                        // role.
                        if (string.Equals(_userInformation[4], Resources.Management.typeUser, StringComparison.InvariantCultureIgnoreCase))
                        {
                            actioner.ActionerType = ActionerType.User;
                        }
                        else
                            actioner.ActionerType = ActionerType.Role;

                        ActionRight actionRight = new ActionRight();
                        actionRight.Actioner = actioner;
                        actionRight.ActivityName = Request.Form["ActivityName"];
                        // Boolean.Parse accepts only "true" or "false" in any letter case. Other
                        // text throws, and the loop stops before anything is saved.
                        actionRight.Denied = Boolean.Parse(_userInformation[3]);
                        actionRight.EventName = Request.Form["EventName"];
                        actionRight.Execute = Boolean.Parse(_userInformation[2]);
                        actionRight.Name = Request.Form["ActionName"];
                        actionRight.ProcessFolder = processFolder;
                        actionRight.ProcessName = processName;
                        actionRight.ProcSetID = Int32.Parse(procSetId);
                        actionRights.Add(actionRight);

                        if(actioner.ActionerType == ActionerType.Role)
                        {
                            // Reading RoleManager opens a connection, and the close at the end of
                            // this block releases it once per role record.
                            SourceCode.Security.UserRoleManager.Management.UserRoleManager roleManager = RoleManager;
                            SourceCode.Security.UserRoleManager.Management.Role roleObject = roleManager.GetRole(_userInformation[0]);

                            SourceCode.Workflow.Management.Role kplusRole = new SourceCode.Workflow.Management.Role();
                            // Roles are fetched again for every record, so a role created for an
                            // earlier record in the same post is found here and is not created
                            // twice.
                            SourceCode.Workflow.Management.Roles kplusRoles = API.GetRoles(actionRight.ProcessFolder);

                            //See if "imported" role exists already.
                            bool roleExistsInKPlusRoles = false;
                           
                            foreach (SourceCode.Workflow.Management.Role kplusrole  in kplusRoles)
                            {
                                // Names are matched with exact, case-sensitive string equality, so
                                // a name that differs only in case is created as a new role.
                                if (kplusrole.Name == roleObject.Name)
                                {
                                    roleExistsInKPlusRoles = true;
                                    break;
                                }
                            }

                            //role was not "imported" yet; add it to K2.
                            if (!roleExistsInKPlusRoles)
                            {
                                kplusRole.Name = roleObject.Name;
                                // A source interval of 0 becomes 600. Any other value, such as
                                // 300, is copied unchanged.
                                kplusRole.Interval = roleObject.Interval == 0 ? 600 : roleObject.Interval;
                                kplusRole.Dynamic = roleObject.IsDynamic;
                                kplusRole.Data = string.Empty;
                                kplusRole.Root = actionRight.ProcessFolder;

                                API.CreateRole(kplusRole);
                            }
                            // The connection opened for this role's lookup is closed here.
                            if (roleManager.Connection != null)
                            {
                                roleManager.Connection.Close();
                            }
                        }
                    }

                    // Rights are saved only after every record has been parsed. A failure partway
                    // through saves no rights, but roles already created by API.CreateRole stay.
                    API.SaveActionRights(actionRights);
                    GetListOfTaskRightsPerEvent(Request.Form["ActivityName"]);
                }
        }
        catch (Exception err) {
            throw (err);
        }

    }
    /// <summary>
    /// Formats the roles grid. The header row gets localized labels, and each data row has its raw
    /// bound text replaced by controls that client script reads by id. Cell order follows
    /// GenRolesDataTable: selection, name, interval, hidden role id, dynamic flag.
    /// </summary>
    private void rolesDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int a = e.Item.Cells.Count;
        DataGridItem i = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            i.Cells[0].Text = "";
            i.Cells[0].Font.Bold = false;
            i.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[0].Width = Unit.Pixel(20);

            i.Cells[1].Text = Resources.Management.hdrName;
            i.Cells[1].Font.Bold = false;
            i.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[2].Text = Resources.Management.hdrInterval;
            i.Cells[2].Font.Bold = false;
            i.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            //Hidden column for roleid!
            i.Cells[3].Text = "";
            i.Cells[3].Font.Bold = false;
            i.Cells[3].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[4].Text = Resources.Management.hdrDynamic;
            i.Cells[4].Font.Bold = false;
            i.Cells[4].HorizontalAlign = HorizontalAlign.Center;

        }

        // Only data rows are converted. Header, footer and other item types keep their bound text.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // Every control in a row shares the same _gridCounter suffix, so client script pairs
            // chkSelected_n, roleName_n, txtInterval_n, roleID_n and chkDynamic_n. The counter
            // advances only on data rows.
            i.ID = "row_" + _gridCounter;

            HtmlInputCheckBox chkSelected = new HtmlInputCheckBox();
            chkSelected.Attributes.Add("id", "chkSelected_" + _gridCounter);
            i.Cells[0].Controls.Add(chkSelected);
            i.Cells[0].Width = Unit.Pixel(20);
            i.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            
            // AddRolesToDataTable always stores false in this column, so the bound text is "False"
            // and each box starts unchecked.
            chkSelected.Checked = Boolean.Parse(i.Cells[0].Text);

            HtmlGenericControl roleName = new HtmlGenericControl();
            roleName.TagName = "div";
            roleName.Attributes.Add("id", "roleName_" + _gridCounter);
            i.Cells[1].Controls.Add(roleName);
            i.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[1].Width = Unit.Percentage(60);

            roleName.InnerText = i.Cells[1].Text;

            // The interval cell's Text becomes raw input markup built by concatenation. The bound
            // value is placed in the value attribute as-is.
            string intervalHTML = "<input value=\"" + i.Cells[2].Text + "\" style=\"width:90%;\"type=\"text\" class=\"controls\" id=\"txtInterval_" + _gridCounter + "\" />";
            i.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[2].Width = Unit.Percentage(25);
            i.Cells[2].Text = intervalHTML;

            //Hidden Grid HTML.
            HtmlGenericControl roleId = new HtmlGenericControl();
            roleId.TagName = "div";
            roleId.Attributes.Add("id", "roleID_" + _gridCounter);
            roleId.Style.Add(HtmlTextWriterStyle.Width, "0px");
            roleId.Style.Add(HtmlTextWriterStyle.Display, "none");
            i.Cells[3].Controls.Add(roleId);
            i.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[3].Width = Unit.Pixel(0);

            // The role id sits in a hidden zero-width div, so it travels with the row without
            // being shown.
            roleId.InnerText = i.Cells[3].Text;

            HtmlInputCheckBox chkUrl = new HtmlInputCheckBox();
            chkUrl.Attributes.Add("id", "chkDynamic_" + _gridCounter);
            i.Cells[4].Controls.Add(chkUrl);
            i.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            // The Dynamic column is untyped, so the stored bool is held as the text "True" or
            // "False", which Boolean.Parse reads back.
            chkUrl.Checked = Boolean.Parse(i.Cells[4].Text);

            _gridCounter++;
        }
    }

    /// <summary>
    /// Column order must match the positional writes in AddRolesToDataTable and the cell indexes in
    /// rolesDataGrid_ItemDataBound. Only Selected is typed Boolean, so the interval and id are held
    /// as strings.
    /// </summary>
    private DataTable GenRolesDataTable()
    {
        DataTable roleDt = new DataTable();
        roleDt.Columns.Add("Selected",Type.GetType("System.Boolean"));
        roleDt.Columns.Add("Name");
        roleDt.Columns.Add("Interval");
        roleDt.Columns.Add("RoleID");
        roleDt.Columns.Add("Dynamic");

        return roleDt;
    }

    private void AddRolesToDataTable(ref DataTable dt, int roleID, string roleName, string roleRoot, string roleData, int roleInterval, bool dynamic)
    {
        // Each new row starts unselected, and the columns are filled by position rather than by
        // name.
        DataRow dr = dt.NewRow();
        dr[0] = false;
        dr[1] = roleName;
        dr[2] = roleInterval;
        dr[3] = roleID;
        dr[4] = dynamic;
        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Applies edited roles posted as "name;interval;dynamic☺" records. An interval of 10 is stored
    /// as 600, which reverses the division in GetRoles. Updates happen one record at a time, so a
    /// parse error leaves earlier records updated. Afterwards the grid is re-rendered.
    /// </summary>
    private void SaveRoleData()
    {
        string[] rolesUpdated = Request.Form["RoleData"].Split("☺".ToCharArray());
        for (int i = 0; i < rolesUpdated.Length-1; i++)
        {
            string[] iRoleData = rolesUpdated[i].Split(";".ToCharArray());
            
            API.UpdateRole(iRoleData[0], Request.Form["ProcessFolder"], Int32.Parse(iRoleData[1]) * 60, Boolean.Parse(iRoleData[2]));
        }
        
        GetRoles();
    }

    /// <summary>
    /// Refreshes every role id in the posted "☺"-terminated list. Each id must parse as an integer.
    /// No response is written.
    /// </summary>
    private void RefreshInterval()
    {
        string[] roleId = Request.Form["RoleID"].Split(new char[] { '☺' });
        for(int i=0;i<roleId.Length-1;i++)
        {
            API.RefreshRoleInterval(Int32.Parse(roleId[i]));
        }
    }

    /// <summary>
    /// Lists the error logs for the posted ErrLogID in a grid with id "tbErrLog". The error item
    /// name becomes the Source column.
    /// </summary>
    private void GetErrorLogs() {
        DataTable errlogDt = GenerateErrLogDataTable();
        ErrorLogs errlogs = API.GetErrorLogs(Int32.Parse(Request.Form["ErrLogID"]));
        
        foreach (ErrorLog log in errlogs) {
            AddErrLogDataToDataTable(ref errlogDt, log.ID, log.ProcessName, log.TypeID.ToString(), log.ErrorItemName, log.Description, log.ErrorDate, log.ProcInstID);
        }

        string errLogDt = GenerateDataSet(errlogDt, errlogDataGrid_ItemDataBound, "tbErrLog", Unit.Percentage(100), 2,2);
        Response.Write(errLogDt);
    }
    /// <summary>
    /// Columns are written by position in AddErrLogDataToDataTable and read by index in
    /// errlogDataGrid_ItemDataBound, so this order is shared by all three methods.
    /// </summary>
    private DataTable GenerateErrLogDataTable() {
        DataTable errlogDt = new DataTable();
        errlogDt.Columns.Add("Selected", Type.GetType("System.Boolean"));
        errlogDt.Columns.Add("ID");
        errlogDt.Columns.Add("Process");
        errlogDt.Columns.Add("Source");
        errlogDt.Columns.Add("Description");
        errlogDt.Columns.Add("Date");
        errlogDt.Columns.Add("ProcInstID");

        return errlogDt;
    }
    private void AddErrLogDataToDataTable(ref DataTable dt, long id, string process, string type, string source, string description, DateTime date, long procInstID) {
        DataRow dr = dt.NewRow();
        dr[0] = false;
        dr[1] = id;
        dr[2] = process;
        dr[3] = source;
        dr[4] = description;
        dr[5] = date;
        dr[6] = procInstID;
        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Formats the error-log grid in the same way as the roles grid. Each data row gets a selection
    /// checkbox that calls EnableRetryButton when clicked, wrapped id, process, source, description
    /// and date values, and a hidden div holding the process instance id, all suffixed with
    /// _gridCounter.
    /// </summary>
    private void errlogDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e) {
        int a = e.Item.Cells.Count;
        DataGridItem i = e.Item;
        if (e.Item.ItemType == ListItemType.Header) {

            i.Cells[0].Text = "";
            i.Cells[0].Font.Bold = false;
            i.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            i.Cells[0].Width = Unit.Percentage(5);

            i.Cells[1].Text = Resources.Management.hdrID;
            i.Cells[1].Font.Bold = false;
            i.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            i.Cells[1].Width = Unit.Percentage(5);

            i.Cells[2].Text = Resources.Management.hdrProcess;
            i.Cells[2].Font.Bold = false;
            i.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[3].Text = Resources.Management.hdrSource;
            i.Cells[3].Font.Bold = false;
            i.Cells[3].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[4].Text = Resources.Management.hdrDescription;
            i.Cells[4].Font.Bold = false;
            i.Cells[4].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[5].Text = Resources.Management.hdrDate;
            i.Cells[5].Font.Bold = false;
            i.Cells[5].HorizontalAlign = HorizontalAlign.Left;

            i.Cells[6].Text = "";
            i.Cells[6].Font.Bold = false;
            i.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[6].Width = Unit.Percentage(0);
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem) {
            i.ID = "row_" + _gridCounter;

            HtmlInputCheckBox chkSelected = new HtmlInputCheckBox();
            chkSelected.Attributes.Add("id", "chkSelected_" + _gridCounter);
            chkSelected.Attributes.Add("onclick", "javascript:EnableRetryButton();");
            i.Cells[0].Controls.Add(chkSelected);
            i.Cells[0].Width = Unit.Pixel(10);
            i.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            i.Cells[0].VerticalAlign = VerticalAlign.Top;
            // The Selected column is typed Boolean and always set to false, so the bound text
            // parses as unchecked.
            chkSelected.Checked = Boolean.Parse(i.Cells[0].Text);

            HtmlGenericControl divID = new HtmlGenericControl();
            divID.TagName = "div";
            divID.Attributes.Add("id", "errLogId_" + _gridCounter);
            i.Cells[1].Controls.Add(divID);
            i.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            i.Cells[1].VerticalAlign = VerticalAlign.Top;

            divID.InnerText = i.Cells[1].Text;

            HtmlGenericControl divProcess = new HtmlGenericControl();
            divProcess.TagName = "div";
            divProcess.Attributes.Add("id", "process_" + _gridCounter);
            i.Cells[2].Controls.Add(divProcess);
            i.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[2].VerticalAlign = VerticalAlign.Top;
            i.Cells[2].Width = Unit.Percentage(15);

            divProcess.InnerText = i.Cells[2].Text;

            HtmlGenericControl divSource = new HtmlGenericControl();
            divSource.TagName = "div";
            divSource.Attributes.Add("id", "source_" + _gridCounter);
            i.Cells[3].Controls.Add(divSource);
            i.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[3].VerticalAlign = VerticalAlign.Top;
            i.Cells[3].Width = Unit.Percentage(10);
            i.Cells[3].Wrap = true;

            divSource.InnerText = i.Cells[3].Text;

            HtmlGenericControl divDesc = new HtmlGenericControl();
            divDesc.TagName = "div";
            divDesc.Attributes.Add("id", "desc_" + _gridCounter);
            i.Cells[4].Controls.Add(divDesc);
            i.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[4].VerticalAlign = VerticalAlign.Top;
            i.Cells[4].Width = Unit.Percentage(35);
            i.Cells[4].Wrap = true;

            divDesc.InnerText = i.Cells[4].Text;

            HtmlGenericControl divDate = new HtmlGenericControl();
            divDate.TagName = "div";
            divDate.Attributes.Add("id", "date_" + _gridCounter);
            i.Cells[5].Controls.Add(divDate);
            i.Cells[5].HorizontalAlign = HorizontalAlign.Left;
            i.Cells[5].VerticalAlign = VerticalAlign.Top;
            i.Cells[5].Width = Unit.Percentage(15);
            i.Cells[5].Wrap = true;

            divDate.InnerText = i.Cells[5].Text;

            HtmlGenericControl divProcInstId = new HtmlGenericControl();
            divProcInstId.TagName = "div";
            divProcInstId.Attributes.Add("id", "procInstId_" + _gridCounter);
            // Hiding the process instance id lets the client post it with LogID to RetryError
            // without showing it.
            divProcInstId.Style.Add(HtmlTextWriterStyle.Display, "none");
            i.Cells[6].Controls.Add(divProcInstId);
            i.Cells[6].Width = Unit.Percentage(0);

            divProcInstId.InnerText = i.Cells[6].Text;

            _gridCounter++;
        }
    }

    /// <summary>
    /// Creates or updates an error profile keyed by the posted name. If a profile with that name
    /// exists, its ID is copied into the new object so the update targets that profile. Otherwise a
    /// new one is created. Each of the sixteen flag fields must be present and hold "true" or
    /// "false", or Boolean.Parse throws before anything is saved.
    /// </summary>
    private void SaveErrorProfile() {
        bool profileExists = false;
        SourceCode.Workflow.Management.ErrorProfile dbProfile = API.GetErrorProfile(Request.Form["ErrorProfileName"]);
        SourceCode.Workflow.Management.ErrorProfile profile = new SourceCode.Workflow.Management.ErrorProfile();

        if (dbProfile != null) {
            profileExists = true;
            profile.ID = dbProfile.ID;
        }

        profile.Name = Request.Form["ErrorProfileName"];

        int procSetId = GetProcSetId(Request.Form["ProcessName"], true);
        // A process-set id of 0 is stored as -1.
        if (procSetId == 0)
            procSetId = -1;

        profile.ProcessSetID = procSetId;
        // An empty or missing date leaves its Use flag false and its date unset. A present date is
        // parsed with DateTime.Parse under the current culture.
        if (!string.IsNullOrEmpty(Request.Form["FromDate"])) {
            profile.UseFromDate = true;
            profile.FromDate = DateTime.Parse(Request.Form["FromDate"]);
        }
        else
            profile.UseFromDate = false;
        if (!string.IsNullOrEmpty(Request.Form["ToDate"])) {
            profile.UseToDate = true;
            profile.ToDate = DateTime.Parse(Request.Form["ToDate"]);
        }
        else
            profile.UseToDate = false;
        profile.UseClientEventCodeErrors = Boolean.Parse(Request.Form["ClientEventCodeErrors"]);
        profile.UseDestinationRuleErrors = Boolean.Parse(Request.Form["DestinationRuleErrors"]);
        profile.UseEscalationActionErrors = Boolean.Parse(Request.Form["EscalationActionErrors"]);
        profile.UseEscalationRuleErrors = Boolean.Parse(Request.Form["EscalationRuleErrors"]);
        profile.UseIPCErrors = Boolean.Parse(Request.Form["IPCErrors"]);
        profile.UseProcessLineRuleErrors = Boolean.Parse(Request.Form["LineRuleErrors"]);
        profile.UsePrecedingRuleErrors = Boolean.Parse(Request.Form["PrecedingRuleErrors"]);
        profile.UseServerEventCodeErrors = Boolean.Parse(Request.Form["ServerEventCodeErrors"]);
        profile.UseStartRuleErrors = Boolean.Parse(Request.Form["StartRuleErrors"]);
        profile.UseSucceedingRuleErrors = Boolean.Parse(Request.Form["SucceedingRuleErrors"]);
        profile.UseProcessEscalationRule = Boolean.Parse(Request.Form["ProcessEscalationRule"]);
        profile.UseProcessEscalationAction = Boolean.Parse(Request.Form["ProcessEscalationAction"]);
        profile.UseProcessStartRule = Boolean.Parse(Request.Form["ProcessStartRule"]);
        profile.UseProcessFinishRule = Boolean.Parse(Request.Form["ProcessFinishRule"]);
        profile.UseEventEscalationRule = Boolean.Parse(Request.Form["EventEscalationRule"]);
        profile.UseEventEscalationAction = Boolean.Parse(Request.Form["EventEscalationAction"]);

        long result = 0;  
        bool resultUpdate = false;
        if (!profileExists) {
            result = API.CreateErrorProfile(profile);
        }
        else {
            resultUpdate = API.UpdateErrorProfile(profile);
        }
    }
    private void DeleteErrorProfile() {
        try {
            API.DeleteErrorProfile(Int32.Parse(Request.Form["ErrorProfileID"]));
        }
        catch (Exception err) {
            throw (err);
        }
    }
    /// <summary>
    /// Retries the selected errors from four parallel "☺"-separated lists aligned by index. LogID
    /// drives the loop, so the other lists need at least as many items. The listed IPC types fetch
    /// details by ObjectID and repair the error, or delete it when no details come back. Every
    /// other type is retried under the current user's name. The filtered query grid is then written
    /// back.
    /// </summary>
    private void RetryError() {
        string[] errorLogId = Request.Form["LogID"].Split("☺".ToCharArray());
        string[] procInstId = Request.Form["ProcInstID"].Split("☺".ToCharArray());
        string[] typeId = Request.Form["TypeID"].Split("☺".ToCharArray());
        string[] objectId = Request.Form["ObjectID"].Split("☺".ToCharArray());

        int type = 0;
        int objId = 0;
        int logId = 0;
        int procId = 0;

        // For example, LogID "5☺9☺" yields two iterations. Item i of ProcInstID, TypeID and
        // ObjectID belongs to log i.
        for (int i = 0; i < errorLogId.Length - 1; i++) {
            type = Int32.Parse(typeId[i]);
            logId = Int32.Parse(errorLogId[i]);
            procId = Int32.Parse(procInstId[i]);
            switch (type) {
                case 20: case 22: case 23:
                    // ipc error
                    objId = Int32.Parse(objectId[i]);
                    SourceCode.Workflow.Management.IPCErrorDetails ipcError = API.GetIPCErrorDetails(objId);
                    if (ipcError != null) {

                        API.RepairIPCError(logId, ipcError.Server, ipcError.Port, ipcError.ConnectionString, ipcError.Process);
                    }
                    else {
                        API.DeleteError(procId, logId);
                    }
                    break;
                case 21:
                    // ipc return error
                    objId = Int32.Parse(objectId[i]);
                    SourceCode.Workflow.Management.IPCReturnErrorDetails ipcRetError = API.GetIPCReturnErrorDetails(objId);
                    if (ipcRetError != null) {

                        API.RepairIPCReturnError(logId, ipcRetError.Server, ipcRetError.Port);
                    }
                    else {
                        API.DeleteError(procId, logId);
                    }
                    break;

                default:
                    // ObjectID is not parsed on this path, so it may hold any text for these rows.
                    API.RetryError(procId, logId, Context.User.Identity.Name);
                    break;
            }

            
        }
        // The refreshed grid comes from the current query filter. The record count produced
        // alongside it is not written.
        SourceCode.WorkSpace.Web.Filtering.CriteriaFilter filterList = SourceCode.WorkSpace.Web.BOL.TopQueryBuilder.SetQueryGrid();
        int recordCount = 0;
        string result = GetFilterList(filterList, out recordCount);

        Response.Write(result);
    }

    /// <summary>
    /// Lists server roles for the role picker, filtered by RoleFilter. It uses its own role manager
    /// rather than the RoleManager property. Outside forms authentication, the thread impersonates
    /// only while the connection opens. The finally block undoes any impersonation still active and
    /// disposes the manager, even when a step throws.
    /// </summary>
    private void FindRoles()
    {
        SourceCode.Security.UserRoleManager.Management.UserRoleManager roleManager = new SourceCode.Security.UserRoleManager.Management.UserRoleManager();
        WindowsImpersonationContext wii = null;

        try
        {
            roleManager.CreateConnection();
            
            string userName = string.Empty;
            string account = string.Empty;

            // Session details are loaded first, so the _globalUser read below finds a value.
            if (HttpContext.Current.Session["_globalUser"] == null)   
            {   
              SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();   
            }   
            
            if (HttpContext.Current.Session["_globalUser"].ToString().Length > 0)   
            {   
                account = HttpContext.Current.Session["_globalUser"].ToString();   
                if(ConfigurationManager.AppSettings["authenticationMode"].ToLower() == "forms")   
                {   
                    userName = HttpContext.Current.Profile.UserName;   
                }   
                else   
                {   
                    userName = Membership.Providers[HttpContext.Current.Session["_providerName"].ToString()].GetUser(new System.Security.Principal.SecurityIdentifier(HttpContext.Current.Session["_globalUser"].ToString()), true).UserName.ToString();   
                }   
            }
            // This check compares case-sensitively with "Forms", while the check above lowercases
            // its value, so a setting of "forms" still takes the impersonation path here.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                wii = Impersonate();
            }

            roleManager.Connection.Open(ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort)));

            // Reverting right after Open runs the role query and rendering under the original
            // identity. Setting wii to null keeps the finally block from undoing it a second time.
            if (wii != null) { wii.Undo(); wii = null; }

            SourceCode.Security.UserRoleManager.Management.Role[] serverRoles = roleManager.GetRoles();
            DataTable dt = GenerateRolesDataTable();

            AddRoleDataToDataTable(ref dt, serverRoles);
            string roleDt = GenerateDataSet(dt, roleDataGrid_ItemDataBound, "tbRoles", Unit.Percentage(100));
            Response.Write(roleDt);

        }
        finally {
            if (wii != null) { wii.Undo(); }
            ConnectionClass.DisposeOfBaseApi(roleManager);
        }
    }

    /// <summary>
    /// Only DynamicRole is typed Boolean. Selected is untyped, so the false written by
    /// AddRoleDataToDataTable is held as "False".
    /// </summary>
    private DataTable GenerateRolesDataTable()
    {
        DataTable roleDt = new DataTable();
        roleDt.Columns.Add("Selected");
        roleDt.Columns.Add("RoleName");
        roleDt.Columns.Add("RoleDesc");
        roleDt.Columns.Add("DynamicRole", Type.GetType("System.Boolean"));

        return roleDt;
    }

    /// <summary>
    /// Adds every role when RoleFilter is empty or missing. Otherwise only roles whose upper-cased
    /// name contains the upper-cased filter are added, so a filter of "adm" keeps "Administrators".
    /// Both branches write the same four columns.
    /// </summary>
    private void AddRoleDataToDataTable(ref DataTable dt, SourceCode.Security.UserRoleManager.Management.Role[] roles)
    {
        for (int i = 0; i < roles.Length; i++)
        {
            SourceCode.Security.UserRoleManager.Management.Role role = roles[i];
            if (!String.IsNullOrEmpty(Request.Form["RoleFilter"]))
            {
                if (role.Name.ToUpper().Contains(Request.Form["RoleFilter"].ToUpper()))
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = false;
                    dr[1] = role.Name;
                    dr[2] = role.Description;
                    dr[3] = role.IsDynamic;
                    dt.Rows.Add(dr);
                }

            }
            else
            {
                DataRow dr = dt.NewRow();
                dr[0] = false;
                dr[1] = role.Name;
                dr[2] = role.Description;
                dr[3] = role.IsDynamic;
                dt.Rows.Add(dr);
            }

        }
    }
}
