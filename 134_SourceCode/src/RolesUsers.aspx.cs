/*
 * Configures the Users1 picker with the server and port from the query string. It shows user,
 * role, group and email filters and the include/exclude options, allows more than one entry to be
 * chosen, and turns role search off. Its OK action calls AddSOToGrid() on the client, and
 * OnPreInit disables caching.
 */
using System;
using System.Web;

public partial class Management_Plugins_HostServer_Pages_RolesUsers : System.Web.UI.Page
{
    private string _status;

    public string Status
    {
        get { return _status; }
        set { _status = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Users1.HostServerName = Request.QueryString["server"];
        Users1.HostServerPort = Request.QueryString["port"];

        Users1.ShowUserFilter = true;
        Users1.ShowRoleFilter = true;
        Users1.ShowGroupFilter = true;
        Users1.ShowEmailFilter = true;
        // Include/exclude is shown here, unlike in the AddUsers and ActInstRights pickers.
        Users1.ShowIncludeExclude = true;
        Users1.IsParentControl = false;
        Users1.IncludeFieldType = true;
        Users1.IsRadio = false;
        Users1.RelativePath = "../../../../";
        Users1.OKFunction = "AddSOToGrid()";
        Users1.ClientHeight = 148;
        Users1.ShowRibbonBar = true;
        Users1.DisableRoleSearch = true;
        Users1.HelpID = "35814";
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
