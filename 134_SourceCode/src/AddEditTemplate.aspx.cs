/*
 * Backs the AddEditTemplate page; Page_Load is empty, so no server-side work happens on load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_EnvironmentLibrary_Pages_AddEditTemplate : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
