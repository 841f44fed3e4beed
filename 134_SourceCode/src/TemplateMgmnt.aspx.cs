/*
 * Builds the template management page. When "xdata" is present it is unpacked into server name,
 * port, connection string and domain. Page_Load then adds Add, Edit and Delete buttons to the top
 * button bar and writes the breadcrumb heading. Without "xdata" the properties stay null.
 */
using System;

public partial class Management_Plugins_EnvironmentLibrary_Pages_TemplateMgmnt : System.Web.UI.Page
{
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
            // An empty or missing "xdata" skips unpacking but still builds the buttons and
            // heading.
            if (!string.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                var data = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                var envLibUnpackData = new SourceCode.Management.Plugins.EnvironmentLibrary.EnvironmentUnpackageData(data);
                ServerName = envLibUnpackData.ServerName;
                ServerPort = envLibUnpackData.ServerPort;
                ConnString = envLibUnpackData.ConnString;
                Domain = envLibUnpackData.Domain;
            }

            // Every button makes six calls, one to each list and always in the same order, so the
            // lists grow together by one entry per button.
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showAddTemplatePopup()");
            TopButtonBar1.IsSearch.Add(false);
            TopButtonBar1._ID.Add("btnEdit");
            // Edit and Delete begin with "disabled", and Add with an empty value.
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditTemplatePopup()");
            TopButtonBar1.IsSearch.Add(false);
            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeleteTemplate()");
            TopButtonBar1.IsSearch.Add(false);

            // The server and port are HTML-encoded; with both null the first part shows only ":".
            lblTemplateManagement.Text = Server.HtmlEncode(String.Format("{0}:{1}", ServerName, ServerPort)) + " > " +
                                         GetGlobalResourceObject("Management", "hdrEnvironmentLibrary") + " > " +
                                         GetGlobalResourceObject("Management", "hdrTemplateManagement");
        }
        catch (Exception ex)
        {
            // Failures are logged by message and swallowed, so the page renders with whatever
            // setup completed.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management",
                               "Manage Templates", ex.Message, Logging.LogType.Error);
        }
    }
}
