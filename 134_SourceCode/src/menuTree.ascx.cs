/*
 * A menu user control that exposes layout settings as strings. On load it passes currentPage to
 * the embedded category tree as its page type, before the tree's own load handler runs.
 */
#region Using Directives
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.WorkSpace.Web.Helpers;


#endregion

/// <summary>
/// menu user control
/// </summary>
public partial class PageDesigner_menuTree : System.Web.UI.UserControl
{
    public string PagePath = "../";
    public string currentPage = "";
    public string PageHeader = "true";
    public string setWidth = "270px";

    public string MenuCollapseFunction = "getMenuname";
    protected void Page_Load(object sender, EventArgs e)
    {
        CategoryTree1.pageType = currentPage;
    }
}
