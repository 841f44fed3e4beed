/*
 * Configures the Users1 picker from the server and port query-string values. It shows the user,
 * group and email filters, turns radio mode off, and names btnOKSOUM_Click(true); as its OK
 * action. OnPreInit turns off client, proxy and server caching before the rest of the lifecycle
 * runs.
 */
using System;
using System.Web;
using System.Web.UI;
using SourceCode.Management;

using SourceCode.Framework;


public partial class Management_Plugins_SmartBox_Pages_AddUsers : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        Users1.HostServerName = Request.QueryString["server"];
        Users1.HostServerPort = Request.QueryString["port"];
        Users1.ShowUserFilter = true;
        Users1.ShowGroupFilter = true;
        Users1.ShowEmailFilter = true;
        Users1.ShowIncludeExclude = false;
        Users1.IsParentControl = false;
        Users1.IncludeFieldType = true;
        Users1.IsRadio = false;
        Users1.RelativePath = "../../../../";
        Users1.OKFunction = "btnOKSOUM_Click(true);";
        Users1.ShowRibbonBar = true;
        Users1.DisableRoleSearch = true;
        Users1.HelpID = "35808";
    }

    protected override void OnPreInit(EventArgs e)
    {

        // These headers are set in OnPreInit, before any content is written, so no copy of this
        // page is kept by browsers, proxies or the server output cache.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
