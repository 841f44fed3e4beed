/*
 * Serves AJAX requests for a process permission page. It reads posted form fields, searches users
 * and groups through UsrSvr, fills DataTables, and renders them with DataGrid controls, either as
 * an HTML string or straight into the response. SaveUserPermissions parses the posted UsersList
 * and merges it into the rights fetched for the process set in procSetId, then sends the whole set
 * back in one update. The search helpers pick their provider from the shared SecurityLabel field,
 * so they use whatever label that field holds when they run. The ItemDataBound handlers build ids
 * from the shared _gridCounter field and read the shared isRadioButton flag, which GetUserData may
 * set.
 */
using System;
using System.Collections.Generic; 
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.OOBReports;
using SourceCode.SmartObjects.Client;
using SourceCode.WorkSpace.Client;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Applies the posted permission grid to the process set named by procSetId. It fetches the
    /// set's user and group rights into one Permissions collection. For each posted row it updates
    /// the matching entry or adds a new one. It then writes the whole collection back with a single
    /// UpdateProcPermissions call, so rights not named in UsersList keep their fetched values.
    /// </summary>
    private void SaveUserPermissions()
    {
        bool groupFound = false;
        string xmlData;
        try
        {
            // A missing UsersList field makes ToString throw NullReferenceException, which the
            // catch below turns into a plain Exception.
            xmlData = urlDecode(Request.Form["UsersList"].ToString());
            // Every occurrence of the literal text "ampersand" becomes '&' before the split, even
            // inside a name: "R ampersand D" becomes "R & D".
            xmlData = xmlData.Replace("ampersand", "&");

            // UsersList holds one entry per ';'-separated item, and each entry holds fields split
            // on '☺' in this order: name, Admin, Start, View, ViewPart, ServerEvent, Type. For
            // example "CALRELIO:DOM\\jo☺true☺false☺true☺false☺false☺User".
            string[] arrDT = xmlData.Split(";".ToCharArray());
            var dtActionUserList = ProcessRightsAccess.GenerateProcessRightsDataTable();

            // Split always returns at least one element, so this branch runs even for an empty
            // UsersList. An empty entry, such as the one left by a trailing ';', has a single
            // field, so arrRow[6] throws and the save stops before anything is written.
            if (arrDT.GetUpperBound(0) >= 0)
            {
                // get a list of all process set rights -
                SourceCode.Workflow.Management.Permissions procSetPermissions = new SourceCode.Workflow.Management.Permissions();
                using (WorkflowManagement wrkMgt = new WorkflowManagement(hostServerName, hostServerPort))
                {
                    // Both calls fill the same collection, so user and group rights are looked up
                    // together. procSetId must parse as an integer or int.Parse throws.
                    wrkMgt.GetProcessRightsItems(int.Parse(procSetId), ref procSetPermissions);
                    wrkMgt.GetProcessGroupRightsItems(int.Parse(procSetId), ref procSetPermissions);

                    for (int i = 0; i < arrDT.Length; i++)
                    {
                        groupFound = false;
                        string[] arrRow = arrDT[i].Split("☺".ToCharArray());

                        // The type field is compared with the typeGroup resource ignoring case.
                        // Every other type, the user type included, goes to the else branch.
                        if (string.Equals(arrRow[6].ToLower(), Resources.Management.typeGroup.ToLower()))
                        {
                            if (arrRow[0].Contains(":"))
                            {
                                // The label is the text before the first ':', with the colon kept.
                                // For "CALRELIO:DOM\\grp" the label is "CALRELIO:" and the name is
                                // "DOM\\grp". The label is joined back on below, so the full name
                                // used for lookup matches the posted one.
                                SecurityLabel = arrRow[0].Split(":".ToCharArray())[0].ToString() + ":";
                                // This is always true here, because the label was cut from this
                                // same string. Replace removes every occurrence of the label, not
                                // only the leading one.
                                if (arrRow[0].Contains(SecurityLabel))
                                {
                                    arrRow[0] = arrRow[0].Replace(SecurityLabel, "");
                                }
                            }
                            else
                            {
                                // Clearing the field keeps an earlier row's label out of this
                                // username and out of later FindSOUMUsers and FindSOUMGroups
                                // calls.
                                SecurityLabel = string.Empty;
                            }
                            string username = SecurityLabel + arrRow[0];

                            //            procname userName Admin Start View Server_Event Type

                            SourceCode.Workflow.Management.ProcSetPermissions procSetGroupPerm = procSetPermissions[username, false];
                            if (procSetGroupPerm == null) groupFound = false;
                            else groupFound = true;

                            // try and locate the sid if this exists.  -

                            if (groupFound)
                            {
                                string adminGroup = arrRow[1];
                                string startGroup = arrRow[2];
                                string viewGroup = arrRow[3];
                                string viewPartGroup = arrRow[4];
                                string serverGroup = arrRow[5];

                                // Boolean.Parse accepts "true" or "false" in any case, with
                                // surrounding spaces. Any other text throws FormatException and
                                // ends the whole save.
                                procSetGroupPerm.Admin = Boolean.Parse(adminGroup);
                                procSetGroupPerm.Start = Boolean.Parse(startGroup);
                                procSetGroupPerm.View = Boolean.Parse(viewGroup);
                                procSetGroupPerm.ViewPart = Boolean.Parse(viewPartGroup);
                                procSetGroupPerm.ServerEvent = Boolean.Parse(serverGroup);
                                procSetGroupPerm.GroupName = username;
                                procSetGroupPerm.ProcessName = processName;
                                // The full name joins folder and name with a backslash: folder
                                // "Sales" and process "Approve" give "Sales\Approve".
                                procSetGroupPerm.ProcessFullName = string.Format(@"{0}\{1}", processFolder, processName);
                                // Group entries are stored with Type 1 and user entries with Type
                                // 0.
                                procSetGroupPerm.Type = 1;

                            }

                            else
                            {
                                procSetGroupPerm = new SourceCode.Workflow.Management.ProcSetPermissions();
                                string adminGroup = arrRow[1];
                                string startGroup = arrRow[2];
                                string viewGroup = arrRow[3];
                                string viewPartGroup = arrRow[4];
                                string serverGroup = arrRow[5];

                                procSetGroupPerm.Admin = Boolean.Parse(adminGroup);
                                procSetGroupPerm.Start = Boolean.Parse(startGroup);
                                procSetGroupPerm.View = Boolean.Parse(viewGroup);
                                procSetGroupPerm.ViewPart = Boolean.Parse(viewPartGroup);
                                procSetGroupPerm.ServerEvent = Boolean.Parse(serverGroup);
                                procSetGroupPerm.GroupName = username;
                                procSetGroupPerm.ProcessName = processName;
                                procSetGroupPerm.ProcessFullName = string.Format(@"{0}\{1}", processFolder, processName);
                                procSetGroupPerm.Type = 1;

                                // Adding the new entry to the fetched collection lets the single
                                // update call below send it along with the existing rights.
                                procSetPermissions.Add(procSetGroupPerm);
                            }
                        }
                        else
                        {
                            string username = string.Empty;
                            // Only rows typed as users get the label handling. Here the check that
                            // the label is in the name ignores case.
                            if (string.Equals(arrRow[6].ToLower(), Resources.Management.typeUser.ToLower()))
                            {
                                if (arrRow[0].Contains(":"))
                                {
                                    SecurityLabel = arrRow[0].Split(":".ToCharArray())[0].ToString() + ":";
                                    if (arrRow[0].ToUpper().Contains(SecurityLabel.ToUpper()))
                                    {
                                        arrRow[0] = arrRow[0].Replace(SecurityLabel, "");
                                    }
                                }
                                else
                                    SecurityLabel = string.Empty;
                                username = SecurityLabel + arrRow[0];
                            }
                            else
                            {
                                // Rows of any other type keep the posted name unchanged, label
                                // included, as their lookup key.
                                username = arrRow[0];
                            }

                            //            procname userName Admin Start View Server_Event Type

                            SourceCode.Workflow.Management.ProcSetPermissions procSetUserPerm = procSetPermissions[username, true];
                            if (procSetUserPerm == null) groupFound = false;
                            else groupFound = true;

                            // try and locate the sid if this exists.  -

                            if (groupFound)
                            {
                                if (procSetPermissions.Count > 0)
                                {
                                    if (procSetUserPerm != null)
                                    {
                                        string adminUser = arrRow[1];
                                        string startUser = arrRow[2];
                                        string viewUser = arrRow[3];
                                        string viewPartUser = arrRow[4];
                                        string serverUser = arrRow[5];

                                        procSetUserPerm.Admin = Boolean.Parse(adminUser);
                                        procSetUserPerm.Start = Boolean.Parse(startUser);
                                        procSetUserPerm.View = Boolean.Parse(viewUser);
                                        procSetUserPerm.ViewPart = Boolean.Parse(viewPartUser);
                                        procSetUserPerm.ServerEvent = Boolean.Parse(serverUser);
                                        procSetUserPerm.UserName = username;
                                        procSetUserPerm.ProcessName = processName;
                                        procSetUserPerm.ProcessFullName = string.Format(@"{0}\{1}", processFolder, processName);
                                        procSetUserPerm.Type = 0;
                                    }
                                }
                                Dictionary<string, int> processVersions = new Dictionary<string, int>();

                            }
                            else
                            {
                                procSetUserPerm = new SourceCode.Workflow.Management.ProcSetPermissions();
                                string adminUser = arrRow[1];
                                string startUser = arrRow[2];
                                string viewUser = arrRow[3];
                                string viewPartUser = arrRow[4];
                                string serverUser = arrRow[5];

                                procSetUserPerm.Admin = Boolean.Parse(adminUser);
                                procSetUserPerm.Start = Boolean.Parse(startUser);
                                procSetUserPerm.View = Boolean.Parse(viewUser);
                                procSetUserPerm.ViewPart = Boolean.Parse(viewPartUser);
                                procSetUserPerm.ServerEvent = Boolean.Parse(serverUser);
                                procSetUserPerm.UserName = username;
                                procSetUserPerm.ProcessName = processName;
                                procSetUserPerm.ProcessFullName = string.Format(@"{0}\{1}", processFolder, processName);
                                procSetUserPerm.Type = 0;
                                // New user entries join the same collection as the groups, so one
                                // update call covers both kinds.
                                procSetPermissions.Add(procSetUserPerm);
                            }

                        }
                    }

                    // Sends the merged collection back while the connection from the using block
                    // is still open.
                    wrkMgt.UpdateProcPermissions(int.Parse(procSetId), procSetPermissions);
                }

                // After the save, the string from GetFilterList is written as the AJAX reply.
                SourceCode.WorkSpace.Web.Filtering.CriteriaFilter accessFilter = TopQueryBuilder.SetQueryGrid();
                int totalResults = 0;
                string filterList = GetFilterList(accessFilter, out totalResults);
                Response.Write(filterList);
            }
            else
            {
                Response.Write("");
            }
            
        }
        catch (Exception ex)
        {
            // Callers receive a plain Exception with only the original message. The original type,
            // inner exception and stack trace are not kept.
            throw new Exception(ex.Message);
        }
    }

    private void GetProcessErrorProfiles(string process) 
    {
        var dt = GenerateErrDataTable();

        var profiles = API.GetErrorProfiles();
        foreach (var profile in profiles)
        {

        }

    }

    /// <summary>
    /// Returns the VersionNumber of the first version flagged DefaultVersion, or -1 when no version
    /// of the set is flagged.
    /// </summary>
    private int GetProcessSetDefaultVersion()
    {
        var versions = API.GetProcessVersions(Convert.ToInt32(procSetId));
        foreach (var version in versions)
        {
            if (version.DefaultVersion)
            {
                return version.VersionNumber;                               
            }
        }
        return -1;
    }
    /// <summary>
    /// Renders a select with id selFilter whose change event calls the client function applyFilter,
    /// and returns its HTML. Items come in this order: a blank item, "All", then each process set's
    /// FullName in the order GetProcSets returns them. Each item's value equals its text.
    /// </summary>
    private string GetAllProcesses()
    {
        var control = new System.Web.UI.HtmlControls.HtmlSelect();
        control.Attributes.Add("id", "selFilter");
        control.Attributes.Add("onchange", "javascript:applyFilter()");

        var procSets = API.GetProcSets();

        // The blank first item is preselected, so no filter is chosen until the user picks one.
        control.Items.Add("" );
        control.Items[0].Selected = true;
        control.Items.Add("All");
        foreach (var ps in procSets)
        {
            control.Items.Add(ps.FullName);
        }

        using (var sw = new StringWriter())
        using (var writer = new System.Web.UI.HtmlTextWriter(sw))
        {
            control.RenderControl(writer);
            string temp = sw.ToString();
            return temp;
        }

    }

    /// <summary>
    /// Searches users or groups from the posted GroupName, UserName and Email fields. It renders
    /// the hits as grid tbSoumUsers through soumDataGrid_ItemDataBound, using the three-column
    /// table that handler needs.
    /// </summary>
    private string GetUserData()
    {
        System.Data.DataTable dt = GenerateUsersDataTable(true);
        if (!string.IsNullOrEmpty(Request.Form["RadioButtons"]))
        {
            // "ShowRadioButtons" in any case switches the rows to radio buttons. This method only
            // ever sets isRadioButton to true, never back to false.
            if (string.Equals(Request.Form["RadioButtons"], "ShowRadioButtons", StringComparison.InvariantCultureIgnoreCase))
            {
                isRadioButton = true;
            }
        }

        // userName is passed empty, which makes the Anonymous check in AddUserDataToTable match on
        // every name search.
        AddUserDataToTable(ref dt, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", true);
        string ds = GenerateDataSet(dt, new DataGridItemEventHandler(soumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));

        return ds;

    }

    /// <summary>
    /// Runs the same search on a two-column table without Type, rendered through
    /// secsoumDataGrid_ItemDataBound. RadioButtons is not read here, so isRadioButton keeps
    /// whatever value it already has.
    /// </summary>
    private string GetSecurityUsersData()
    {
        DataTable dt = GenerateUsersDataTable(false);//Security uses DATA, as it's not checking for processes

        AddUserDataToTable(ref dt, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", false);//Security uses DATA, as it's not checking for processes
        string ds = GenerateDataSet(dt, new DataGridItemEventHandler(secsoumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));

        return ds;

    }

    /// <summary>
    /// Appends search hits to dtSoum. A non-empty name searches users; otherwise a non-empty group
    /// searches groups; if both are empty the table comes back unchanged. Each added row starts
    /// unselected. The returned table is the same object passed by ref.
    /// </summary>
    private DataTable AddUserDataToTable(ref DataTable dtSoum, string userName, string group, string name, string desc, string email, string manager, bool includeFieldType)
    {
        try
        {
            if (!string.IsNullOrEmpty(name))
            {
                foreach (var au in FindSOUMUsers(group, name, desc, email, manager))
                {

                    DataRow dr = dtSoum.NewRow();
                    // The user's UserID becomes the UsersGroups value of the row.
                    string val = ((SourceCode.Hosting.Server.Interfaces.IUser)(au)).UserID;
                    if (Equals(isRadioButton, true))
                    {

                    }
                    dr[0] = val;
                    // The text "false" goes into a Boolean column, and the DataTable converts it
                    // to false.
                    dr[1] = "false";
                    // Column 2 exists only when the table was built with a Type column, so it is
                    // written only when includeFieldType is true.
                    if (Equals(includeFieldType, true))//Security uses only Str
                    {
                        dr[2] = Resources.Management.typeUser;
                    }

                    dtSoum.Rows.Add(dr);


                }

                if (name != null)
                {
                    // Both callers pass "" as userName, and every string contains "", so an
                    // Anonymous row follows the user hits on every name search. A userName such as
                    // "anon*" drops the '*', and the row is added when the Anonymous resource text
                    // contains "anon", ignoring case.
                    if (Resources.Management.userAnonymous.ToLower().Contains(userName.Replace("*", "").ToLower()))
                    {


                        DataRow dr = dtSoum.NewRow();
                        dr[0] = Resources.Management.userAnonymous;
                        dr[1] = false;
                        if (Equals(includeFieldType, true))//Security uses only Str
                        {
                            dr[2] = Resources.Management.typeUser;
                        }
                        dtSoum.Rows.Add(dr);


                    }
                }



            }
            else if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
            {
                foreach (var ag in FindSOUMGroups(group, name, desc))
                {
                    DataRow dr = dtSoum.NewRow();
                    string val = ((SourceCode.Hosting.Server.Interfaces.IGroup)(ag)).GroupID;

                    dr[0] = val;
                    dr[1] = "false";
                    // This writes column 2 only when the table has a Type column.
                    if (Equals(includeFieldType, true))//Security uses only Str
                    {
                        // Group hits get the literal "Group", while the Everyone row below gets
                        // the typeGroup resource. SaveUserPermissions treats a row as a group only
                        // when its type equals typeGroup, ignoring case.
                        dr[2] = "Group";
                    }

                    dtSoum.Rows.Add(dr);
                }

                // Any group search text starting with 'e' or 'E', such as "Eng" or "everyone",
                // appends an Everyone row. The row is added even when FindSOUMGroups found
                // nothing.
                if (group.ToLower().StartsWith("e"))
                {




                    DataRow dr = dtSoum.NewRow();
                    dr[0] = Resources.Management.typeEveryone;
                    dr[1] = false;
                    if (Equals(includeFieldType, true))//Security uses only Str
                    {
                        dr[2] = Resources.Management.typeGroup;
                    }
                    dtSoum.Rows.Add(dr);


                }
            }
            return dtSoum;
        }
        catch (Exception ex)
        {

            // throw ex rethrows the same exception object, but its stack trace now starts here.
            throw ex;
        }
    }

    /// <summary>
    /// The seven columns follow the field order of a posted UsersList entry, and
    /// dataGrid_ItemDataBound addresses cells 0 to 6 in this order.
    /// </summary>
    private DataTable GenerateDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UserName");
        dt.Columns.Add("Admin", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Start", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("View", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("View_Participate", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Server_Event", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Type");
        return dt;
    }

    /// <summary>
    /// soumDataGrid_ItemDataBound reads cell 2, so tables for that handler need includeFieldType
    /// true. secsoumDataGrid_ItemDataBound uses only the first two columns.
    /// </summary>
    private DataTable GenerateUsersDataTable(bool includeFieldType)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        dt.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        if (includeFieldType)
        {
            dt.Columns.Add("Type");
        }
        return dt;
    }

    /// <summary>
    /// Binds the table to an auto-column grid tbUsers handled by dataGrid_ItemDataBound. It renders
    /// the grid to a string and writes it straight to Response instead of returning it. Tables.Add
    /// throws if dtUsers already belongs to another DataSet.
    /// </summary>
    private void GenerateDataSet(DataTable dtUsers)
    {
        DataSet ds = new DataSet();
        ds.Tables.Add(dtUsers);

        DataGrid usersDataGrid = new DataGrid();
        usersDataGrid.ItemDataBound += new DataGridItemEventHandler(dataGrid_ItemDataBound);
        usersDataGrid.AutoGenerateColumns = true;
        usersDataGrid.ShowFooter = false;
        usersDataGrid.PagerStyle.Visible = false;
        usersDataGrid.HeaderStyle.CssClass = "ms-vh2";
        usersDataGrid.ItemStyle.CssClass = "normalTableItem";

        usersDataGrid.CellPadding = 5;

        usersDataGrid.ID = "tbUsers";
        usersDataGrid.Width = Unit.Percentage(100);
        usersDataGrid.DataSource = ds;

        usersDataGrid.DataBind();

        StringWriter sw = new StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(sw);
        usersDataGrid.RenderControl(writer);

        string tmp = sw.ToString();

        Response.Write(tmp);
    }

    /// <summary>
    /// Replaces header texts with resource headings. In each data row it wraps the bound values in
    /// a div and five checkboxes whose ids end in the current _gridCounter value.
    /// </summary>
    private void dataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserName;
            item.Cells[1].Text = Resources.Management.hdrAdmin;
            item.Cells[2].Text = Resources.Management.hdrStart;
            item.Cells[3].Text = Resources.Management.hdrView;
            item.Cells[4].Text = Resources.Management.hdrViewPart;
            item.Cells[5].Text = Resources.Management.hdrServerEvent;
            item.Cells[6].Text = Resources.Management.hdrType;

            item.Cells[0].Font.Bold = false;
            item.Cells[1].Font.Bold = false;
            item.Cells[2].Font.Bold = false;
            item.Cells[3].Font.Bold = false;
            item.Cells[4].Font.Bold = false;
            item.Cells[5].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[5].HorizontalAlign = HorizontalAlign.Center;
        }

        // Only data rows get controls; footer and pager items pass through.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl stext = new System.Web.UI.HtmlControls.HtmlGenericControl();
            System.Web.UI.HtmlControls.HtmlInputCheckBox chkAdmin = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            System.Web.UI.HtmlControls.HtmlInputCheckBox chkStart = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            System.Web.UI.HtmlControls.HtmlInputCheckBox chkView = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            System.Web.UI.HtmlControls.HtmlInputCheckBox chkViewPart = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            System.Web.UI.HtmlControls.HtmlInputCheckBox chkServerEvent = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
            System.Web.UI.HtmlControls.HtmlGenericControl stext1 = new System.Web.UI.HtmlControls.HtmlGenericControl();

            stext.TagName = "div";
            stext.Attributes.Add("id", "userName_" + _gridCounter);

            chkAdmin.Attributes.Add("id", "chkAdmin_" + _gridCounter);

            chkStart.Attributes.Add("id", "chkStart_" + _gridCounter);

            chkView.Attributes.Add("id", "chkView_" + _gridCounter);

            chkViewPart.Attributes.Add("id", "chkViewPart_" + _gridCounter);

            chkServerEvent.Attributes.Add("id", "chkServerEvent_" + _gridCounter);

            item.Cells[0].Controls.Add(stext);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            // The div takes the cell's bound text, so the name can be read by the id userName_N.
            stext.InnerText = item.Cells[0].Text;

            item.Cells[1].Controls.Add(chkAdmin);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            // A Boolean column binds as "True" or "False", which bool.Parse reads ignoring case. A
            // cell holding anything else throws FormatException during binding.
            chkAdmin.Checked = bool.Parse(item.Cells[1].Text);

            item.Cells[2].Controls.Add(chkStart);
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            chkStart.Checked = bool.Parse(item.Cells[2].Text);

            item.Cells[3].Controls.Add(chkView);
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            chkView.Checked = bool.Parse(item.Cells[3].Text);

            item.Cells[4].Controls.Add(chkViewPart);
            item.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            chkViewPart.Checked = bool.Parse(item.Cells[4].Text);

            item.Cells[5].Controls.Add(chkServerEvent);
            item.Cells[5].HorizontalAlign = HorizontalAlign.Center;
            chkServerEvent.Checked = bool.Parse(item.Cells[5].Text);

            stext1.TagName = "div";
            stext1.Attributes.Add("id", "Type_" + _gridCounter);

            item.Cells[6].Controls.Add(stext1);
            item.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            stext1.InnerText = item.Cells[6].Text;

            // One increment per data row gives ids such as chkAdmin_0 and chkAdmin_1. The ids stay
            // distinct across every grid this page instance renders, as long as the counter is not
            // reset.
            _gridCounter++;
        }
    }

    /// <summary>
    /// Handles the search grid built on the three-column table.
    /// </summary>
    private void soumDataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
        int howMany = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[1].Text = "";
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // Rows whose first cell contains '$' are hidden and blanked and do not advance
            // _gridCounter. For rows "DOM\\a", "DOM\\b$" and "DOM\\c", the first and third get
            // consecutive suffixes N and N+1.
            if (!item.Cells[0].Text.Contains("$"))
            {
                System.Web.UI.HtmlControls.HtmlGenericControl stext = new System.Web.UI.HtmlControls.HtmlGenericControl();
                stext.TagName = "div";
                stext.Attributes.Add("id", "userName_" + _gridCounter);

                item.Cells[0].Controls.Add(stext);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(40);
                stext.InnerText = item.Cells[0].Text;

                if (isRadioButton)
                {
                    // Every radio button shares the name "soum", so the browser allows a single
                    // selection across the grid. The input is written as raw HTML into the cell
                    // text.
                    string radiobtn = "<input type=\"radio\" name=\"soum\" id=\"rdoSelected_" + _gridCounter + "\"/>";
                    item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                    item.Cells[1].Width = Unit.Percentage(20);
                    item.Cells[1].Text = radiobtn;

                }
                else
                {

                    System.Web.UI.HtmlControls.HtmlInputCheckBox chkAdmin = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
                    chkAdmin.Attributes.Add("id", "chkSelected_" + _gridCounter);

                    item.Cells[1].Controls.Add(chkAdmin);
                    item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                    item.Cells[1].Width = Unit.Pixel(10);
                    // AddUserDataToTable stores false in Selected for every row, so these boxes
                    // start unchecked.
                    chkAdmin.Checked = bool.Parse(item.Cells[1].Text);

                }
                System.Web.UI.HtmlControls.HtmlGenericControl stext1 = new System.Web.UI.HtmlControls.HtmlGenericControl();

                stext1.TagName = "div";
                stext1.Attributes.Add("id", "Type_" + _gridCounter);

                item.Cells[2].Controls.Add(stext1);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(20);
                stext1.InnerText = item.Cells[2].Text;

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
    /// Security variant for the two-column table: only cells 0 and 1 are touched. There is no '$'
    /// filtering, so every data row advances _gridCounter.
    /// </summary>
    private void secsoumDataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
        int howMany = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[1].Text = "";
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl stext = new System.Web.UI.HtmlControls.HtmlGenericControl();
            stext.TagName = "div";
            stext.Attributes.Add("id", "userName_" + _gridCounter);

            item.Cells[0].Controls.Add(stext);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            stext.InnerText = item.Cells[0].Text;

            if (isRadioButton)
            {
                string radiobtn = "<input type=\"radio\" name=\"soum\" id=\"rdoSelected_" + _gridCounter + "\"/>";
                item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[1].Text = radiobtn;

            }
            else
            {

                System.Web.UI.HtmlControls.HtmlInputCheckBox chkAdmin = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
                chkAdmin.Attributes.Add("id", "chkSelected_" + _gridCounter);

                item.Cells[1].Controls.Add(chkAdmin);
                item.Cells[1].Width = Unit.Pixel(10);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                chkAdmin.Checked = bool.Parse(item.Cells[1].Text);
            }

            _gridCounter++;

        }
    }

    /// <summary>
    /// Searches the user provider named by SecurityLabel without its colon. Only name and email
    /// reach the search; group, desc and manager do not. Empty name or email is turned into null
    /// before it goes into the property map.
    /// </summary>
    private SourceCode.Hosting.Server.Interfaces.IUserCollection FindSOUMUsers(string group, string name, string desc, string email, string manager)
    {
        Dictionary<string,object> outproperties = new Dictionary<string,object>();
        email = !string.IsNullOrEmpty(email) ? email : null;
        name = !string.IsNullOrEmpty(name) ? name : null;

        // UseIntegrated is true unless the appSetting authenticationMode is exactly "Forms",
        // compared case-sensitively. A missing key also gives true.
        if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }

        // The provider is the security label without its colon, e.g. "CALRELIO:" becomes "CALRELIO".
        // The label is whatever the last SaveUserPermissions call or other code left in
        // SecurityLabel.
        foreach (KeyValuePair<string,string> item in UsrSvr.QueryUserProperties(SecurityLabel.Replace(":", "")))
        {
            // The map holds every property the provider reports. Only Name and Email carry values;
            // the rest are null.
            if (item.Key == "Name")
                outproperties.Add(item.Key, name);
            else if (item.Key == "Email")
                outproperties.Add(item.Key, email);
            else
                outproperties.Add(item.Key, null);
        }

        SourceCode.Hosting.Server.Interfaces.IUserCollection usrs = UsrSvr.FindUsers(null, outproperties, SecurityLabel.Replace(":", ""));
        return usrs;

    }

    /// <summary>
    /// Group counterpart of FindSOUMUsers: only groupname reaches the search, and user and desc are
    /// not used.
    /// </summary>
    private SourceCode.Hosting.Server.Interfaces.IGroupCollection FindSOUMGroups(string groupname, string user, string desc)
    {
        Dictionary<string,object> outproperties = new Dictionary<string,object>();
        groupname = !string.IsNullOrEmpty(groupname) ? groupname : null;

        if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }

        foreach (KeyValuePair<string, string> item in UsrSvr.QueryGroupProperties(SecurityLabel.Replace(":", "")))
        {
            // Only the Name property carries the search text; every other reported property maps
            // to null.
            if (item.Key == "Name")
                outproperties.Add(item.Key, groupname);
            else
                outproperties.Add(item.Key, null);
        }

        SourceCode.Hosting.Server.Interfaces.IGroupCollection grps = UsrSvr.FindGroups(null, outproperties, SecurityLabel.Replace(":", ""));
        return grps;

    }

    /// <summary>
    /// Renders the posted UsersList entries as a grid. includeFieldType true selects the
    /// three-column table, AddExistingUsersToTable, usersDataGrid_ItemDataBound and id
    /// tbExistingUsers. False selects the security counterparts and id tbExistingSecUsers.
    /// </summary>
    private string ShowExistingUsers(bool includeFieldType)
    {
        string response = "";
        DataTable dtOut = null;
        dtOut = GenerateExistingUsersDataTable(includeFieldType);
        // A missing UsersList field throws here. Split always yields at least one item, so the
        // length check passes even for an empty field, and the add methods skip that empty item.
        string[] existingUsers = Request.Form["UsersList"].Split(";".ToCharArray());
        if (existingUsers.Length > 0)
        {
            if (includeFieldType)
            {
                // Passing all as false means no per-right values are parsed from the entries.
                AddExistingUsersToTable(ref dtOut, existingUsers, false);
            }
            else
            {
                AddExistingSecUsersToTable(ref dtOut, existingUsers, false);
            }
        }

        string ds = string.Empty;
        if (includeFieldType)
        {
            ds = GenerateDataSet(dtOut, new DataGridItemEventHandler(usersDataGrid_ItemDataBound), "tbExistingUsers", Unit.Percentage(100));
        }
        else
        {
            ds = GenerateDataSet(dtOut, new DataGridItemEventHandler(secusersDataGrid_ItemDataBound), "tbExistingSecUsers", Unit.Percentage(100));
        }

        
        response = ds;
        return response;
    }

    private DataTable GenerateExistingUsersDataTable(bool includeFieldType)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UsersGroups");
        dt.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
        if (includeFieldType)
        {
            dt.Columns.Add("Type", System.Type.GetType("System.String"));
        }

        return dt;
    }

    /// <summary>
    /// Adds a row for each posted entry whose first '☺' field is non-empty and not already in the
    /// table.
    /// </summary>
    private void AddExistingUsersToTable(ref DataTable dtActionUserList, string[] existingUsers, bool all)
    {
        bool exists = false;

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] exUser = existingUsers[i].Split("☺".ToCharArray());
            if (!string.IsNullOrEmpty(exUser[0]))
            {
                // Quotes are doubled for the Select expression, so O'Neil becomes 'O''Neil'. Rows
                // added earlier in this loop are matched too, so a name repeated in the list keeps
                // only its first entry.
                DataRow[] rows = dtActionUserList.Select("UsersGroups='" + exUser[0].ToString().Replace("'", "''") + "'");
                if (rows.Length != 0) exists = true;
                if (!exists)
                {
                    DataRow dr = dtActionUserList.NewRow();
                    if (exUser[0].Contains(domain.ToUpper()))
                    {
                        dr[0] = exUser[0];
                    }
                    else
                    {
                        dr[0] = exUser[0];
                    }
                    // With more than two fields and all false, Selected is false and Type comes
                    // from the last field. "DOM\\jo☺true☺false☺true☺false☺false☺User" becomes
                    // (DOM\\jo, false, User). With all true, fields 1 to Count-2 are parsed as
                    // booleans; for the three-column table that is field 1 only.
                    if (exUser.Length > 2)
                    {
                        if (all)
                        {
                            for (int iCount = 1; iCount < dtActionUserList.Columns.Count - 1; iCount++)
                            {
                                dr[iCount] = bool.Parse(exUser[iCount]);
                            }
                        }
                        else
                        {
                            dr[1] = false;
                        }

                        dr[dtActionUserList.Columns.Count - 1] = exUser[exUser.Length - 1];
                    }
                    else
                    {
                        // A two-field entry "DOM\\grp☺Group" becomes (DOM\\grp, false, Group). A
                        // one-field entry has no exUser[1] and throws IndexOutOfRangeException.
                        dr[0] = exUser[0];
                        dr[1] = false;
                        dr[2] = exUser[1];
                    }
                    dtActionUserList.Rows.Add(dr);
                }
                exists = false;
            }
        }

    }

    /// <summary>
    /// Fills the two-column security table from posted entries, skipping empty and already listed
    /// names as AddExistingUsersToTable does. With all false, entries of more than two fields come
    /// in selected and shorter ones unselected. "DOM\\jo☺true☺false☺true☺false☺false☺User" gives
    /// (DOM\\jo, true), and "DOM\\jo☺User" gives (DOM\\jo, false). A one-field entry works here
    /// because exUser[1] is never read.
    /// </summary>
    private void AddExistingSecUsersToTable(ref DataTable dtUserList, string[] existingUsers, bool all)
    {
        bool exists = false;

        for (int i = 0; i < existingUsers.Length; i++)
        {
            string[] exUser = existingUsers[i].Split("☺".ToCharArray());
            if (!string.IsNullOrEmpty(exUser[0]))
            {
                DataRow[] rows = dtUserList.Select("UsersGroups='" + exUser[0].ToString().Replace("'", "''") + "'");
                if (rows.Length != 0) exists = true;
                if (!exists)
                {
                    DataRow dr = dtUserList.NewRow();
                    if (exUser[0].Contains(domain.ToUpper()))
                    {
                        dr[0] = exUser[0];
                    }
                    else
                    {
                        dr[0] = exUser[0];
                    }
                    if (exUser.Length > 2)
                    {
                        if (all)
                        {
                            for (int iCount = 1; iCount < dtUserList.Columns.Count - 1; iCount++)
                            {
                                dr[iCount] = bool.Parse(exUser[iCount]);
                            }
                        }
                        else
                        {
                            dr[1] = true;
                        }

                    }
                    else
                    {
                        dr[0] = exUser[0];
                        dr[1] = false;
                    }
                    dtUserList.Rows.Add(dr);
                }

            }
            // exists is reset for each item, including skipped empty ones, so one duplicate does
            // not block later names.
            exists = false;
        }
    }

    
    
}
