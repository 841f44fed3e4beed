/*
 * Configures the UserFilter1 control on every load from the server and port query values: user,
 * role, group and email filters are shown, include/exclude is hidden, role and group searching are
 * disabled, groups are excluded and IsRadio is on.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_K2Server_Pages_WorklistRedir : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        UserFilter1.HostServerName = Request.QueryString["server"];
        UserFilter1.HostServerPort = Request.QueryString["port"];
        // Domain is given an empty string rather than being left null.
        UserFilter1.Domain = "";
        UserFilter1.ShowUserFilter = true;
        UserFilter1.ShowRoleFilter = true;
        UserFilter1.ShowGroupFilter = true;
        UserFilter1.ShowEmailFilter = true;
        UserFilter1.ShowIncludeExclude = false;
        UserFilter1.IncludeFieldType = true;
        UserFilter1.IsParentControl = false;
        UserFilter1.IsRadio = true;
        UserFilter1.RelativePath = "../../../../";
        UserFilter1.ShowRibbonBar = true;
        UserFilter1.HideSelectAndClear = true;
        UserFilter1.ExcludeGroups = true;
        UserFilter1.DisableRoleSearch = true;
        UserFilter1.DisableGroupSearch = true;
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
