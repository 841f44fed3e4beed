/*
 * Serves AJAX posts for an out-of-office management screen and returns HTML fragments or delimited
 * status strings, never a full page. Page_Load reads the workflow host and port from the form,
 * then acts on the posted Type: list administrators, list users with their out-of-office state, or
 * save changed states. Listing builds a DataTable and binds it to a DataGrid created in code.
 * dataGrid_ItemDataBound then swaps cell text for checkboxes, hidden inputs and row ids, and the
 * rendered markup is written out. Saving checks each user's first out-of-office share for
 * destinations and a valid date range before setting the status. All calls share the lazily
 * created API connection, which Page_Load disposes at the end of the request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Sql;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Workflow.Management;

using System.DirectoryServices;
using System.Security.Principal;
using System.IO;

using SourceCode.Management;
using SourceCode.Framework;
using System.Text;
using SourceCode.Workflow.Client;
using SourceCode.SmartObjects.Management;
using BOL = SourceCode.WorkSpace.Web.BOL;

public partial class Management_Plugins_OutOfOffice_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Numbers the decorated data rows, and every element id of one row (row_, chkOOOvalue_,
    /// userName_, isNew_) ends with the same value; it starts at zero on each request because a new
    /// page object handles each request.
    /// </summary>
    protected int _gridCounter = 0; //track rows

    #region Class Variables
    string _domain = string.Empty;
    private string _hostServerName = string.Empty;
    private string _hostServerPort = string.Empty;
    string _connectionString = string.Empty;
    string _searchFilter = string.Empty;
    string _user = string.Empty;
    string _group = string.Empty;
    string _serverName = string.Empty;
    string _serverPort = string.Empty;

    /// <summary>
    /// Workflow management connection shared by every call within one request; the API getter
    /// creates it on demand, and Page_Load's finally block disposes and clears it.
    /// </summary>
    private BOL.WorkflowManagement _api;

    #endregion
    #region responses
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only posted requests with form fields are handled; a request without them gets nothing
        // from this method.
        if (Request.Form.Count > 0)
        {
            // Any exception that escapes a handler is swallowed, so the caller gets only what was
            // written before it; GetUsers and SaveUsers catch their own errors and write a message
            // instead.
            try
            {
                // Host and port must be set before the first API access, because the API getter
                // passes them to the WorkflowManagement constructor.
                HostServerName = Request.Form["HostServerName"];
                HostServerPort = Request.Form["HostServerPort"];

                // A missing or unknown Type matches no branch, and nothing is written.
                if (Request.Form["Type"] == "GetAdministrators")
                {
                    GetAdministrators();
                }
                else if (Request.Form["Type"] == "GetUsers")
                {
                    GetUsers();
                }
                else if (Request.Form["Type"] == "SaveUsers")
                {
                    SaveUsers();

                }
            }
            catch
            {
            }
            finally
            {
                // Runs after failures too, so the connection opened during the request is
                // released; clearing _api makes any later API access build a fresh one.
                if (_api != null)
                {
                    if (_api.Connection != null)
                    {
                        _api.Connection.Dispose();
                    }

                    _api = null;
                }
            }
        }
    }
    #endregion

    #region "private properties"

    /// <summary>
    /// Returns a usable connection: a new one is built on first use or when the previous object has
    /// no Connection, and an existing one that is not connected is reopened.
    /// </summary>
    private BOL.WorkflowManagement API
    {
        get
        {
            if (_api == null)
            {
                _api = new BOL.WorkflowManagement(HostServerName, HostServerPort);
            }
            else if (_api.Connection == null)
            {
                _api = new BOL.WorkflowManagement(HostServerName, HostServerPort);
            }
            else if (!_api.Connection.IsConnected)
            {
                _api.Open();
            }

            return _api;
        }
    }

    public string Domain
    {
        get
        {
            return _domain;
        }
        set
        {
            _domain = value;
        }
    }

    public string HostServerPort
    {
        get { return this._hostServerPort; }
        set { this._hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return this._hostServerName; }
        set { this._hostServerName = value; }
    }

    public string ConnectionString
    {
        get
        {
            return _connectionString;
        }
        set
        {
            _connectionString = value;
        }
    }

    public string SearchFilter
    {
        get
        {
            return _searchFilter;
        }
        set
        {
            _searchFilter = value;
        }
    }

    public string User
    {
        get
        {
            return _user;
        }
        set
        {
            _user = value;
        }
    }

    public string Group
    {
        get
        {
            return _group;
        }
        set
        {
            _group = value;
        }
    }

    public string ServerName
    {
        get
        {
            return _serverName;
        }
        set
        {
            _serverName = value;
        }
    }

    public string ServerPort
    {
        get
        {
            return _serverPort;
        }
        set
        {
            _serverPort = value;
        }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Casts the request user's identity to WindowsIdentity, which succeeds only under Windows
    /// authentication and otherwise throws InvalidCastException, then starts impersonating it; the
    /// caller must Undo or dispose the returned context to revert.
    /// </summary>
    private WindowsImpersonationContext Impersonate()
    {
        IIdentity id = HttpContext.Current.User.Identity;
        WindowsIdentity wid;
        wid = (System.Security.Principal.WindowsIdentity)id;

        return wid.Impersonate();
    }

    /// <summary>
    /// Tells whether the user's out-of-office sharing can route work. Only the first returned share
    /// is inspected, and it counts if any of its work types has at least one destination; no share,
    /// no work types or only empty destination lists all give false.
    /// </summary>
    private bool hasDestinationUsers(string userName)
    {
        string bname = userName;

        try
        {
            SourceCode.Workflow.Management.OOF.Users oofUser = API.GetUsers(ShareType.OOF);
            WorklistShares sharings = API.GetCurrentSharingSettings(userName, ShareType.OOF);
            if (sharings.Count > 0)
            {
                WorklistShare sharing = sharings[0];

                if (sharing.WorkTypes.Count > 0)
                {
                    foreach (WorkType workType in sharing.WorkTypes)
                    {
                        if (workType.Destinations.Count > 0)
                            return true;
                    }
                }
                // there are no destinations, cannot activate out of office
                return false;
            }
            else
            {
                // there are no destinations, cannot activate out of office
                return false;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    #endregion
    #region Private Methods
    /// <summary>
    /// The administrators table has only a Name column and no rows are added here, so the written
    /// grid has no data rows; with a single column the row handler returns at once.
    /// </summary>
    private void GetAdministrators()
    {
        DataTable dtAdministrators = GenerateAdministratorsTable();
        string returnedObject = GenerateDataSet(dtAdministrators, new DataGridItemEventHandler(dataGrid_ItemDataBound), "tbViewDetails", Unit.Percentage(100));
        Response.Write(returnedObject);
    }

    private void GetUsers()
    {
        DataTable dtUsers = GenerateUsersTable();
        bool exist = false;
        string returnedObject = "";

        try
        {
            SourceCode.Workflow.Management.OOF.Users activeUsers = API.GetUsers(ShareType.OOF);
            if (Request.Form["UserList"] != null)
            {
                // UserList is a ';'-separated list expected to end with ';'. The loop stops before
                // the last element, so "a;b;" yields a and b and drops the empty tail, while a
                // list without the trailing ';' loses its last name.
                string[] usersSelected = Request.Form["UserList"].Split(";".ToCharArray());
                for (int i = 0; i < usersSelected.Length - 1; i++)
                {
                    // A selected user already in the out-of-office list is skipped so it is not
                    // listed twice; every other selected user is added unchecked and marked new.
                    exist = false;
                    foreach (SourceCode.Workflow.Management.OOF.User em in activeUsers)
                    {
                        if (em.FQN == usersSelected[i].ToString())
                            exist = true;
                    }
                    if (!exist)
                    {
                        InsertUserIntoTable(ref dtUsers, usersSelected[i].ToString(), false, true);
                    }

                }
            }

            // Every user the server returns is added, checked when the status is OOF; newly
            // selected users were inserted into the table before these.
            foreach (SourceCode.Workflow.Management.OOF.User em in activeUsers)
            {
                bool oooActive = false;
                if (em.Status == UserStatuses.OOF)
                    oooActive = true;
                InsertUserIntoTable(ref dtUsers, em.FQN, oooActive, false);

            }

            returnedObject = GenerateDataSet(dtUsers, new DataGridItemEventHandler(dataGrid_ItemDataBound), "tbViewDetails", Unit.Percentage(100));
            Response.Write(returnedObject);
        }
        catch (Exception ex)
        {

            Label messageLabel = new Label();
            messageLabel.Font.Bold = true;
            messageLabel.CssClass = "ms-error";
            // Turns the literal two-character sequence backslash-n in the message into line
            // breaks; the error comes back as a bold ms-error label rendered to markup, in place
            // of the grid.
            messageLabel.Text = ex.Message.ToString().Replace("\\n", "<br>") + "<br>";
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            StringWriter strWriter = new StringWriter(buffer);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
            messageLabel.RenderControl(htmlWriter);
            htmlWriter.Flush();
            Response.Write(buffer.ToString());

        }

    }

    /// <summary>
    /// Joins a fixed marker and the three fields with ~|~, e.g. ("Error", "Out of Office", "x")
    /// gives [pageexceptionthrown]~|~Error~|~Out of Office~|~x.
    /// </summary>
    private string packException(string exTitle, string exType, string exMessage)
    {
        string rObject = "";

        rObject = "[pageexceptionthrown]";
        rObject = rObject + "~|~" + exTitle;
        rObject = rObject + "~|~" + exType;
        rObject = rObject + "~|~" + exMessage;

        return rObject;
    }

    /// <summary>
    /// Applies posted status changes one user at a time, so users handled before a failure keep
    /// their new status even when the catch writes an error.
    /// </summary>
    private void SaveUsers()
    {
        if (Request.Form["ChangedUsers"] != null)
        {
            try
            {
                SourceCode.Workflow.Management.OOF.Users oofUser = new SourceCode.Workflow.Management.OOF.Users();


                // Entries are separated by '^' and each is name☺flag; as in GetUsers the final
                // element is skipped, so the list must end with '^'. For example,
                // "A☺true^B☺false^" sets A to OOF if the checks pass and sets B to Available.
                string[] changedUsers = Request.Form["ChangedUsers"].Split(new char[] { '^' });
                string errorUsers = "";
                string errorDates = "";
                string errorSave = "";

                for (int i = 0; i < changedUsers.Length - 1; i++)
                {
                    bool destinationsFound = true;
                    string userName = changedUsers[i].Split(new char[] { '☺' })[0];
                    // An entry without '☺' makes index 1 throw, which ends the whole save through
                    // the catch below.
                    string isActive = changedUsers[i].Split(new char[] { '☺' })[1];
                    // The flag is compared case-insensitively; any value other than TRUE means
                    // Available and skips both checks.
                    if (isActive.ToUpper() == "TRUE")
                    {
                        //we need to check if they have destination users for the work type before turning OOO on
                        if (!hasDestinationUsers(userName))
                        {
                            errorUsers = errorUsers + HttpUtility.HtmlEncode(userName) + "<br>";
                            destinationsFound = false;
                        }
                    }
                    UserStatuses uStatus = UserStatuses.Available;
                    if (isActive.ToUpper() == "TRUE")
                    {
                        uStatus = UserStatuses.OOF;

                        // With no share the date check is skipped; hasDestinationUsers has already
                        // rejected such a user.
                        WorklistShares sharings = API.GetCurrentSharingSettings(userName, ShareType.OOF);
                        if (sharings.Count > 0)
                        {
                                // Unset dates are DateTime.MinValue. The share passes if both
                                // dates are set, start is not after end and end has not passed.
                                // Failing that, it still passes when no end is set, or when only
                                // the start is missing and the end is now or later. So start unset
                                // with end tomorrow passes, while both set with end yesterday is
                                // rejected.
                                if (sharings[0].StartDate != DateTime.MinValue && sharings[0].EndDate != DateTime.MinValue && sharings[0].StartDate <= sharings[0].EndDate && sharings[0].EndDate >= DateTime.Now)
                                {
                            }
                            else
                            {
                                if (sharings[0].EndDate == DateTime.MinValue || (sharings[0].StartDate == DateTime.MinValue && sharings[0].EndDate >= DateTime.Now))
                                {
                                }
                                else
                                {
                                    errorDates = errorDates + HttpUtility.HtmlEncode(userName) + "<br>";
                                    destinationsFound = false;
                                }
                            }
                        }
                    }

                    // A user who fails either check keeps the current status. Such names go into
                    // errorSave joined by '☺' without HTML encoding, while errorUsers and
                    // errorDates hold encoded names for display.
                    if (destinationsFound)
                        API.SetUserStatus(userName, uStatus);
                    else
                        errorSave = errorSave + userName + "☺";
                }

                // The response is either the success resource text or WARNING:~|~message~|~failed
                // names, where the message lists no-destination users and bad-date users under
                // their own headings.
                if ((errorUsers == "") && (errorDates == ""))
                {
                    Response.Write(GetGlobalResourceObject("Management", "ResultOOOSaveStatusSuccess"));
                }
                else
                {
                    string msg = "WARNING:~|~" + GetGlobalResourceObject("Management", "ErrorOOOOnSave");
                    if (errorUsers != "")
                        msg = msg + "<br>" + GetGlobalResourceObject("Management", "ErrorOOONoDestinationUsersOnSave") + "<br>" + errorUsers;

                    if (errorDates != "")
                        msg = msg + "<br>" + GetGlobalResourceObject("Management", "ErrorOOOIncorrectDateOnSave") + "<br>" + errorDates;

                    msg = msg + "~|~" + errorSave;

                    Response.Write(msg);

                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed entry or a connection error, is returned in the
                // packException format.
                Response.Write(packException("Error", "Out of Office", ex.Message.ToString()));
            }
        }
    }




    private DataTable GenerateAdministratorsTable()
    {
        DataTable dtAdministrators = new DataTable();
        dtAdministrators.Columns.Add("Name");
        return dtAdministrators;
    }

    /// <summary>
    /// dataGrid_ItemDataBound relies on this column order: 0 a selection flag always set false, 1
    /// the name, 2 the out-of-office flag, 3 the is-new flag. The two columns added with empty
    /// names get default names from DataTable.
    /// </summary>
    private DataTable GenerateUsersTable()
    {
        DataTable dtUsers = new DataTable();
        dtUsers.Columns.Add("", typeof(bool));
        dtUsers.Columns.Add("Name");
        dtUsers.Columns.Add("OutOfOffice", typeof(bool));
        dtUsers.Columns.Add("", typeof(bool));

        return dtUsers;
    }

    private void InsertAdministratorIntoTable(ref DataTable dtAdministratorsTable, string name)
    {
        DataRow myRow = dtAdministratorsTable.NewRow();
        myRow[0] = name;
        dtAdministratorsTable.Rows.Add(myRow);
    }

    /// <summary>
    /// Values are set by position, so they must follow the column order built in
    /// GenerateUsersTable.
    /// </summary>
    private void InsertUserIntoTable(ref DataTable dtUsersTable, string name, bool OOO, bool isNew)
    {
        DataRow myRow = dtUsersTable.NewRow();
        myRow[0] = false;
        myRow[1] = name;
        myRow[2] = OOO;
        myRow[3] = isNew;
        dtUsersTable.Rows.Add(myRow);
    }

    /// <summary>
    /// Renders a table as an auto-column DataGrid and returns the HTML as a string; nothing is
    /// written to the response here.
    /// </summary>
    private string GenerateDataSet(DataTable dtTable, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet myDataSet = new DataSet();
        DataGrid viewDetails = new DataGrid();

        // The table has no name, so the DataSet names it Table1, and the Table1 lookups below
        // depend on that.
        myDataSet.Tables.Add(dtTable);

        // Wired before DataBind so the handler runs for every header and data row created during
        // binding.
        viewDetails.ItemDataBound += new DataGridItemEventHandler(dataGrid_ItemDataBound);

        // Set DataGrid properties
        viewDetails.AutoGenerateColumns = true;
        viewDetails.ShowFooter = false;
        viewDetails.HeaderStyle.CssClass = "ms-vh2";
        viewDetails.HeaderStyle.BorderWidth = Unit.Pixel(0);
        viewDetails.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        viewDetails.HeaderStyle.BorderStyle = BorderStyle.None;
        viewDetails.PagerStyle.Visible = false;
        viewDetails.ItemStyle.CssClass = "normalItem";
        viewDetails.CellPadding = 0;
        viewDetails.CellSpacing = 0;
        viewDetails.ID = id;
        viewDetails.GridLines = GridLines.None;



        // An empty Unit falls back to full width; both callers pass 100%.
        if (width.IsEmpty)
        {
            viewDetails.Width = Unit.Percentage(100.0);
        }
        else
        {
            viewDetails.Width = width;
        }

        myDataSet.Tables["Table1"].DefaultView.Sort = String.Format("{0} {1}", "Name", "ASC");
        viewDetails.DataSource = myDataSet.Tables["Table1"].DefaultView;
        viewDetails.DataSource = myDataSet;
        // With AutoGenerateColumns, binding creates one column per table column, so the table's
        // column count decides whether the row handler decorates anything.
        viewDetails.DataBind();
        viewDetails.ItemStyle.Wrap = true;

        StringWriter sw = new StringWriter();
        HtmlTextWriter textWriter = new HtmlTextWriter(sw);
        // Renders to an in-memory writer so the markup can be returned as a string.
        viewDetails.RenderControl(textWriter);

        string returnedObject = sw.ToString();

        return returnedObject;


    }

    /// <summary>
    /// Decorates each grid row as it is bound; grids with fewer than four columns, such as the
    /// administrators grid, are left unchanged.
    /// </summary>
    private void dataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
        int i = e.Item.Cells.Count;
        if (i < 4)
            return;

        DataGridItem item;

        item = e.Item;

        // Header cells get resource captions, and the two flag columns are blanked and narrowed to
        // 1px.
        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = "";
            item.Cells[0].Width = Unit.Pixel(1);
            item.Cells[1].Text = Resources.Management.hdrUser;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[2].Text = Resources.Management.hdrOutOfOffice;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            item.Cells[2].Width = Unit.Pixel(211);
            item.Cells[3].Text = "";
            item.Cells[3].Width = Unit.Pixel(1);
        }

        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem ||
            e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The ids and click handler use the counter before it is incremented at the end of
            // this branch, so all ids of a row end with the same number.
            e.Item.Attributes.Add("id", "row_" + _gridCounter);
            e.Item.Attributes.Add("onmouseover", "javascript:colourSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:restoreSelectedPluginx(this);");
            e.Item.Attributes.Add("onclick", "javascript:selectRow(" + _gridCounter + ");");

            // A '$' in the first cell marks a totals row, which gets no controls and does not
            // advance the counter.
            if (!item.Cells[0].Text.Contains("$"))
            {

                //Name
                HtmlGenericControl userName = new HtmlGenericControl();
                // The bound name may hold '|'-separated parts, and the first is shown. With three
                // or more parts, the second is the contact name for a presence icon: A|B|C shows A
                // with B's icon, and A|B shows A with no icon.
                string name = item.Cells[1].Text.Split("|".ToCharArray())[0];
                string cname = "";
                string presenceIcon = "";

                //Out of office
                HtmlInputCheckBox oooOn = new HtmlInputCheckBox();
                oooOn.Attributes.Add("id", "chkOOOvalue_" + _gridCounter);
                item.Cells[2].Controls.Add(oooOn);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
                item.Cells[2].Width = Unit.Pixel(51);
                // The cell text is the bound bool, True or False, and Boolean.Parse throws on
                // anything else; once controls are added, the cell renders them rather than this
                // text.
                oooOn.Checked = Boolean.Parse(item.Cells[2].Text);

                //Old Out of office
                HtmlInputHidden oldOooActive = new HtmlInputHidden();
                oldOooActive.Attributes.Add("id", "chkOldOOOvalue_" + _gridCounter);
                // A hidden copy of the bound value sits beside the editable checkbox, so the
                // loaded state stays available after the checkbox changes.
                oldOooActive.Value = item.Cells[2].Text;
                item.Cells[2].Controls.Add(oldOooActive);

                // Clears the always-false selection flag so the first column renders empty.
                item.Cells[0].Text = "";

                if (item.Cells[1].Text.Split("|".ToCharArray()).Length > 2)
                {
                    cname = item.Cells[1].Text.Split("|".ToCharArray())[1];
                    presenceIcon = IMContact.GeneratePresenceIcon(cname, "../../../../Images/imimages");

                }

                userName.TagName = "div";
                userName.Attributes.Add("id", "userName_" + _gridCounter);
                userName.Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
                userName.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
                userName.Style.Add(HtmlTextWriterStyle.Width, "451px");
                item.Cells[1].Controls.Add(userName);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Wrap = true;
                item.Cells[1].Style.Add(HtmlTextWriterStyle.TextOverflow, "ellipsis");
                item.Cells[1].Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
                item.Cells[1].Style.Add(HtmlTextWriterStyle.Width, "451px");
                // The presence icon markup goes in as HTML, while the name is HTML-encoded.
                userName.InnerHtml = presenceIcon;
                userName.InnerHtml = userName.InnerHtml + HttpUtility.HtmlEncode(name);

                //Added new user info
                string isNew = item.Cells[3].Text;
                // New rows, selected but not yet in the out-of-office list, get a grey background
                // across all four cells.
                if (isNew == "True")
                {
                    item.Cells[0].Style.Add(HtmlTextWriterStyle.BackgroundColor, "#eeeeee");
                    item.Cells[1].Style.Add(HtmlTextWriterStyle.BackgroundColor, "#eeeeee");
                    item.Cells[2].Style.Add(HtmlTextWriterStyle.BackgroundColor, "#eeeeee");
                    item.Cells[3].Style.Add(HtmlTextWriterStyle.BackgroundColor, "#eeeeee");
                }

                // Replaces the flag text with a hidden input that holds True or False under id
                // isNew_N, where N is this row's counter.
                item.Cells[3].Text = "<input style=\"width:1px;\" type=\"hidden\" value=\"" + isNew + "\"  id=\"isNew_" + _gridCounter + "\"/>";
                _gridCounter++;
            }
            else
            {
                //totals row
            }
        }
    }
    #endregion

}
