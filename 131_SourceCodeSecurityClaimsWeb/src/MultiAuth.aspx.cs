/*
 * Declares the MultiAuth page class, whose load handler contains no statements.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Security.Claims.Web
{
    public class MultiAuth : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
