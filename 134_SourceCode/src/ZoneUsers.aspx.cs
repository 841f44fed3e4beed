/*
 * Sets up the zone users page. On every request, including postbacks, Page_Load reads the host
 * server name and port from the encoded xdata query value. It writes a breadcrumb ending in the
 * users-and-groups and working-hours resource labels, and registers add, save and delete toolbar
 * buttons that call client script. All properties are plain fields, so they hold values only for
 * the current request and are rebuilt from the query string each time.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_K2Server_Pages_ZoneUsers : System.Web.UI.Page
{
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    private string _hostServerName;
    private string _hostServerPort;
    private string _zoneName;

    public string ZoneName
    {
        get { return _zoneName; }
        set { _zoneName = value; }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string ConnString
    {
        get { return _connString; }
        set { _connString = value; }
    }

    public string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }

    public string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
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

    protected void Page_Load(object sender, EventArgs e)
    {
        // xdata must be present and contain both keys; Dictionary indexing throws
        // KeyNotFoundException when a key is missing.
        Dictionary<string, string> args = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        HostServerName = args["HostServerName"];
        HostServerPort = args["HostServerPort"];

        // Both branches HTML-encode the host values; the non-Functional branch puts the workflow
        // server label first and joins name and port with a colon through string.Format.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblProcName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + Resources.Management.bcUsersGroups + " > " + Resources.Management.bcWorkingHours ;
        }
        else
        {
            lblProcName.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", this.HostServerName, this.HostServerPort)) + " > " + Resources.Management.bcUsersGroups + " > " + Resources.Management.bcWorkingHours;
        }
        // Each button adds exactly one entry to each of TopButtonBar1's six parallel lists, so the
        // indexes stay aligned even though the call order varies. All three buttons start
        // disabled, and the image paths climb four folders to reach Images.
        TopButtonBar1._ID.Add("btnAddZoneUsers");
        TopButtonBar1.Disabled.Add("disabled"); //disabled, html attrs = ''
        TopButtonBar1.OnClick.Add("javascript:AddZoneUsers();");
        TopButtonBar1.Image.Add("../../../../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnAdd);
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSaveZoneUsers");
        TopButtonBar1.Disabled.Add("disabled"); //disabled, html attrs = ''
        TopButtonBar1.OnClick.Add("javascript:SaveZoneUsers();");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnDeleteZoneUsers");
        TopButtonBar1.Disabled.Add("disabled"); //disabled, html attrs = ''
        TopButtonBar1.Image.Add("../../../../Images/delete.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnDelete);
        TopButtonBar1.OnClick.Add("javascript:DeleteZoneUsers();");
        TopButtonBar1.IsSearch.Add(false);
    }
}
