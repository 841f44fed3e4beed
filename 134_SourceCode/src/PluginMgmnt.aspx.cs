/*
 * Builds the plugin-type management page. When the query string carries "xdata", the page unpacks
 * it into server name, port, connection string and domain. It then adds the Add, Edit and Delete
 * buttons to the top button bar and sets the breadcrumb heading. The four public properties are
 * filled in Page_Load, so they only hold values after it has run with "xdata" present; otherwise
 * they stay null.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SmartObjects = SourceCode.Management.Plugins.EnvironmentLibrary;

public partial class Management_Plugins_EnvironmentLibrary_Pages_PluginMgmnt : System.Web.UI.Page
{
    /// <summary>
    /// Plain per-request fields, not view state, so they are refilled from the query string on
    /// every load, postbacks included.
    /// </summary>
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;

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

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Without "xdata" every property stays null, but the buttons and heading are still
            // built.
            if (!string.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                var data = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                var envLibUnpackData = new SmartObjects.EnvironmentUnpackageData(data);
                ServerName = envLibUnpackData.ServerName;
                ServerPort = envLibUnpackData.ServerPort;
                ConnString = envLibUnpackData.ConnString;
                Domain = envLibUnpackData.Domain;
            }

            // Each button makes one call to every list, always in the same order, so every list
            // grows by exactly one entry per button.
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showAddPluginTypePopup()");
            TopButtonBar1.IsSearch.Add(false);
            TopButtonBar1._ID.Add("btnEdit");
            // Edit and Delete start with "disabled" and Add with an empty value, so only Add is
            // available when the page first loads.
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditPluginTypePopup()");
            TopButtonBar1.IsSearch.Add(false);
            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeletePluginType()");
            TopButtonBar1.IsSearch.Add(false);

            // Only the server name and port are HTML-encoded; the resource texts are inserted as
            // they are. For example, "srv" and "5555" give "srv:5555 > …", while with no "xdata"
            // both are null and String.Format renders the first part as just ":".
            lblPluginManagement.Text = Server.HtmlEncode(String.Format("{0}:{1}", ServerName, ServerPort)) + " > " +
                                       GetGlobalResourceObject("Management", "hdrEnvironmentLibrary") + " > " +
                                       GetGlobalResourceObject("Management", "hdrPluginManagement");

        }
        catch (Exception ex)
        {
            // Any failure in unpacking or page setup is logged with its message only and the
            // exception is swallowed, so the page still renders with whatever was set before the
            // failure.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management",
                               "Manage Plugin Types", ex.Message, Logging.LogType.Error);
        }
    }
}
