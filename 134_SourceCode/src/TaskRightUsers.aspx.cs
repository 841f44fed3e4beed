/*
 * Configures the Users1 picker for choosing task-right users. The host server and port come
 * straight from the plain server and port query parameters. User and email search are on, while
 * group search and groups are off. IsRadio is false, and OK calls the client script
 * AddTaskUsersToMainGrid.
 */
using System;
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
public partial class Management_Plugins_K2Server_Pages_TaskRightUsers : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		Users1.HostServerName = Request.QueryString["server"];
		Users1.HostServerPort = Request.QueryString["port"];
		Users1.ShowUserFilter = true;
		Users1.ShowGroupFilter = false;
		Users1.ShowEmailFilter = true;
		Users1.ShowIncludeExclude = false;
		Users1.IncludeFieldType = true;
		Users1.IsParentControl = false;
		Users1.IsRadio = false;
		Users1.RelativePath = "../../../../";
		Users1.OKFunction = "AddTaskUsersToMainGrid();";
		Users1.ShowRibbonBar = true;
		Users1.ExcludeGroups = true;
		Users1.SearchOnRoles = true;
		Users1.DisableGroupSearch = true;
		Users1.HelpID = "35813";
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
