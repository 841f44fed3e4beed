/*
 * Prepares a process-rights page for users and groups. Page_Load reads the target server from the
 * query string, writes an HTML-encoded breadcrumb, configures the UserFilter1 search control and
 * adds Search and View Details buttons. Query data arrives either as a plain Data parameter or as
 * an xdata parameter that Management.DeserializeQueryString turns into a dictionary, and only
 * xdata supplies HostServerName and HostServerPort. Most process and server properties persist
 * through ViewState so they survive postbacks.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using SourceCode.Management.Plugins.K2Server;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using WSXML = SourceCode.WorkSpace.Web.Xml;
using WSBOL = SourceCode.WorkSpace.Web.BOL;
using K2 = SourceCode.Management.Plugins.K2Server;
using System.Web.UI.HtmlControls;
public partial class Management_Plugins_K2Server_Pages_UsersGroups : System.Web.UI.Page
{
    /// <summary>
    /// Backing field for Counter; it starts at 0 and is overwritten from the UserCounter ViewState
    /// entry whenever Counter is read.
    /// </summary>
    private long _gridCounter = 0;
    #region Properties

    private string _currentProcess;
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _processFolder;
    private string _processName;
    private int _procSetId;
    private string _domain;
    private string _hostServerName;
    private string _hostServerPort;

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string CurrentProcess
    {
        get { return _currentProcess; }
        set { _currentProcess = value; }
    }

    /// <summary>
    /// The ViewState-backed properties below share one pattern. The setter writes both ViewState
    /// and the field, and the getter re-reads ViewState, so a value set on one request is seen
    /// again on postback. If the entry is absent, ToString on null throws, the empty catch swallows
    /// it, and the field's current value is returned (null or 0 on a new request).
    /// </summary>
    public int ProcSetId
    {
        get
        {
            try
            {
                // A stored value that int.Parse rejects also falls into the catch, leaving the
                // previous field value.
                _procSetId = int.Parse(ViewState["ProcSetId"].ToString());
            }
            catch { };
            return _procSetId;
        }
        set
        {
            ViewState["ProcSetId"] = value;
            _procSetId = value;
        }
    }
    public string ProcessName
    {
        get
        {
            try
            {
                _processName = ViewState["ProcessName"].ToString();
            }
            catch { };
            return _processName;
        }
        set
        {
            ViewState["ProcessName"] = value;
            _processName = value;
        }
    }

    public string ProcessFolder
    {
        get
        {
            try
            {
                _processFolder = ViewState["ProcessFolder"].ToString();
            }
            catch { };
            return _processFolder;
        }
        set
        {
            ViewState["ProcessFolder"] = value;
            _processFolder = value;
        }
    }

    public string ConnString
    {
        get
        {
            try
            {
                _connString = ViewState["ConnString"].ToString();
            }
            catch { };
            return _connString;
        }
        set
        {
            ViewState["ConnString"] = value;
            _connString = value;
        }
    }
    public string ServerPort
    {
        get
        {
            try
            {
                _serverPort = ViewState["ServerPort"].ToString();
            }
            catch { };
            return _serverPort;
        }
        set
        {
            ViewState["ServerPort"] = value;
            _serverPort = value;
        }
    }
    public string ServerName
    {
        get
        {
            try
            {
                _serverName = ViewState["ServerName"].ToString();
            }
            catch { };
            return _serverName;
        }
        set
        {
            ViewState["ServerName"] = value;
            _serverName = value;
        }
    }


    public long Counter
    {
        get
        {
            try
            {
                _gridCounter = long.Parse(ViewState["UserCounter"].ToString());
            }
            catch { };
            return _gridCounter;
        }
        set
        {
            ViewState["UserCounter"] = value;
            _gridCounter = value;
        }
    }

    /// <summary>
    /// Unlike the properties above, the host server values are plain fields, so Page_Load has to
    /// set them again on every request, postbacks included.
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

    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {
        K2OtherItem K2Item = null;
        Dictionary<string, string> QueryString = null;
        // A non-empty Data parameter selects the plain form, with Name taken as is. Otherwise Name
        // is passed through EncodeText.Decode64 and xdata is deserialized.
        if (!String.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            K2Item = new K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
        }
        else
        {
            QueryString = Management.DeserializeQueryString(this.Request.QueryString["xdata"]);
            K2Item = new K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), QueryString);
        }

        // QueryString stays null on the Data path, so HostServerName and HostServerPort remain
        // null there and the breadcrumb shows only the colon.
        if (QueryString != null)
        {
            HostServerName = QueryString["HostServerName"];
            HostServerPort = QueryString["HostServerPort"];
        }

        // The Functional view leads the breadcrumb with host:port. Any other view, including a
        // missing viewType, puts the server label first and uses ServerName and ServerPort from
        // ViewState. Request values are HTML-encoded because Label.Text is rendered as raw markup.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblUserMgmnt.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + GetGlobalResourceObject("Management", "bcUsersGroups") + " > " + GetGlobalResourceObject("Management", "bcProcessRights");
        }
        else
        {
            lblUserMgmnt.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "bcUsersGroups") + " > " + GetGlobalResourceObject("Management", "bcProcessRights");
        }

        UserFilter1.HostServerName = HostServerName;
        UserFilter1.HostServerPort = HostServerPort;
        UserFilter1.Domain = Domain;
        UserFilter1.ShowUserFilter = true;
        UserFilter1.ShowRoleFilter = true;
        UserFilter1.ShowGroupFilter = true;
        UserFilter1.ShowEmailFilter = true;
        UserFilter1.ShowIncludeExclude = false;
        UserFilter1.IsParentControl = true;
        UserFilter1.IncludeFieldType = true;
        UserFilter1.IsRadio = true;
        UserFilter1.RelativePath = "../../../../";
        UserFilter1.ShowRibbonBar = false;
        UserFilter1.EnableContentPageLayout = true;
        UserFilter1.ShowRoleSearch = false;

        // Each button appends one value to each of the bar's lists (_ID, Image, Label, OnClick,
        // Disabled, IsSearch), so the lists grow together.
        TopButtonBar1._ID.Add("btnAdd");
        TopButtonBar1.Image.Add("../../../Images/gosearch.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSearch);
        // Without a custom FindMethod, the click builds a Find call from the filter settings.
        // bool.ToString yields "True" or "False", so with the values set above it reads
        // Find('True', 'True', 'True', '<IncludeObjectSID>','../../../../').
        if (UserFilter1.FindMethod == null)
        {
            TopButtonBar1.OnClick.Add("javascript:Find('" + UserFilter1.IsParentControl.ToString() + "', '" + UserFilter1.IncludeFieldType.ToString() + "', '" + UserFilter1.IsRadio.ToString() + "', '" + UserFilter1.IncludeObjectSID.ToString() + "','" + UserFilter1.RelativePath + "');");
        }
        else
        {
            TopButtonBar1.OnClick.Add(UserFilter1.FindMethod);
        }
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnViewDetails");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:ShowUserDetailsPopup();");
        TopButtonBar1.Image.Add("../../../../Images/edit.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnViewDetails);
        TopButtonBar1.IsSearch.Add(false);
    }

    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
