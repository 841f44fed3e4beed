/*
 * Page code-behind whose Page_Load is empty, so it adds no server-side behavior.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class Management_Plugins_K2Server_Pages_GotoActivity : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
