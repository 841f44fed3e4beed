/*
 * Builds and saves the workflow permission screens of an AJAX page through several DataGrid row
 * handlers and form parsers. The three ItemDataBound handlers turn bound cells into divs, radio
 * buttons and checkboxes whose ids end in the shared _gridCounter value, which each data row
 * increments, so client script can find a row's controls by suffix. The save methods read posted
 * strings in which records are split by ";" and fields by "☺", parse the flags with Boolean.Parse
 * and collect ProcSetPermissions or AdminPermission objects for the management API.
 * GetUserGroupPermissions works the other way: it reads permissions from the API, fills a
 * DataTable and writes the rendered grid straight into the response.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Management;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web.XsltHelper;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Handles the ItemDataBound event of the versionsDataGrid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Web.UI.WebControls.DataGridItemEventArgs"/> instance containing the event data.</param>
    private void versionsDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Cells are read by fixed index 0 to 7, so every row passed to this handler must have at
        // least eight cells in that order: a radio column, then version, label, description, date,
        // source, export user and default flag.
        int colCount = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        // In the header row, cell 0 is left blank and 10 pixels wide because it sits above the
        // radio buttons. The other captions come from the Management resources.
        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = "";
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[0].Width = Unit.Pixel(10);

            item.Cells[1].Text = Resources.Management.hdrVersion;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[2].Text = Resources.Management.hdrLabel;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[3].Text = Resources.Management.hdrDescription;
            item.Cells[3].Font.Bold = false;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[4].Text = Resources.Management.hdrDate;
            item.Cells[4].Font.Bold = false;
            item.Cells[4].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[5].Text = Resources.Management.hdrSource;
            item.Cells[5].Font.Bold = false;
            item.Cells[5].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[6].Text = Resources.Management.hdrExportUser;
            item.Cells[6].Font.Bold = false;
            item.Cells[6].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[7].Text = Resources.Management.hdrDefault;
            item.Cells[7].Font.Bold = false;
            item.Cells[7].HorizontalAlign = HorizontalAlign.Center;
        }
        // Only the three kinds of data row are changed here. Footer, pager, separator and edit
        // rows keep their default rendering and do not move the counter.
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            // The row id and every element id in the row share one _gridCounter suffix. For
            // example, on the fourth data row with the counter at 3, the ids are row_3,
            // rdoSelected_3, versionNumber_3 and so on, so a script can move from the selected
            // radio to that row's values.
            item.ID = "row_" + _gridCounter;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[0].VerticalAlign = VerticalAlign.Middle;
            item.Cells[0].Width = Unit.Pixel(10);

            // All radios share the name "stable", so the browser lets only one version be selected
            // at a time. Each click calls enableSetDefButton.
            string controlText = "<input onclick=\"javascript:enableSetDefButton();\" type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" />";

            item.Cells[0].Text = controlText;

            //Version Number
            HtmlGenericControl lbl1 = new HtmlGenericControl();
            lbl1.TagName = "div";
            lbl1.Attributes.Add("id", "versionNumber_" + _gridCounter);
            item.Cells[1].Controls.Add(lbl1);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[1].Width = Unit.Percentage(8);
            // After a TableCell gets a child control, it renders that control and not its Text.
            // The bound value is therefore copied into the div, and the div becomes the only
            // visible content of the cell.
            lbl1.InnerText = item.Cells[1].Text;

            //Version Label
            HtmlGenericControl lbl2 = new HtmlGenericControl();
            lbl2.TagName = "div";
            lbl2.Attributes.Add("id", "versionLabel_" + _gridCounter);
            item.Cells[2].Controls.Add(lbl2);
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[2].Width = Unit.Percentage(25);
            // A DataGrid renders an empty bound value as "&nbsp;". It is mapped back to an empty
            // string so the div text holds no literal entity.
            lbl2.InnerText = (item.Cells[2].Text != "&nbsp;") ? item.Cells[2].Text : string.Empty;

            //Version Description
            HtmlGenericControl lbl3 = new HtmlGenericControl();
            lbl3.TagName = "div";
            lbl3.Attributes.Add("id", "versionDesc_" + _gridCounter);
            item.Cells[3].Controls.Add(lbl3);
            item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[3].Width = Unit.Percentage(20);
            lbl3.InnerText = (item.Cells[3].Text != "&nbsp;") ? item.Cells[3].Text : string.Empty;

            //Version Date
            HtmlGenericControl lbl4 = new HtmlGenericControl();
            lbl4.TagName = "div";
            lbl4.Attributes.Add("id", "versionDate_" + _gridCounter);
            item.Cells[4].Controls.Add(lbl4);
            item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[4].Width = Unit.Percentage(15);
            lbl4.InnerText = item.Cells[4].Text;

            //Version Source
            HtmlGenericControl lbl5 = new HtmlGenericControl();
            // The cell counts as having source only when it is non-empty and not the "&nbsp"
            // placeholder of an empty value. Only then is a download handler attached.
            if (item.Cells[5].Text.Length > 0 && !item.Cells[5].Text.Contains("&nbsp"))
            {
                lbl5.TagName = "div";
                lbl5.Attributes.Add("id", "versionSource_" + _gridCounter);
                // Every argument goes through JsString before it is placed between single quotes,
                // so a quote or backslash in a value cannot end the literal early. The source cell
                // text is passed as both of the first two arguments.
                lbl5.Attributes.Add("onclick", "javascript:DownloadSource('" + JsString(item.Cells[5].Text) + "', '" + JsString(item.Cells[5].Text) + "', '" + JsString(hostServerName) + "', '" + JsString(hostServerPort) + "', '" + JsString(processFolder) + "', '" + JsString(processName) + "')");
                item.Cells[5].Controls.Add(lbl5);
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[5].Width = Unit.Percentage(10);
                lbl5.InnerText = Resources.Management.lblDownload;
                lbl5.Style.Add(HtmlTextWriterStyle.Color, "blue");
                lbl5.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
            }
            else
            {
                // This branch gives the cell a gray, non-clickable div with no onclick, so a row
                // without source can never start a download.
                lbl5.TagName = "div";
                lbl5.Attributes.Add("id", "versionSource_" + _gridCounter);
                item.Cells[5].Controls.Add(lbl5);
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[5].Width = Unit.Percentage(10);
                lbl5.InnerText = "No Source available";
                lbl5.Style.Add(HtmlTextWriterStyle.Color, "gray");
                lbl5.Style.Add(HtmlTextWriterStyle.Cursor, "arrow");
            }

            //Version ExportUser
            HtmlGenericControl lbl6 = new HtmlGenericControl();
            lbl6.TagName = "div";
            lbl6.Attributes.Add("id", "exportUser_" + _gridCounter);
            item.Cells[6].Controls.Add(lbl6);
            item.Cells[6].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[6].Width = Unit.Percentage(10);
            lbl6.InnerText = item.Cells[6].Text;

            //Default Version Flag
            HtmlGenericControl lbl7 = new HtmlGenericControl();
            lbl7.TagName = "div";
            // The id prefix is "defualt_" as written, and any script that reads this cell must use
            // the same spelling.
            lbl7.Attributes.Add("id", "defualt_" + _gridCounter);
            item.Cells[7].Controls.Add(lbl7);
            item.Cells[7].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[7].Width = Unit.Percentage(8);
            lbl7.InnerText = (item.Cells[7].Text != "&nbsp;") ? item.Cells[7].Text : string.Empty;

            // The increment happens only after all ids for the row are set. This keeps every
            // element of one row on the same suffix and gives the next row the next number.
            _gridCounter++;
        }
    }

    /// <summary>
    /// Convert.ToString turns null into an empty string. JavaScriptStringEncode escapes quotes,
    /// backslashes and control characters but adds no surrounding quotes, so the caller supplies
    /// them.
    /// </summary>
    private static string JsString(object value)
    {
        return HttpUtility.JavaScriptStringEncode(Convert.ToString(value));
    }

    /// <summary>
    /// Request.Form["User"] holds "name;type" and ProcList holds records separated by ";". Index 0
    /// of User is the user or group name and index 1 is its type.
    /// </summary>
    private void SaveUserGroupPermissions()
    {
        Permissions perm = new Permissions();
        string[] saveUserArr = Request.Form["User"].Split(";".ToCharArray());
        string[] processList = Request.Form["ProcList"].Split(";".ToCharArray());
        string userOrGroupName = saveUserArr[0];
        string targetType = saveUserArr[1];
        string processFullName = string.Empty;

        // The loop stops one short of the array length because ProcList is read as ending with
        // ";", which leaves an empty last element. For example,
        // "F\\P☺True☺False☺True☺False☺False;" splits into two items, and only index 0 is
        // processed.
        for (int i = 0; i < processList.Length - 1; i++)
        {
            // Each record is full process name, Admin, Start, View, ViewPart and ServerEvent, in
            // that order. Boolean.Parse accepts "true" or "false" in any case and throws on
            // anything else, including an empty field.
            string[] procDtl = processList[i].Split("☺".ToCharArray());
            processFullName = procDtl[0];
            bool admin = Boolean.Parse(procDtl[1]);
            bool start = Boolean.Parse(procDtl[2]);
            bool view = Boolean.Parse(procDtl[3]);
            bool viewPart = Boolean.Parse(procDtl[4]);
            bool serverEvent = Boolean.Parse(procDtl[5]);

            ProcSetPermissions procPermissions = new ProcSetPermissions();
            procPermissions.Admin = admin;
            procPermissions.Start = start;
            procPermissions.View = view;
            procPermissions.ViewPart = viewPart;
            procPermissions.ServerEvent = serverEvent;
            // A type of "User" in any case fills UserName. Every other value builds a group entry,
            // but the send step below only runs for "User" or "Group".
            if (string.Equals(targetType, "User", StringComparison.InvariantCultureIgnoreCase))
            {
                procPermissions.UserName = userOrGroupName;
                procPermissions.Type = (byte)PermissionType.User;
            }
            else
            {
                procPermissions.GroupName = userOrGroupName;
                procPermissions.Type = (byte)PermissionType.Group;
            }

            // The process name is the text after the last backslash. LastIndexOf returns -1 when
            // there is none, so +1 starts at 0 and keeps the whole string: "Folder\\Proc" gives
            // "Proc", and "Proc" stays "Proc".
            procPermissions.ProcessName = processFullName.Substring(processFullName.LastIndexOf("\\") + 1);
            procPermissions.ProcessFullName = processFullName;
            procPermissions.ProcSetID = GetProcSetId(processFullName, true);
            perm.Add(procPermissions);
        }
        // All records are collected first, and then one API call replaces the permissions for that
        // single user or group. A type that is neither "User" nor "Group" builds the list but
        // sends nothing.
        if (string.Equals(targetType, "User", StringComparison.InvariantCultureIgnoreCase))
        {
            bool returnedValue = API.UpdateUserPermissions(userOrGroupName, perm);
        }
        else if (string.Equals(targetType, "Group", StringComparison.InvariantCultureIgnoreCase))
        {
            API.UpdateGroupPermissions(userOrGroupName, perm);
        }
    }

    private void GetUserGroupPermissions()
    {
        Permissions permissions = null;

        // The value is upper-cased before a case-insensitive compare, so "user", "User" and "USER"
        // all take the user path. Any other value, including a missing one, reads group
        // permissions.
        if (string.Equals(Request.Form["Type"].ToUpper(), "USER", StringComparison.InvariantCultureIgnoreCase))
            permissions = API.GetUserPermissions(Request.Form["User"]);
        else
            permissions = API.GetGroupPermissions(Request.Form["User"]);

        // The table's column order matches the cell indexes that permissionsDataGrid_ItemDataBound
        // reads. Rows are added in the order the API returns them.
        DataTable dtSecurity = GeneratePermissionsDataTable();

        foreach (ProcSetPermissions procSetPermissions in permissions)
        {
            AddPermissionsDatatoDataTable(ref dtSecurity, procSetPermissions.ProcessFullName, procSetPermissions.Admin, procSetPermissions.Start, procSetPermissions.View, procSetPermissions.ViewPart, procSetPermissions.ServerEvent);
        }

        // The table, the row handler, "tbViewDetails" and a 100% width go to GenerateDataSet, and
        // its string result is written as the whole response body.
        string content = GenerateDataSet(dtSecurity, new DataGridItemEventHandler(permissionsDataGrid_ItemDataBound), "tbViewDetails", Unit.Percentage(100));

        Response.Write(content);
    }

    /// <summary>
    /// The five flag columns are typed Boolean, so a bound cell shows "True" or "False", which the
    /// row handler parses back into checkbox states.
    /// </summary>
    private DataTable GeneratePermissionsDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("ProcessName");
        dt.Columns.Add("Admin", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Start", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("View", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("ViewPart", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("ServerEvent", System.Type.GetType("System.Boolean"));

        return dt;
    }

    /// <summary>
    /// Values are set by column position and not by name, so the order of the arguments must match
    /// the column order from GeneratePermissionsDataTable.
    /// </summary>
    private void AddPermissionsDatatoDataTable(ref DataTable dtViewDet, string procName, bool admin, bool start, bool view, bool viewPart, bool serverEvent)
    {
        DataRow dr = dtViewDet.NewRow();
        dr[0] = procName;
        dr[1] = admin;
        dr[2] = start;
        dr[3] = view;
        dr[4] = viewPart;
        dr[5] = serverEvent;
        dtViewDet.Rows.Add(dr);
    }

    private void permissionsDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Cells 0 to 5 map to process name and the five permission flags. The header widths add up
        // to 33 + 5 × 13 = 98 percent.
        int colCount = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrProcessName;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[0].Width = Unit.Percentage(33);

            item.Cells[1].Text = Resources.Management.hdrAdmin;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[1].Width = Unit.Percentage(13);

            item.Cells[2].Text = Resources.Management.hdrStart;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[2].Width = Unit.Percentage(13);

            item.Cells[3].Text = Resources.Management.hdrView;
            item.Cells[3].Font.Bold = false;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[3].Width = Unit.Percentage(13);

            item.Cells[4].Text = Resources.Management.hdrViewPart;
            item.Cells[4].Font.Bold = false;
            item.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[4].Width = Unit.Percentage(13);

            item.Cells[5].Text = Resources.Management.hdrServerEvent;
            item.Cells[5].Font.Bold = false;
            item.Cells[5].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[5].Width = Unit.Percentage(13);
        }
        // Unlike the version and admin grids, this handler sets no row id. Only the div and the
        // checkboxes get counter-suffixed ids such as procName_0, admin_0 and start_0.
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            //Process Full Name
            HtmlGenericControl lbl1 = new HtmlGenericControl();
            lbl1.TagName = "div";
            lbl1.Attributes.Add("id", "procName_" + _gridCounter);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[0].Controls.Add(lbl1);
            lbl1.InnerText = item.Cells[0].Text;

            ////Admin Permission
            HtmlInputCheckBox cb1 = new HtmlInputCheckBox();
            cb1.Attributes.Add("id", "admin_" + _gridCounter);
            item.Cells[1].Controls.Add(cb1);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            // A bound boolean renders as "True" or "False", which Boolean.Parse reads back. A null
            // value renders as "&nbsp;" and would throw here.
            cb1.Checked = Boolean.Parse(item.Cells[1].Text);

            ////Start Permission
            HtmlInputCheckBox cb2 = new HtmlInputCheckBox();
            cb2.Attributes.Add("id", "start_" + _gridCounter);
            item.Cells[2].Controls.Add(cb2);
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            cb2.Checked = Boolean.Parse(item.Cells[2].Text);

            //View Permission
            HtmlInputCheckBox cb3 = new HtmlInputCheckBox();
            cb3.Attributes.Add("id", "view_" + _gridCounter);
            item.Cells[3].Controls.Add(cb3);
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            cb3.Checked = Boolean.Parse(item.Cells[3].Text);

            //ViewPart Permission
            HtmlInputCheckBox cb4 = new HtmlInputCheckBox();
            cb4.Attributes.Add("id", "viewPart_" + _gridCounter);
            item.Cells[4].Controls.Add(cb4);
            item.Cells[4].HorizontalAlign = HorizontalAlign.Center;
            cb4.Checked = Boolean.Parse(item.Cells[4].Text);

            //ServerEvent Permission
            HtmlInputCheckBox cb5 = new HtmlInputCheckBox();
            cb5.Attributes.Add("id", "serverEvent_" + _gridCounter);
            item.Cells[5].Controls.Add(cb5);
            item.Cells[5].HorizontalAlign = HorizontalAlign.Center;
            cb5.Checked = Boolean.Parse(item.Cells[5].Text);

            _gridCounter++;
        }
    }

    /// <summary>
    /// Save the provided groups permissions
    /// </summary>
    /// <param name="groups">string array of groups</param>
    /// <param name="processName">Process Name</param>
    /// <param name="processFolder">Process Folder</param>
    private Permissions SaveGroupPermissions(string[] groups, string processName, string processFolder)
    {
        // Each group entry is "name☺admin☺start☺view☺viewPart☺serverEvent☺kind". Field 6 must
        // exist in every entry, because it is read before the kind filter applies.
        string domain = Request.Form["Domain"];
        Permissions perm = new Permissions();

        for (int i = 0; i < groups.Length; i++)
        {
            string[] usersList = groups[i].Split("☺".ToCharArray());
            // Only entries whose kind lower-cases to "group" are kept. The same posted array can
            // therefore be passed to the user, group and role builders, and each one takes only
            // its own kind.
            if (string.Equals(usersList[6].ToLower(), "group"))
            {
                // The text up to the first colon, plus the colon, is stored in the SecurityLabel
                // field, so the last label stays on the page object after the call. Replace
                // removes every copy before one copy is added back: "A:A:x" gives the label "A:",
                // the name "x" and the group name "A:x", while "L:Dom\\G" comes back unchanged.
                if (usersList[0].Contains(":"))
                {
                    SecurityLabel = usersList[0].Split(":".ToCharArray())[0].ToString() + ":";
                    if (usersList[0].Contains(SecurityLabel))
                    {
                        usersList[0] = usersList[0].Replace(SecurityLabel, "");
                    }
                }
                else
                    SecurityLabel = string.Empty;

                string groupName = SecurityLabel + usersList[0];
                string admin = usersList[1];
                string start = usersList[2];
                string view = usersList[3];
                string viewPart = usersList[4];
                string serverEvent = usersList[5];

                ProcSetPermissions procPermissions = new ProcSetPermissions();
                procPermissions.Admin = Boolean.Parse(admin);
                procPermissions.Start = Boolean.Parse(start);
                procPermissions.View = Boolean.Parse(view);
                procPermissions.ViewPart = Boolean.Parse(viewPart);
                procPermissions.ServerEvent = Boolean.Parse(serverEvent);
                procPermissions.GroupName = groupName;
                procPermissions.ProcessName = processName;
                // The full name is always built from the method's arguments, so every entry here
                // points to the same process, whatever the posted string holds.
                procPermissions.ProcessFullName = string.Format("{0}\\{1}", processFolder, processName);
                perm.Add(procPermissions);
            }
        }
        // The method only builds and returns the collection. No API call is made here.
        return perm;
    }

    /// <summary>
    /// Save the provided users permissions
    /// </summary>
    /// <param name="users">string array of users</param>
    /// <param name="processName">Process Name</param>
    /// <param name="processFolder">Process Folder</param>
    private Permissions SaveUserPermissions(string[] users, string processName, string processFolder)
    {
        string domain = Request.Form["Domain"];
        Permissions perm = new Permissions();

        for (int i = 0; i < users.Length; i++)
        {
            string[] usersList = users[i].Split("☺".ToCharArray());
            // This works like the group builder, but it keeps entries of kind "user" and fills
            // UserName. A name without a colon clears SecurityLabel, so the user name is used as
            // posted.
            if (string.Equals(usersList[6].ToLower(), "user"))
            {
                string username = string.Empty;

                if (string.Equals(usersList[6].ToLower(), "user"))
                {
                    if (usersList[0].Contains(":"))
                    {
                        SecurityLabel = usersList[0].Split(":".ToCharArray())[0].ToString() + ":";
                        // The presence check ignores case, but the Replace that follows does not.
                        // Because the label was cut from the same string, its case still matches.
                        if (usersList[0].ToUpper().Contains(SecurityLabel.ToUpper()))
                        {
                            usersList[0] = usersList[0].Replace(SecurityLabel, "");
                        }
                    }
                    else
                        SecurityLabel = string.Empty;

                    username = SecurityLabel + usersList[0];
                }
                else
                {
                    username = usersList[0];
                }
                string admin = usersList[1];
                string start = usersList[2];
                string view = usersList[3];
                string viewPart = usersList[4];
                string serverEvent = usersList[5];

                ProcSetPermissions procPermissions = new ProcSetPermissions();
                procPermissions.Admin = Boolean.Parse(admin);
                procPermissions.Start = Boolean.Parse(start);
                procPermissions.View = Boolean.Parse(view);
                procPermissions.ViewPart = Boolean.Parse(viewPart);
                procPermissions.ServerEvent = Boolean.Parse(serverEvent);
                procPermissions.UserName = username;
                procPermissions.ProcessName = processName;
                procPermissions.ProcessFullName = string.Format("{0}\\{1}", processFolder, processName);
                perm.Add(procPermissions);
            }
        }
        return perm;
    }

    /// <summary>
    /// Save the provided roles permissions
    /// </summary>
    /// <param name="users">string array of roles</param>
    /// <param name="processName">Process Name</param>
    /// <param name="processFolder">Process Folder</param>
    private Permissions SaveRolePermissions(string[] users, string processName, string processFolder)
    {
        Permissions perm = new Permissions();

        for (int i = 0; i < users.Length; i++)
        {
            string[] usersList = users[i].Split("☺".ToCharArray());
            // Role entries keep field 0 as posted, with no colon label handling, and go into
            // RoleName.
            if (string.Equals(usersList[6].ToLower(), "role"))
            {
                string rolename = usersList[0];
                string admin = usersList[1];
                string start = usersList[2];
                string view = usersList[3];
                string viewPart = usersList[4];
                string serverEvent = usersList[5];

                ProcSetPermissions procPermissions = new ProcSetPermissions();
                procPermissions.Admin = Boolean.Parse(admin);
                procPermissions.Start = Boolean.Parse(start);
                procPermissions.View = Boolean.Parse(view);
                procPermissions.ViewPart = Boolean.Parse(viewPart);
                procPermissions.ServerEvent = Boolean.Parse(serverEvent);
                procPermissions.RoleName = rolename;
                procPermissions.ProcessName = processName;
                procPermissions.ProcessFullName = string.Format("{0}\\{1}", processFolder, processName);
                perm.Add(procPermissions);
            }
        }
        return perm;
    }

    /// <summary>
    /// There are four columns: user name, then the Admin, Export and CanImpersonate flags. The
    /// admin row handler reads the cells by these positions.
    /// </summary>
    private DataTable GenerateAdminPermissionsDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("UserName");
        dt.Columns.Add("Admin", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Export", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("CanImpersonate", System.Type.GetType("System.Boolean"));
        return dt;
    }

    /// <summary>
    /// Values are written by position, so the parameter order has to follow
    /// GenerateAdminPermissionsDataTable.
    /// </summary>
    private void AddAdminPermissionsToDataTable(ref DataTable dtSec, string userName, bool admin, bool export, bool canImpersonate)
    {
        DataRow dr = dtSec.NewRow();
        dr[0] = userName;
        dr[1] = admin;
        dr[2] = export;
        dr[3] = canImpersonate;
        dtSec.Rows.Add(dr);
    }

    private void adminpermissionsDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // The column widths are 40 percent for the name and 20 percent for each of the three
        // flags, for 100 percent in all. The rows get ids like row_n, userName_n, chkAdmin_n,
        // chkExport_n and chkImpersonate_n.
        int colCount = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserName;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[1].Text = Resources.Management.hdrAdmin;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[2].Text = Resources.Management.hdrExport;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[3].Text = Resources.Management.hdrCanImpersonate;
            item.Cells[3].Font.Bold = false;
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
        }
        if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
        {
            item.ID = "row_" + _gridCounter;
            HtmlGenericControl lbl1 = new HtmlGenericControl();
            lbl1.TagName = "div";
            lbl1.Attributes.Add("id", "userName_" + _gridCounter);
            item.Cells[0].Controls.Add(lbl1);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[0].Width = Unit.Percentage(40);
            lbl1.InnerText = item.Cells[0].Text;

            //Admin Status
            HtmlInputCheckBox cb1 = new HtmlInputCheckBox();
            cb1.Attributes.Add("id", "chkAdmin_" + _gridCounter);
            item.Cells[1].Controls.Add(cb1);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[1].Width = Unit.Percentage(20);
            cb1.Checked = Boolean.Parse(item.Cells[1].Text);

            //Export
            HtmlInputCheckBox cb2 = new HtmlInputCheckBox();
            cb2.Attributes.Add("id", "chkExport_" + _gridCounter);
            item.Cells[2].Controls.Add(cb2);
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[2].Width = Unit.Percentage(20);
            cb2.Checked = Boolean.Parse(item.Cells[2].Text);

            //Can Impersonate
            HtmlInputCheckBox cb3 = new HtmlInputCheckBox();
            cb3.Attributes.Add("id", "chkImpersonate_" + _gridCounter);
            item.Cells[3].Controls.Add(cb3);
            item.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[3].Width = Unit.Percentage(20);
            cb3.Checked = Boolean.Parse(item.Cells[3].Text);

            _gridCounter++;
        }
    }

    private void SaveAdminPermissions()
    {
        bool isNewUser = false;
        AdminPermissions adPerms = null;
        // UsersList is URL-decoded and then split on ";". Unlike the ProcList loop, every element
        // is processed here, so each one must have at least four "☺" fields.
        string usersList = urlDecode(Request.Form["UsersList"].ToString());
        string[] users = usersList.Split(";".ToCharArray());

        DataTable dt = SecurityAccess.GenerateSecurityItemsDataTable();

        // The connection is opened once for both the read and the write. The using block disposes
        // it after UpdateAdminUsers returns.
        using (WorkflowManagement api = new WorkflowManagement(hostServerName, hostServerPort))
        {
            // The current admin set is read first so the posted rows are merged into it. A null
            // result becomes an empty collection, so the indexer lookup and Add below still work.
            adPerms = api.GetAdminPermissions();
            if (adPerms == null)
            {
                adPerms = new AdminPermissions();
            }

            for (int i = 0; i < users.Length; i++)
            {
                // The literal word "ampersand" is turned back into "&" before the fields are
                // split. This also changes any name that really contains that word.
                users[i] = users[i].Replace("ampersand", "&");
                string[] user = users[i].Split("☺".ToCharArray());
                AdminPermission ap = null;
                // The lookup is by user name. A hit updates that entry in place, and a miss
                // creates a new AdminPermission and adds it. Admins that are not in the posted
                // list stay in the collection unchanged, so nothing is removed here.
                ap = adPerms[user[0]];
                if (ap != null)
                {
                    isNewUser = false;
                }
                else
                {
                    isNewUser = true;
                }

                if (!isNewUser)
                {
                    if (adPerms.Count > 0)
                    {
                        if (ap != null)
                        {
                            ap.UserName = user[0];
                            ap.Admin = Boolean.Parse(user[1]);
                            ap.Export = Boolean.Parse(user[2]);
                            ap.CanImpersonate = Boolean.Parse(user[3]);
                        }
                    }
                }
                else
                {
                    ap = new AdminPermission();
                    ap.UserName = user[0];
                    ap.Admin = Boolean.Parse(user[1]);
                    ap.Export = Boolean.Parse(user[2]);
                    ap.CanImpersonate = Boolean.Parse(user[3]);
                    adPerms.Add(ap);
                }
            }
            // The whole merged collection is sent in one call, existing entries included.
            api.UpdateAdminUsers(adPerms);
        }

        // After the save, the response holds the list from GetFilterList for the criteria that
        // SetQueryGrid returns, not a rendering of the admin grid.
        CriteriaFilter cf = TopQueryBuilder.SetQueryGrid();
        int count = 0;
        string content = GetFilterList(cf, out count);

        Response.Write(content);
    }
}
