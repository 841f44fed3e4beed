/*
 * Shows the licensing page for a host server named in the query string, filling the system key
 * label from the query string. Page_Load takes the server and port, shows the machineCode value,
 * and lets a non-empty currMachine value replace it. It then sets the relative path and turns on
 * the ribbon bar. There is no IsPostBack check, so this runs on every request and overwrites any
 * label text restored from view state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_Licensing_Pages_License : System.Web.UI.Page
{
    #region Controls

    protected System.Web.UI.WebControls.Label SystemKey;
    protected System.Web.UI.WebControls.TextBox NewLicenseKey;
    protected System.Web.UI.HtmlControls.HtmlInputText currentServer;
    protected System.Web.UI.HtmlControls.HtmlInputText currentPort;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    #endregion Controls

    #region Properties

    public bool ShowRibbonBar
    {
        get { return _showRibbonBar; }
        set { _showRibbonBar = value; }
    }
    private bool _showRibbonBar;

    public string RelativePath
    {
        get { return _relativePath; }
        set { _relativePath = value; }
    }
    private string _relativePath;

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { this._hostServerPort = value; }
    }
    private string _hostServerPort;

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }
    private string _hostServerName;

    public bool SearchOnRoles
    {
        get { return _searchOnRoles; }
        set { _searchOnRoles = value; }
    }
    private bool _searchOnRoles;

    public bool ExcludeGroups
    {
        get { return _excludeGroups; }
        set { _excludeGroups = value; }
    }
    private bool _excludeGroups;

    private string MachineCode
    {
        get { return _machineCode; }
        set { this._machineCode = value; }
    }
    private string _machineCode;

    #endregion

    #region Methods

    protected void Page_Load(object sender, EventArgs e)
    {
        // Query string values come back null when absent, so both host properties can be null
        // after this.
        HostServerName = Request.QueryString["server"];
        HostServerPort = Request.QueryString["port"];

        var machineCode = Request.QueryString["machineCode"];

        SystemKey.Text = machineCode;

        string currMachine = Request.QueryString["currMachine"];

        // If currMachine is null or empty, the label keeps machineCode; for example, machineCode=A
        // with currMachine=B shows B.
        if (!String.IsNullOrEmpty(currMachine))
        {
            SystemKey.Text = currMachine;
        }

        // Four levels up from this page.
        RelativePath = "../../../../";
        ShowRibbonBar = true;
    }
    #endregion
}
