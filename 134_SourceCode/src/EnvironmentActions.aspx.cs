/*
 * Builds the header of a page that lists the permission actions available for one environment.
 * Page_Load decodes the "xdata" query value into an EnvironmentUnpackageData and copies its
 * server, template, environment and domain values onto the page properties. It then opens an
 * EnvironmentLibraryManagementServer from the server name and port and stores the names it returns
 * in Actions. Next it fills the Add and Save buttons and writes the breadcrumb label. ActionKeys
 * and ActionValues flatten Actions into two semicolon-terminated strings for the page to emit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Management.Plugins.EnvironmentLibrary;
using SourceCode.EnvironmentLibrary.Management;
using System.Text;

public class Management_Plugins_EnvironmentLibrary_Pages_EnvironmentActions : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblEnvironmentActions;
    protected Management_Controls_TopButtonBar TopButtonBar1;

    #region Variables

    private string _serverName;
    private string _serverPort;

    private string _connString;

    private string _domain;

    private string _environmentId;
    private string _environmentName;
    /// <summary>
    /// Set only by Page_Load through Actions. ActionKeys and ActionValues read this field directly,
    /// so they return an empty string when it is null instead of creating a dictionary.
    /// </summary>
    protected Dictionary<string, string> _actions;
    private string _templateName;
    private int _columnCount;
    private string _userName;
    private string _actionType;

    #endregion

    #region Methods

    /// <summary>
    /// Lazily creates an empty dictionary, so the getter never returns null, even after null has
    /// been assigned through the setter.
    /// </summary>
    public Dictionary<string, string> Actions
    {
        get
        {
            if (_actions == null) {
                _actions = new Dictionary<string, string>();
            }
            return _actions;
        }
        set
        {
            _actions = value;
        }
    }

    /// <summary>
    /// Resolves the name once and caches it in _userName. If the session has no "_globalUser"
    /// entry, loadUserAndSessionDetail is called first. An empty "_globalUser" leaves the name
    /// empty, so the lookup is repeated on each read.
    /// </summary>
    private string UserName
    {
        get
        {
            if (String.IsNullOrEmpty(_userName))
            {
                if (HttpContext.Current.Session["_globalUser"] == null)
                {
                    SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
                }
                if (HttpContext.Current.Session["_globalUser"].ToString().Length > 0)
                {
                    // The session value is parsed as a security identifier string, and the
                    // constructor throws if it is not in that format. The Membership provider is
                    // picked by the name stored under "_providerName".
                    MembershipUser user = Membership.Providers[HttpContext.Current.Session["_providerName"].ToString()].GetUser(new System.Security.Principal.SecurityIdentifier(HttpContext.Current.Session["_globalUser"].ToString()), true);
                    _userName = user.UserName.ToString();
                }
             }
            return _userName;
                
        }
    }

    public int ColumnCount
    {
        get
        {
            return _columnCount;
        }
        set
        {
            _columnCount = value;
        }
    }

    /// <summary>
    /// Domain
    /// </summary>
    public string Domain
    {
        get
        {
            return _domain;
        }
        set
        {
            _domain = value;
        }
    }

    /// <summary>
    /// EnvironmentId
    /// </summary>
    public string EnvironmentId
    {
        get
        {
            return _environmentId;
        }
        set
        {
            _environmentId = value;
        }
    }

    /// <summary>
    /// EnvironmentName
    /// </summary>
    public string EnvironmentName
    {
        get
        {
            return _environmentName;
        }
        set
        {
            _environmentName = value;
        }
    }

    /// <summary>
    /// TemplateName
    /// </summary>
    public string TemplateName
    {
        get
        {
            return _templateName;
        }
        set
        {
            _templateName = value;
        }
    }

    /// <summary>
    /// ConnString
    /// </summary>
    public string ConnString
    {
        get
        {
            return _connString;
        }
        set
        {
            _connString = value;
        }
    }

    /// <summary>
    /// ServerPort
    /// </summary>
    public string ServerPort
    {
        get
        {
            return _serverPort;
        }
        set
        {
            _serverPort = value;
        }
    }

    /// <summary>
    /// ServerName
    /// </summary>
    public string ServerName
    {
        get
        {
            return _serverName;
        }
        set
        {
            _serverName = value;
        }
    }

    /// <summary>
    /// Appends every key followed by ";", so keys "Read" and "Write" give "Read;Write;" with a
    /// trailing separator. An empty dictionary gives "".
    /// </summary>
    public string ActionKeys
    {
        get
        {
            if (_actions != null)
            {
                StringBuilder returnkeys = new StringBuilder();
                foreach (KeyValuePair<string, string> _action in _actions)
                {
                    returnkeys.Append(_action.Key + ";");
                }
                return returnkeys.ToString();
            }
            else return string.Empty;
        }
    }

    /// <summary>
    /// Walks the same dictionary in the same way as ActionKeys. While Actions is unchanged, the Nth
    /// value here belongs to the Nth key there.
    /// </summary>
    public string ActionValues
    {
        get
        {
            if (_actions != null)
            {

                StringBuilder returnValues = new StringBuilder();
                foreach (KeyValuePair<string, string> _action in _actions)
                {
                    returnValues.Append(_action.Value + ";");
                }
                return returnValues.ToString();
            }
            else
                return string.Empty;
        }
    }

    public string ActionType
    {
        get
        {
            return _actionType;
        }
        set
        {
            _actionType = value;
        }
    }
    #endregion
    #region Page_Load

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {


            if (!String.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                Dictionary<string, string> queryString = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                EnvironmentUnpackageData data = new EnvironmentUnpackageData(queryString);
                ServerName = data.ServerName;
                ServerPort = data.ServerPort;
                ConnString = data.ConnString;
                EnvironmentId = data.EnvironmentId;
                EnvironmentName = data.EnvironmentName;
                TemplateName = data.TemplateName;
                Domain = data.Domain;

                // uint.Parse throws if ServerPort is null or not numeric. The catch below then
                // logs the error, and the buttons and breadcrumb are not set.
                string connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
                SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer _managementServer = new SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer(connectionString, false);
                Actions = _managementServer.GetObjectManagementNames();

                // Records how many action names the server returned, for example 3 for three
                // names.
                ColumnCount = Actions.Count;
            }
            // Each button appends one entry to each of the six TopButtonBar lists, in the same
            // order. This keeps the lists aligned by position, and skipping one Add for a button
            // would shift every later button.
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showK2UserPopup()");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnSave");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/save.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnSave);
            TopButtonBar1.OnClick.Add("javascript:saveActionData(false)");
            TopButtonBar1.IsSearch.Add(false);


            // Only the server, template and environment text is HTML-encoded. The resource headers
            // are inserted as they are. For server "srv" on port "5555" this gives "srv:5555 >
            // [library header] > [template] > [environment] > [permissions header]". Without
            // "xdata" the first part is just ":".
            lblEnvironmentActions.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentLibrary").ToString() + " > " + HttpUtility.HtmlEncode(TemplateName) + " > " + HttpUtility.HtmlEncode(EnvironmentName) + " > " + GetGlobalResourceObject("Management", "hdrPermissions").ToString();
        }
        catch (Exception ex)
        {
            // Only ex.Message is logged. The page still renders with whatever was set before the
            // failure.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management", "Manage Environment Permissions", ex.Message, Logging.LogType.Error);
        }
    }

    #endregion
}
