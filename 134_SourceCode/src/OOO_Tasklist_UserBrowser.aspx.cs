/*
 * Sets up the TasklistUsers picker from the query string. Fixed display options come first, then
 * the host name, port and domain as given, then the TYPE value, which picks the client-side OK
 * function and the title. ClientID is escaped with JavaScriptStringEncode before it goes into the
 * single-quoted argument of that function call. The private-backed properties only hold values,
 * and only TasklistUsersTitle is set here.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class OOO_Tasklist_UserBrowser : System.Web.UI.Page
{
    private string _domain;
    private string _hostServerName;
    private string _hostServerPort;
    private string _connectionString;
    private string _searchFilter;
    private string _user;
    private string _group;
    private string _tasklistUsersTitle;

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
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

    public string ConnectionString
    {
        get { return _connectionString; }
        set { _connectionString = value; }
    }

    public string SearchFilter
    {
        get { return _searchFilter; }
        set { _searchFilter = value; }
    }

    public string User
    {
        get { return _user; }
        set { _user = value; }
    }

    public string Group
    {
        get { return _group; }
        set { _group = value; }
    }

    public string TasklistUsersTitle
    {
        get { return _tasklistUsersTitle; }
        set { _tasklistUsersTitle = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // These options apply to every TYPE; the branches below override only OKFunction, the
        // title and IsRadio.
        TasklistUsers.ShowUserFilter = true;
        TasklistUsers.ShowGroupFilter = true;
        TasklistUsers.ShowEmailFilter = true;
        TasklistUsers.ShowIncludeExclude = false;
        TasklistUsers.IncludeFieldType = true;
        TasklistUsers.IsParentControl = false;
        TasklistUsers.IsRadio = false;
        TasklistUsers.RelativePath = "../";
        TasklistUsers.ShowRibbonBar = true;
        TasklistUsers.ExcludeGroups = true;

        // Missing parameters arrive as null and are passed on unchanged.
        TasklistUsers.HostServerName = Request.QueryString["HOSTSERVERNAME"];
        TasklistUsers.HostServerPort = Request.QueryString["HOSTSERVERPORT"];
        TasklistUsers.Domain = Request.QueryString["DOMAIN"];
        // An unknown or missing TYPE leaves OKFunction as the control's own value and
        // TasklistUsersTitle null.
        if(Request.QueryString["TYPE"] == "OOOForwardAllUsers")
        {
            TasklistUsers.OKFunction = "defaultOOOUserBrowserOK_Click('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["ClientID"]) + "');";
            // GetGlobalResourceObject returns null for a missing key, so the
            // titleOutOfOfficeUsersManagement resource must exist or ToString throws.
            TasklistUsersTitle = this.GetGlobalResourceObject("Management", "titleOutOfOfficeUsersManagement").ToString();
        }
        else if (Request.QueryString["TYPE"] == "OOOExceptionPopupUsers")
        {
            TasklistUsers.OKFunction = "OOOExceptionPopupBrowserOK_Click('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["ClientID"]) + "');";
            TasklistUsersTitle = this.GetGlobalResourceObject("Management", "titleOutOfOfficeUsersManagement").ToString();
        }
        else if (Request.QueryString["TYPE"] == "GetDelegateUsers")
        {
            // The delegate and redirect pickers turn IsRadio on and show an empty title.
            TasklistUsers.OKFunction = "OK_DelegateUsers('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["ClientID"]) + "')";
            TasklistUsersTitle = "";
            TasklistUsers.IsRadio = true;
        }
        else if (Request.QueryString["TYPE"] == "Redirect")
        {
            TasklistUsers.OKFunction = "OK_Redirect('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["ClientID"]) + "')";
            TasklistUsersTitle = "";
            TasklistUsers.IsRadio = true;
        }
    }
}
