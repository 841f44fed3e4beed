/*
 * Backs a page whose load handler runs no server-side logic.
 */
using System;

public partial class Management_Plugins_K2Server_Pages_AddServer : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
