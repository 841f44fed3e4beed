/*
 * Builds the template permissions page. Page_Load unpacks the "xdata" query value into server and
 * template details. It connects to the environment library server to fetch the object management
 * names, stores them in Actions and sets ColumnCount. ActionKeys and ActionValues flatten that
 * dictionary into semicolon-terminated strings that the page can read. UserName resolves the
 * current user from session data on first access and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.Web.UI;
using SourceCode.EnvironmentSettings.Management;
using SourceCode.SecurityManagementAPI;
using mgmClient = SourceCode.Management.Plugins.EnvironmentLibrary;
using SourceCode.EnvironmentLibrary.Management;

public partial class Management_Plugins_EnvironmentLibrary_Pages_TemplateActions : System.Web.UI.Page
{
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    private string _templateId;
    private string _templateName;
    private int _columnCount;
    private string _userName;
    private string _actionType;


    /// <summary>
    /// Null until assigned. The Actions getter creates it on demand, while ActionKeys and
    /// ActionValues read the field directly.
    /// </summary>
    protected Dictionary<string, string> _actions;

    #region Default Properties

    public Dictionary<string, string> Actions
    {
        get
        {
            // Lazy creation means callers never get null from Actions, even when no "xdata" was
            // supplied.
            if (_actions == null)
            {
                _actions = new Dictionary<string, string>();
            }
            return _actions;
        }
        set { _actions = value; }
    }

    private string UserName
    {
        get
        {
            // The result is cached in _userName, so the session lookup runs at most once per
            // request unless it yields an empty name.
            if (string.IsNullOrEmpty(_userName))
            {
                // When the session has no user yet, loadUserAndSessionDetail is called first to
                // fill in the session details before "_globalUser" is read.
                if (Session["_globalUser"] == null)
                {
                    SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
                }
                // A non-empty "_globalUser" is treated as a security identifier string. It is
                // looked up through the membership provider named in "_providerName", with the
                // user marked online.
                if (Session["_globalUser"].ToString().Length > 0)
                {
                    _userName =
                        System.Web.Security.Membership.Providers[Session["_providerName"].ToString()].GetUser(
                            new System.Security.Principal.SecurityIdentifier
                                (Session["_globalUser"].ToString()), true).UserName;
                }
            }
            // Stays null if "_globalUser" is an empty string.
            return _userName;
        }
    }

    public int ColumnCount
    {
        get { return _columnCount; }
        set { _columnCount = value; }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string TemplateId
    {
        get { return _templateId; }
        set { _templateId = value; }
    }

    public string TemplateName
    {
        get { return _templateName; }
        set { _templateName = value; }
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

    public string ActionKeys
    {
        get
        {
            // Reads the field rather than the Actions property, so asking for the keys never
            // creates an empty dictionary.
            if (_actions != null)
            {

                StringBuilder actionKeys = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in _actions)
                {
                    // Every key gets a trailing ";". For example, {"Read":"1","Write":"0"} gives
                    // "Read;Write;", and an empty dictionary gives "".
                    actionKeys.Append(pair.Key + ";");
                }
                return actionKeys.ToString();
            }
            return string.Empty;
        }
    }

    public string ActionValues
    {
        get
        {
            // Enumerates the same unchanged dictionary as ActionKeys, so the nth value lines up
            // with the nth key; {"Read":"1","Write":"0"} gives "1;0;".
            if (_actions != null)
            {
                StringBuilder actionValues = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in _actions)
                {
                    actionValues.Append(pair.Value + ";");
                }
                return actionValues.ToString();
            }
            return string.Empty;
        }
    }

    public string ActionType
    {
        get { return _actionType; }
        set { _actionType = value; }
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                var data = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                var envLibUnpackData = new mgmClient.EnvironmentUnpackageData(data);
                ServerName = envLibUnpackData.ServerName;
                ServerPort = envLibUnpackData.ServerPort;
                ConnString = envLibUnpackData.ConnString;
                TemplateId = envLibUnpackData.TemplateId;
                TemplateName = envLibUnpackData.TemplateName;
                Domain = envLibUnpackData.Domain;

                // The connection is built from the unpacked server name and the port parsed as
                // uint, not from ConnString. A port of "5555" becomes 5555u.
                string connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                EnvironmentLibraryManagementServer eManager = new EnvironmentLibraryManagementServer(connectionString, true);
                // Replaces any earlier dictionary with the names returned by the server.
                Actions = eManager.GetObjectManagementNames();

                // One column per action name, so three names give ColumnCount 3.
                ColumnCount = Actions.Count;
            }

            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showK2UserPopup()");
            TopButtonBar1.IsSearch.Add(false);
            // Save is added after Add and starts enabled; its click passes true to saveActionData.
            TopButtonBar1._ID.Add("btnSave");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/save.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnSave);
            TopButtonBar1.OnClick.Add("javascript:saveActionData(true)");
            TopButtonBar1.IsSearch.Add(false);

            // Both the server part and TemplateName are HTML-encoded; the resource headings are
            // not.
            lblTemplateActions.Text = Server.HtmlEncode(String.Format("{0}:{1}", ServerName, ServerPort)) + " > " +
                                      GetGlobalResourceObject("Management", "hdrEnvironmentLibrary") + " > " +
                                      Server.HtmlEncode(TemplateName) + " > " +
                                      GetGlobalResourceObject("Management", "hdrPermissions");

        }
        catch (Exception ex)
        {
            // Errors from unpacking, port parsing or the server call are logged and swallowed.
            // Actions and ColumnCount then keep any values set before the failure.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management",
                               "Manage Template Permissions", ex.Message, Logging.LogType.Error);
        }
    }
}
