/*
 * Code-behind for a not-found error page whose load handler is empty.
 */
using System;
using System.Web;

namespace SourceCode.Forms.ErrorPages
{
    public class PageNotFound : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
