/*
 * Shows a grid of SmartBox system actions with one checkbox column per action, for the server
 * rather than for a particular user. Page_Load unpacks the serialized xdata parameter into server,
 * port, connection string and domain, and fills a two-button toolbar. GetSmartBoxSysActionData
 * then opens a SmartBoxManager connection, fetches the system actions into _actions and binds the
 * grid. The _actions dictionary drives the columns, header text and checkboxes made in
 * dataGrid_ItemDataBound, and _gridCounter numbers the data rows for element IDs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.SmartObjects.Services.SmartBox.Management;
public class Management_Plugins_SmartBox_Pages_SBSysActions : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblHeader;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    protected DataGrid dgActions;
    /// <summary>
    /// Zero-based index of the next data row, used in the userName_ and chk_ element IDs. It is
    /// incremented once per bound data row.
    /// </summary>
    protected long _gridCounter = 0;
    /// <summary>
    /// Maps each system action key to its display name. The names become column names and header
    /// text in enumeration order.
    /// </summary>
    protected Dictionary<string, string> _actions;
    private string _hostServerName;
    private string _hostServerPort;
    private string _connString;
    private string _uid;
    private string _displayName;
    private string _columnCount;
    private string _actionType;
    private string _domain;
    #region "Public Properties"

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string ActionType
    {
        get { return _actionType; }
        set { _actionType = value; }
    }

    public string ColumnCount
    {
        get { return _columnCount; }
        set { _columnCount = value; }
    }

    public string DisplayName
    {
        get { return _displayName; }
        set { _displayName = value; }
    }

    public string UID
    {
        get { return _uid; }
        set { _uid = value; }
    }

    public string ConnString
    {
        get { return _connString; }
        set { _connString = value; }
    }

    /// <summary>
    /// Doubles each backslash for use inside a JavaScript string literal, so a\b becomes a\\b. It
    /// throws if ConnString was never set.
    /// </summary>
    public string ConnStringJS
    {
        get { return this._connString.Replace(@"\", @"\\"); }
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

    /// <summary>
    /// Puts a semicolon after every key, so keys A and B give "A;B;", and null gives an empty
    /// string. It enumerates the same dictionary as ActionValues, so positions match.
    /// </summary>
    public string ActionKeys
    {
        get
        {
            if (this._actions != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in _actions)
                {
                    sb.Append(kvp.Key + ";");
                }
                return sb.ToString();
            }
            else
                return string.Empty;
        }
    }

    public string ActionValues
    {
        get
        {
            if (this._actions != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in _actions)
                {
                    sb.Append(kvp.Value + ";");
                }
                return sb.ToString();
            }
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// Lazily creates an empty dictionary so enumeration in the grid code never meets null unless
    /// null was assigned.
    /// </summary>
    public Dictionary<string, string> Actions
    {
        get
        {
            if (this._actions == null)
            {
                _actions = new Dictionary<string, string>();
            }
            return _actions;
        }
        set
        {
            _actions = value;
        }
    }
    #endregion
    #region "Event Handlers"

    protected void Page_Load(object sender, EventArgs e)
    {
        // This page reads ServerName and ServerPort rather than the HostServer keys. Any key
        // missing from xdata throws KeyNotFoundException.
        Dictionary<string, string> deSerializedParams = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        HostServerName = deSerializedParams["ServerName"];
        HostServerPort = deSerializedParams["ServerPort"];
        ConnString = deSerializedParams["ConnString"];
        Domain = deSerializedParams["Domain"];

        // The breadcrumb is HTML-encoded as a whole before being shown.
        lblHeader.Text = lblHeader.Text = HttpUtility.HtmlEncode("SmartBox > " + string.Format("{0}:{1}", HostServerName, HostServerPort) + " > Security > System Actions");

        // Each button adds one entry to every parallel toolbar list in the same order, so the
        // lists stay aligned by index. Both buttons start enabled.
        TopButtonBar1._ID.Add("showRedir");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:showSOUMPopup();");
        TopButtonBar1.Image.Add("../../../../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnAdd);
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("doRelease");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:saveSysActionData();");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);

        // The toolbar is filled before the data is fetched, so a failing fetch happens after the
        // buttons are set up.
        GetSmartBoxSysActionData();

    }
    #endregion
    #region "Main Methods"

    private void GetSmartBoxSysActionData()
    {

        // Declared outside the try so the finally blocks can clean up after a failure at any step.
        SmartBoxManager mgr = null;
        WindowsImpersonationContext impContext = null;
        try
        {
            mgr = new SmartBoxManager(ConnString);
            mgr.CreateConnection();
            // The user is impersonated only when authenticationMode is not Forms, and only around
            // Open.
            if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                impContext = Impersonate();
            }
            try
            {
                // A non-numeric or out-of-range port throws while parsing inside the inner try, so
                // the finally still runs.
                mgr.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, UInt32.Parse(HostServerPort)));
            }
            finally
            {
                // Undo reverts the thread to its own identity after Open, whether Open succeeded
                // or threw.
                if (impContext != null)
                {
                    impContext.Undo();
                }
            }
            // System actions are fetched without a user, unlike the per-user action list.
            _actions = mgr.GetSystemActions();
        }
        finally
        {
            // Passes the manager to the shared disposal helper whether or not an earlier step
            // threw.
            ConnectionClass.DisposeOfBaseApi(mgr);
        }
        // The count is stored as text, and the grid is built only after the manager is released.
        ColumnCount = _actions.Count.ToString();
        DataTable dtActions = GenerateDataTable();
        GenerateDataSet(dtActions);
    }

    /// <summary>
    /// Produces a text UsersGroups column plus one Boolean column per system action name, so three
    /// actions give four columns. A repeated display name makes Columns.Add throw
    /// DuplicateNameException.
    /// </summary>
    private DataTable GenerateDataTable()
    {

        DataTable dtActions = new DataTable();
        dtActions.Columns.Add("UsersGroups");

        foreach (KeyValuePair<string, string> kvp in Actions)
        {
            dtActions.Columns.Add(kvp.Value, Type.GetType("System.Boolean"));
        }
        return dtActions;
    }

    private void GenerateDataSet(DataTable dtActions)
    {
        DataSet dsActions = new DataSet();
        dsActions.Tables.Add(dtActions);

        // Attached before DataBind so the handler rewrites the header and data rows as they are
        // created.
        dgActions.ItemDataBound += new DataGridItemEventHandler(this.dataGrid_ItemDataBound);
        dgActions.AutoGenerateColumns = true;
        dgActions.ShowFooter = false;
        dgActions.PagerStyle.Visible = false;
        dgActions.HeaderStyle.CssClass = "ms-vh2";
        dgActions.ItemStyle.CssClass = "normalItem";
        dgActions.CssClass = "normalItem";
        dgActions.CellPadding = 5;
        dgActions.ID = "tbSFActions";
        dgActions.Width = Unit.Percentage(100);
        dgActions.DataSource = dsActions;
        dgActions.DataBind();

    }

    /// <summary>
    /// Assumes cell 0 is UsersGroups and cell n is the nth action, matching the column order
    /// GenerateDataTable produced from the same dictionary.
    /// </summary>
    private void dataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int colCount = e.Item.Cells.Count;
        DataGridItem item = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrUserGroup;
            item.Cells[0].Font.Bold = true;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            int HeaderCount = 1;
            foreach (KeyValuePair<string, string> kvp in Actions)
            {
                // Underscores are turned into spaces and the result is HTML-encoded, so
                // Start_Process shows as Start Process.
                item.Cells[HeaderCount].Text = HttpUtility.HtmlEncode(kvp.Value.Replace("_", " "));
                item.Cells[HeaderCount].Font.Bold = true;
                item.Cells[HeaderCount].HorizontalAlign = HorizontalAlign.Center;
                HeaderCount++;
            }
        }
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The name text moves into a div with id userName_ plus the row index, for client
            // script to read.
            HtmlGenericControl userName = new HtmlGenericControl();
            userName.TagName = "div";
            userName.Attributes.Add("id", "userName_" + this._gridCounter);

            item.Cells[0].Controls.Add(userName);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            userName.InnerText = item.Cells[0].Text;

            int chkCounter = 1;
            foreach (KeyValuePair<string, string> kvp in Actions)
            {
                HtmlInputCheckBox chkBox = new HtmlInputCheckBox();
                // A checkbox for column 1 in row 0 gets the id chk_1_0.
                chkBox.Attributes.Add("id", "chk_" + chkCounter + "_" + this._gridCounter);
                item.Cells[chkCounter].Controls.Add(chkBox);
                item.Cells[chkCounter].HorizontalAlign = HorizontalAlign.Center;
                // The bound cell text must be a Boolean string such as True or False, or
                // bool.Parse throws FormatException.
                chkBox.Checked = bool.Parse(item.Cells[chkCounter].Text);
                chkCounter++;
            }
            this._gridCounter++;
        }
    }

    /// <summary>
    /// This function impersonates the authenticated user for authentication at the host server.
    /// </summary>
    /// <returns>WindowsImpersonationContext</returns>
    private WindowsImpersonationContext Impersonate()
    {
        // The cast requires a Windows identity, and any other identity throws
        // InvalidCastException. The returned context must be undone by the caller.
        System.Security.Principal.IIdentity i = HttpContext.Current.User.Identity;
        WindowsIdentity windowsIdentity = (WindowsIdentity)i;
        return windowsIdentity.Impersonate();
    }
    #endregion
}
