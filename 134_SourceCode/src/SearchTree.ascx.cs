/*
 * A search tree user control whose load handler does nothing. It keeps no state and calls none of
 * the services it imports.
 */
#region Using Directives
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Common;
using System.Xml.Xsl;
using System.Xml.XPath;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Management;
using SourceCode.Categories.Client;
using SourceCode.WorkSpace.Web.Helpers;
#endregion

/// <summary>
/// search tree user control
/// </summary>
public partial class PageDesigner_SearchTree : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
