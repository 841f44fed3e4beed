/*
 * Prepares the working hours configuration page. On every request Page_Load reads the host server
 * name and port, plus an optional zone name, from the encoded xdata query value. It fills the
 * zonesddl list on the first request only, and builds the breadcrumb in Label1, adding the zone
 * name when one was given. All properties are plain fields, so they are rebuilt from the query
 * string on each request.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_K2Server_Pages_Zones : System.Web.UI.Page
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
        set { _connString = value ; }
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
        // HostServerName and HostServerPort are required keys whose absence throws
        // KeyNotFoundException, while ZoneName is optional and set to null when missing, which
        // decides whether the breadcrumb gets a last segment.
        Dictionary<string, string> args = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        HostServerName = args["HostServerName"];
        HostServerPort = args["HostServerPort"];
        if (args.ContainsKey("ZoneName") == true)
        {
            ZoneName = args["ZoneName"];
        }
        else
        {
            ZoneName = null;
        }

        // The list keeps its items across postbacks through view state, so it is filled only once:
        // 27 entries from -13 to +13 in steps of one, with positive values written with a leading
        // plus sign and "0" preselected.
        if (!IsPostBack)
        {
            zonesddl.Items.Add("-13");
            zonesddl.Items.Add("-12");
            zonesddl.Items.Add("-11");
            zonesddl.Items.Add("-10");
            zonesddl.Items.Add("-9");
            zonesddl.Items.Add("-8");
            zonesddl.Items.Add("-7");
            zonesddl.Items.Add("-6");
            zonesddl.Items.Add("-5");
            zonesddl.Items.Add("-4");
            zonesddl.Items.Add("-3");
            zonesddl.Items.Add("-2");
            zonesddl.Items.Add("-1");
            zonesddl.Items.Add("0");
            zonesddl.Items.Add("+1");
            zonesddl.Items.Add("+2");
            zonesddl.Items.Add("+3");
            zonesddl.Items.Add("+4");
            zonesddl.Items.Add("+5");
            zonesddl.Items.Add("+6");
            zonesddl.Items.Add("+7");
            zonesddl.Items.Add("+8");
            zonesddl.Items.Add("+9");
            zonesddl.Items.Add("+10");
            zonesddl.Items.Add("+11");
            zonesddl.Items.Add("+12");
            zonesddl.Items.Add("+13");
            zonesddl.SelectedValue = "0";

        }

        // Label1.Text is rebuilt on every request with a literal title rather than a resource
        // string; the Functional view leads with the HTML-encoded host:port, and the other view
        // puts the workflow server label first.
        if (Request.QueryString["viewType"] == "Functional")
        {
            Label1.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > Working Hours Configuration";
        }
        else
        {
            Label1.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", this.HostServerName, this.HostServerPort)) + " > Working Hours Configuration";
        }
        // A zone name is HTML-encoded and appended as a final " > " segment; without one the
        // breadcrumb ends at the configuration title.
        if (ZoneName != null)
        {
            Label1.Text += " > " + HttpUtility.HtmlEncode(ZoneName);
        }

    }


    private void GetAvailableZones()
    {


    }

}
