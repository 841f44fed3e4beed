/*
 * Declares the page's form and an empty load handler, so loading this page runs no server-side
 * logic of its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.SmartObjects.Services.SmartBox.Management;
public class Management_Plugins_SmartBox_Pages_SBServerManagement : System.Web.UI.Page
{
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
