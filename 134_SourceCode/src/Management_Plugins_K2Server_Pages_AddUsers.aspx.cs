/*
 * Configures the Users1 picker with the server and port from the query string. User, group and
 * email filters are shown, role search is off, and more than one entry can be chosen. Its OK
 * action calls the client function btnDeltaOKSOUM_Click(true). OnPreInit disables caching.
 */
using System;

public partial class Management_Plugins_K2Server_Pages_AddUsers : System.Web.UI.Page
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
        // IsRadio is false here, unlike the single-choice radio mode used in the ActInstRights
        // picker.
        Users1.IsRadio = false;
        Users1.DisableRoleSearch = true;
        Users1.RelativePath = "../../../../";
        Users1.OKFunction = "btnDeltaOKSOUM_Click(true)";
        Users1.HelpID = "35812";
        Users1.ShowRibbonBar = true;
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
