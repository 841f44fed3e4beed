/*
 * Code-behind for the server management page; its load handler does nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_EnvironmentLibrary_Pages_ServerMgmnt : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
