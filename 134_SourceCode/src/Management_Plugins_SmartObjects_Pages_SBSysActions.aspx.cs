/*
 * Builds an administration grid of SmartObject system actions. Page_Load decodes server, port and
 * domain from xdata, then sets a breadcrumb and an Add/Save toolbar. GetSmartObjectsSysActionData
 * then fetches the server's actions into _actions, GenerateDataTable turns them into columns, and
 * GenerateDataSet binds the table to dgActions. As each header and row binds,
 * dataGrid_ItemDataBound rewrites it. Column positions depend on every step enumerating the same
 * unchanged _actions dictionary in the same order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using SourceCode.Security.UserRoleManager.Management;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;

public partial class Management_Plugins_SmartObjects_Pages_SBSysActions : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _connString;
    private string _uid;
    private string _displayName;
    private string _columnCount;
    private string _actionType;
    private string _domain;
    /// <summary>
    /// Maps action keys to display names; assigned by GetSmartObjectsSysActionData and enumerated
    /// by the column, header and row code.
    /// </summary>
    protected Dictionary<string, string> _actions;
    /// <summary>
    /// Row number used in the element ids generated for each data row; starts at 0 on every request
    /// because each request gets a new page instance.
    /// </summary>
    protected long _gridCounter = 0;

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

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    public string ActionKeys
    {
        get
        {
            // Each key is followed by ";", so {"a":"Read","b":"Write"} gives "a;b;"; an empty
            // dictionary gives "", the same as null.
            if (_actions != null)
            {
                StringBuilder strBu = new StringBuilder();

                foreach (KeyValuePair<string, string> kvp in _actions)
                {
                    strBu.Append(kvp.Key + ";");
                }

                return strBu.ToString();
            }

            return string.Empty;
        }
    }

    public string ActionValues
    {
        get
        {
            // Same shape as ActionKeys but built from the values in the same order, so the i-th
            // entries of both strings belong together; the example above gives "Read;Write;".
            if (_actions != null)
            {
                StringBuilder strBu = new StringBuilder();

                foreach (KeyValuePair<string, string> kvp in _actions)
                {
                    strBu.Append(kvp.Value + ";");
                }

                return strBu.ToString();
            }

            return string.Empty;
        }
    }

    public Dictionary<string, string> Actions
    {
        get
        {
            // Creates an empty dictionary on first access, so this getter never returns null.
            if (_actions == null)
            {
                _actions = new Dictionary<string, string>();
            }

            return _actions;
        }
        set { _actions = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // xdata here uses the keys ServerName, ServerPort and Domain; a missing key throws
        // KeyNotFoundException, which Page_Load does not catch.
        Dictionary<string, string> qsParams = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        HostServerName = qsParams["ServerName"];
        HostServerPort = qsParams["ServerPort"];
        Domain = qsParams["Domain"];

        // The "Functional" view puts server:port first in the breadcrumb; any other value, or
        // none, puts "SmartObjects" first.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblHeader.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > SmartObjects > Security > SmartObjects Administration";
        }
        else
        {
            lblHeader.Text = "SmartObjects > " + string.Format("{0}:{1}", HttpUtility.HtmlEncode(HostServerName), HttpUtility.HtmlEncode(HostServerPort)) + " > Security > SmartObjects Administration";
        }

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

        // Runs last, after the header and toolbar are set; its exceptions, such as an unreachable
        // server, propagate out of Page_Load.
        GetSmartObjectsSysActionData();
    }

    private void GetSmartObjectsSysActionData()
    {
        SourceCode.SmartObjects.Management.SmartObjectManagementServer smgtSvr = null;
        try
        {
            smgtSvr = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            smgtSvr.CreateConnection();
            // uint.Parse throws for a non-numeric port before any connection opens; the finally
            // block still disposes of the created server object.
            smgtSvr.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort)));

            _actions = smgtSvr.GetSystemActions();
            // Counts actions only, not the UsersGroups column: three actions give "3" while the
            // table has four columns.
            ColumnCount = _actions.Count.ToString();

            DataTable dtActions = GenerateDataTable();
            GenerateDataSet(dtActions);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(smgtSvr);
        }
    }

    private DataTable GenerateDataTable()
    {
        DataTable dtSFActions = new DataTable();

        dtSFActions.Columns.Add("UsersGroups");

        foreach (KeyValuePair<string, string> kvp in Actions)
        {
            // One Boolean column per action, named by its display value; two actions with the same
            // display value make Columns.Add throw DuplicateNameException.
            dtSFActions.Columns.Add(kvp.Value, Type.GetType("System.Boolean"));
        }

        return dtSFActions;
    }

    private void GenerateDataSet(DataTable dtActions)
    {
        DataSet dsActions = new DataSet();
        dsActions.Tables.Add(dtActions);

        // Attached before DataBind so that it runs for the header and for every data row.
        dgActions.ItemDataBound += new DataGridItemEventHandler(dataGrid_ItemDataBound);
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

    void dataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int numColumns = e.Item.Cells.Count;
        DataGridItem dgi = e.Item;
        // Cell 0 gets the resource label; cells 1..n take the action names in dictionary order
        // with underscores shown as spaces, so "Read_Data" becomes "Read Data".
        if (e.Item.ItemType == ListItemType.Header)
        {
            dgi.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgi.Cells[0].Font.Bold = true;
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            int loopCount = 1;
            foreach (KeyValuePair<string, string> kvp in Actions)
            {
                dgi.Cells[loopCount].Text = kvp.Value.Replace("_", " ");
                dgi.Cells[loopCount].Font.Bold = true;
                dgi.Cells[loopCount].HorizontalAlign = HorizontalAlign.Center;
                loopCount++;
            }
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {

            // In data rows, the user or group text from cell 0 is wrapped in a div with id
            // userName_<row>, such as userName_0 for the first row.
            HtmlGenericControl divUserName = new HtmlGenericControl();
            divUserName.TagName = "div";
            divUserName.Attributes.Add("id", "userName_" + _gridCounter);

            dgi.Cells[0].Controls.Add(divUserName);
            dgi.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            divUserName.InnerText = dgi.Cells[0].Text;

            int loopCount = 1;
            foreach (KeyValuePair<string, string> kvp in Actions)
            {
                HtmlInputCheckBox chkBox = new HtmlInputCheckBox();
                // Checkbox ids combine column and row: column 2 of row 0 gets chk_2_0, matching
                // that row's div number.
                chkBox.Attributes.Add("id", "chk_" + loopCount + "_" + _gridCounter);

                dgi.Cells[loopCount].Controls.Add(chkBox);
                dgi.Cells[loopCount].HorizontalAlign = HorizontalAlign.Center;
                // The bound cell text must parse as "True" or "False" (any case); any other text
                // makes bool.Parse throw FormatException.
                chkBox.Checked = bool.Parse(dgi.Cells[loopCount].Text);
                loopCount++;
            }

            // Incremented only for data rows, so the header never takes a row number.
            _gridCounter += 1;
        }
    }
}
