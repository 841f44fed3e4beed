/*
 * Prepares a user-picker page. Page_Load reads the target server and port and two user values from
 * the query string, URL-encodes the user values into public properties, and configures UserFilter1
 * so that one entry is picked while group and role lookups are off. OnPreInit runs before any
 * other page event and turns off browser, proxy and server caching, so each visit reads the query
 * string again.
 */
using System;

public partial class Management_Plugins_K2Server_Pages_ActInstRights : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _originalDestination;
    private string _destinationUser;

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
    public string DestinationUser
    {
        get { return _destinationUser; }
        set { _destinationUser = value; }
    }
    public string OriginalDestination
    {
        get { return _originalDestination; }
        set { _originalDestination = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        HostServerName = Request.QueryString["server"];
        HostServerPort = Request.QueryString["port"];
        // HttpUtility.UrlEncode turns spaces into "+" and reserved characters into %xx escapes, so
        // "DOMAIN\jo smith" is stored as "DOMAIN%5cjo+smith".
        OriginalDestination = System.Web.HttpUtility.UrlEncode(Request.QueryString["origUser"]);
        DestinationUser = System.Web.HttpUtility.UrlEncode(Request.QueryString["destinationUser"]);

        UserFilter1.HostServerName = HostServerName;
        UserFilter1.HostServerPort = HostServerPort;
        
        UserFilter1.ShowUserFilter = true;
        UserFilter1.ShowRoleFilter = true;
        UserFilter1.ShowGroupFilter = true;
        UserFilter1.ShowEmailFilter = true;
        UserFilter1.ShowIncludeExclude = false;
        UserFilter1.IncludeFieldType = true;
        UserFilter1.IsParentControl = false;
        // IsRadio is true, ExcludeGroups is set, and group and role searches are disabled, so the
        // control is set up for picking a single entry without group or role lookups.
        UserFilter1.IsRadio = true;
        UserFilter1.RelativePath = "../../../../";
        UserFilter1.ShowRibbonBar = true;
        UserFilter1.HideSelectAndClear = true;
        UserFilter1.ExcludeGroups = true;
        UserFilter1.SearchOnRoles = false;
        UserFilter1.DisableGroupSearch = true;
        UserFilter1.DisableRoleSearch = true;
    }

    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        // Expires is measured in minutes, so -1 marks the response as already expired.
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
