/*
 * Configures the Users1 picker on each load from the server and port query values: user, group and
 * email filters are shown, IsRadio is off, group and role searching are disabled, and OKFunction
 * is set to the script call AddZoneUsersToMainGrid().
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_K2Server_Pages_ZoneUsersAdd : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Users1.HostServerName = Request.QueryString["server"];
        Users1.HostServerPort = Request.QueryString["port"];
        Users1.ShowUserFilter = true;
        Users1.ShowGroupFilter = true;
        Users1.ShowEmailFilter = true;
        Users1.IncludeFieldType = true;
        Users1.IsRadio = false;
        Users1.ShowIncludeExclude = false;
        Users1.IsParentControl = false;
        Users1.RelativePath = "../../../../";
        Users1.OKFunction = "AddZoneUsersToMainGrid();";
        Users1.ShowRibbonBar = true;
        Users1.DisableGroupSearch = true;
        Users1.DisableRoleSearch = true;
    }
}
