/*
 * Shows the user page size on the workspace settings page, but only to users with rights.
 * Page_Load sets the tab text and reads the query string in one of two forms. Only the xdata form
 * supplies the host server name and port that CheckRights needs. It then picks a breadcrumb, and
 * only if CheckRights returns true fills the page size box and shows the content table.
 * CheckRights sends the user to an error page when rights are missing or the check fails. Most
 * properties are backed by ViewState so they survive postbacks. Their getters fall back to the
 * last field value when the ViewState entry is missing or cannot be parsed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using SourceCode.Management.Plugins.K2Server;

/// <summary>
/// This Page will display the Workspace settings (the user page size) for the currently selected Host Server.    
/// </summary>
public partial class Management_Plugins_WorkspaceSettings_Pages_WorkspaceSettings : System.Web.UI.Page
{
    /// <summary>
    /// Backing field for Counter, which is stored in ViewState under "UserCounter" rather than
    /// under its own name.
    /// </summary>
    private long _gridCounter = 0;
    private string _currentProcess;
    private string _domain;
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _processFolder;
    private string _processName;
    private int _procSetId;


    private string _hostServerName;
    private string _hostServerPort;

    /// <summary>
    /// Gets or sets the Server domain.
    /// </summary>
    /// <value>The Server domain.</value>
    public string Domain
    {
        get { return this._domain; }
        set { this._domain = value; }
    }

    /// <summary>
    /// Gets or sets the name of the current process.
    /// </summary>
    /// <value>The name of the current process.</value>
    public string CurrentProcess
    {
        get { return _currentProcess; }
        set { _currentProcess = value; }
    }

    /// <summary>
    /// Gets or sets the process set id.
    /// </summary>
    /// <value>The process set id.</value>
    public int ProcSetId
    {
        get
        {
            try
            {
                // If the ViewState entry is missing, ToString throws and the empty catch returns
                // the field instead: 0 on a fresh page, or the last value set. With ViewState
                // holding 42, the getter returns 42.
                _procSetId = int.Parse(this.ViewState["ProcSetId"].ToString());
            }
            catch { }
            return _procSetId;
        }
        set
        {
            // Writing both ViewState and the field makes the value last across postbacks and be
            // readable at once in this request.
            ViewState["ProcSetId"] = value;
            _procSetId = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the process.
    /// </summary>
    /// <value>The name of the process.</value>
    public string ProcessName
    {
        get
        {
            try
            {
                _processName = this.ViewState["ProcessName"].ToString();
            }
            catch { }
            return _processName;
        }
        set
        {
            ViewState["ProcessName"] = value;
            _processName = value;
        }
    }

    /// <summary>
    /// Gets or sets the process folder.
    /// </summary>
    /// <value>The process folder.</value>
    public string ProcessFolder
    {
        get
        {
            try
            {
                _processFolder = this.ViewState["ProcessFolder"].ToString();
            }
            catch { }
            return _processFolder;
        }
        set
        {
            ViewState["ProcessFolder"] = value;
            _processFolder = value;
        }
    }

    /// <summary>
    /// Gets or sets the connection string.
    /// </summary>
    /// <value>The connection string.</value>
    public string ConnString
    {
        get
        {
            try
            {
                // Like the other ViewState-backed getters, a missing entry leaves the previous
                // field value, null at first.
                _connString = this.ViewState["ConnString"].ToString();
            }
            catch { }
            return _connString;
        }
        set
        {
            ViewState["ConnString"] = value;
            _connString = value;
        }
    }

    /// <summary>
    /// Gets or sets the server port for the Management and Log Views.
    /// </summary>
    /// <value>The server port.</value>
    public string ServerPort
    {
        get
        {
            try
            {
                _serverPort = this.ViewState["ServerPort"].ToString();
            }
            catch { }
            return _serverPort;
        }
        set
        {
            ViewState["ServerPort"] = value;
            _serverPort = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the server for the Management and Log Views.
    /// </summary>
    /// <value>The name of the server.</value>
    public string ServerName
    {
        get
        {
            try
            {
                _serverName = this.ViewState["ServerName"].ToString();
            }
            catch { }
            return _serverName;
        }
        set
        {
            ViewState["ServerName"] = value;
            _serverName = value;
        }
    }



    /// <summary>
    /// Gets or sets the counter for TemplateName within the Labels.
    /// </summary>
    /// <value>Counter for TemplateName within the Labels.</value>
    public long Counter
    {
        get
        {
            try
            {
                // Parsed as long. Any non-numeric entry is swallowed and the current field value
                // is kept.
                _gridCounter = long.Parse(this.ViewState["UserCounter"].ToString());
            }
            catch { }
            return _gridCounter;
        }
        set
        {
            ViewState["UserCounter"] = value;
            _gridCounter = value;
        }
    }
    /// <summary>
    /// Gets or sets the host server port.
    /// </summary>
    /// <value>The host server port.</value>
    public string HostServerPort
    {
        // A plain field with no ViewState, so it holds a value only on requests that pass xdata.
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    /// <summary>
    /// Gets or sets the name of the host server.
    /// </summary>
    /// <value>The name of the host server.</value>
    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    /// <summary>
    /// Sets up the page context and shows the settings when the user has rights
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        bool isRights = false;

        this.tdEventBusTopCenter.InnerText = this.GetGlobalResourceObject("Workspace", "GeneralTab").ToString();
        K2OtherItem item = null;

        Dictionary<string, string> test = null;
        // With Data present, Name is used as given. Otherwise Name goes through
        // EncodeText.Decode64 and xdata is turned into a dictionary.
        if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            item = new K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
        }
        else
        {
            test = Management.DeserializeQueryString(Request.QueryString["xdata"]);
            item = new K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), test);
        }

        // test is non-null only on the xdata path. On the Data path HostServerName and
        // HostServerPort stay null and go into CheckRights that way.
        if (test != null)
        {
            HostServerName = test["HostServerName"];
            HostServerPort = test["HostServerPort"];
        }

        // The Functional view shows the host server; any other view uses ServerName and ServerPort
        // from ViewState. All four values are HTML-encoded.
        if (Request.QueryString["viewType"] == "Functional")
        {
            spBreadCrumb.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > Workspace > Settings";
        }
        else
        {
            spBreadCrumb.Text = Resources.Management.bcWorkflowServer + " > " + string.Format("{0}:{1}", HttpUtility.HtmlEncode(ServerName), HttpUtility.HtmlEncode(ServerPort)) + " > " + Resources.Management.bcWorklists;
        }

        //Check user rights
        isRights = CheckRights();

        // SetPageSize runs only after rights are confirmed, so users without rights never trigger
        // the page size lookup.
        if (isRights)
        {
            SetPageSize();
            ContentTable.Visible = true;
        }
        else
        {
            ContentTable.Visible = false;
        }
    }

    /// <summary>
    /// Check to see the logged in user has administrative rights.
    /// </summary>
    /// <returns>True if the user has administrative rights, otherwise false.</returns>
    private bool CheckRights()
    {
        bool hasRights = false;
        try
        {
            // A false result is turned into an exception so the same catch handles both a denial
            // and a failing check.
            hasRights = Management.CheckRights(this.HostServerName, this.HostServerPort);
            if (!hasRights)
                throw new System.Exception("Administrator rights required to access this page.");
        }
        catch (System.Exception ex)
        {
            lblErrorMsg.Text = ex.Message;
            lblErrorMsg.Visible = true;
            // The message passes through EncodeText.Encode64 before going into the query string.
            // Response.Redirect ends the response, but the finally block still runs first.
            Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64(ex.Message));
        }
        finally
        {
            // Runs whenever rights were not confirmed, including the redirect path. It disables
            // SaveArea and clears its click handler.
            if (!hasRights)
            {
                SaveArea.Attributes.Add("disabled", "disabled");
                SaveArea.Attributes.Add("onclick", "");
            }
        }

        return hasRights;
    }

    /// <summary>
    /// Sets up the page size settings
    /// </summary>
    private void SetPageSize()
    {

        // The stored size comes from TopQueryBuilder.GetUserPageSize and is shown as text in the
        // box.
        int pageSize = SourceCode.WorkSpace.Web.BOL.TopQueryBuilder.GetUserPageSize();


        txtPageSize.Text = pageSize.ToString();
    }


    /// <summary>
    /// Sets the caching and expiration policy for the Http response.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        // Also turns off client storing and server-side output caching, then calls the base method
        // so the normal page setup still runs.
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
    /// <summary>
    /// Controls bound from the markup. Code sets only the breadcrumb, tab cell, save area, content
    /// table, page size box and error label.
    /// </summary>
    protected HtmlForm form1;
    protected HtmlGenericControl EventBusCategoryTreeDiv;
    protected Image Top_tab_left;
    protected Label spBreadCrumb;
    protected Image Top_tab_right;
    protected Image toolbar_left;
    protected Image Image1;
    protected HtmlTable SaveArea;
    protected Image toolbar_spacer_1;
    protected Image toolbar_right;
    protected Image Spacer_left;
    protected HtmlTableCell tdEventBusTopCenter;
    protected Image Middle_Left_Spacer;
    protected Image Gutter_Left_spacer;
    protected Image left_runner_spacer;
    protected Image Top_left_Spacer;
    protected Image Top_right_Spacer;
    protected Image Spacer_Bottom_left;
    protected HtmlTable ContentTable;
    protected HtmlImage imgLimitReq;
    protected TextBox txtPageSize;
    protected Label lblErrorMsg;
    protected Image Spacer_bottom_Right;
    protected Panel pnlGridView;
    protected Image log_sapcer_1;
    protected Image log_sapcer_2;
    protected Image log_sapcer_3;
    protected Image Help_Button;
    protected Image Image2;
    protected Image Most_bottom_spacer_1;
    protected Image Most_bottom_spacer_2;
}
