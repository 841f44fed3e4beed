/*
 * A user control whose only server-side work is to copy its own control ID into treeID on load, so
 * the public identifier matches the instance rather than the default value.
 */
#region Using Directives
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.Xslt;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.Configuration;
using System.Security.Principal;
using SourceCode.Categories.Client;
using SourceCode.Workflow.Client;
using System.Data.Common;
#endregion

public partial class Category_WebControl_CategoryPrivateTree : System.Web.UI.UserControl
{
    public string treeID = "CategoryPrivateTree1";

    protected void Page_Load(object sender, EventArgs e)
    {
        treeID = this.ID;
    }
}
