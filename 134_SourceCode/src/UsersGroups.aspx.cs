/*
 * Sets up the user and group permissions page. Page_Load decodes the "Name" query value and builds
 * EnvironmentLibraryUserGroups from either the raw "Data" value or the deserialized "xdata" value.
 * It then copies the server, connection and host details onto the page. ServerName, ServerPort,
 * ConnString and Counter are kept in view state, so they survive postbacks. Domain and the host
 * values are refilled on every load.
 */
using System;
using SourceCode.EnvironmentSettings.Management;
using SourceCode.Management.Plugins.EnvironmentLibrary;
using SourceCode.EnvironmentSettings.Management.UserData;
using SourceCode.SecurityManagementAPI;


using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_EnvironmentLibrary_Pages_UsersGroups : System.Web.UI.Page
{

    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    /// <summary>
    /// Holds the last known counter; it starts at 0 when view state has no "UserCounter".
    /// </summary>
    private System.Int64 _gridCounter = 0;
    private string _hostServerName;
    private string _hostServerPort;


    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string ConnString
    {
        get
        {
            // A missing view-state key makes ToString throw; the empty catch then returns the
            // field's current value instead.
            try
            {
                _connString = this.ViewState["ConnString"].ToString();
            }
            catch { }
            return _connString;
        }
        set
        {
            // Asks ASP.NET to encrypt the page's view state because the connection string is
            // stored there.
            this.RegisterRequiresViewStateEncryption();
            this.ViewState["ConnString"] = value;
            _connString = value;
        }
    }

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
            this.ViewState["ServerPort"] = value;
            _serverPort = value;
        }
    }

    public string ServerName
    {
        get
        {
            try
            {
                _serverName= this.ViewState["ServerName"].ToString();
            }
            catch { }
            return _serverName;
        }
        set
        {
            this.ViewState["ServerName"] = value;
            _serverName = value;
        }
    }

    public Int64 Counter
    {

        get
        {
            try
            {
                // Any missing or non-numeric view-state value leaves _gridCounter unchanged, which
                // is 0 on a fresh request.
                _gridCounter = Int64.Parse(this.ViewState["UserCounter"].ToString());
            }
            catch { }
            return _gridCounter;
        }
        set
        {
            this.ViewState["UserCounter"] = value;
            _gridCounter = value;
        }
    }

    /// <summary>
    /// Not backed by view state; the value lasts only for the current request.
    /// </summary>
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

    protected void Page_Load(object sender, EventArgs e)
    {
        EnvironmentLibraryUserGroups usersGroups = null;
        // The "Name" value is passed through EncodeText.Decode64 before use as the identifier.
        var id = EncodeText.Decode64(Request.QueryString["Name"]);

        // A non-empty "Data" value takes precedence and is passed as it is. "xdata" is only read
        // when "Data" is absent.
        if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            usersGroups = new EnvironmentLibraryUserGroups(id, Request.QueryString["Data"]);
        }
        else
        {
            // Unlike the other pages, this load has no try/catch, so errors here reach the normal
            // ASP.NET error handling.
            var data = Management.DeserializeQueryString(Request.QueryString["xdata"]);
            usersGroups = new EnvironmentLibraryUserGroups(id, data);
        }
        ServerName = usersGroups.ServerName;
        ServerPort = usersGroups.ServerPort;
        ConnString = usersGroups.ConnString;
        Domain = usersGroups.Domain;
        HostServerName = usersGroups.HostServerName;
        HostServerPort = usersGroups.HostServerPort;
        // The heading is fixed text and does not include the server name.
        lblUserMgmnt.Text = "User & Group Permissions";
    }
}
