/*
 * An error page with no server-side logic. Other pages redirect here when the session user is
 * missing or a permission check fails.
 */
#region Using Directives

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
using SourceCode.Hosting.Client.BaseAPI;


#endregion
public partial class Error : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
