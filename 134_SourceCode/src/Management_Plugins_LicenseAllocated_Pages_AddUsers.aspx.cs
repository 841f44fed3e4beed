/*
 * Sets up the Users1 picker control when the add-users page loads. It copies the server and port
 * from the query string, turns on the user, group and email filters and the ribbon bar, and hides
 * include/exclude. It also sets multi-select mode, the relative path prefix, and the OK JavaScript
 * callback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

public partial class Management_Plugins_LicenseAllocated_Pages_AddUsers : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected Management_Users Users1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The raw "server" and "port" values are passed through unchecked; QueryString returns
        // null when a parameter is absent.
        Users1.HostServerName = Request.QueryString["server"];
        Users1.HostServerPort = Request.QueryString["port"];
        Users1.ShowUserFilter = true;
        Users1.ShowGroupFilter = true;
        Users1.ShowEmailFilter = true;
        Users1.ShowIncludeExclude = false;
        Users1.IsParentControl = false;
        Users1.IncludeFieldType = true;
        Users1.IsRadio = false;
        Users1.RelativePath = @"../../../../";
        Users1.OKFunction = "btnOKSOUM_Click(true);";
        Users1.ShowRibbonBar = true;
    }
}
