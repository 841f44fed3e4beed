/*
 * ASP.NET Web Forms page class; the Page_Load handler takes no action.
 */
using System;

namespace SourceCode.BeltaTia.directives.k2Scrollbar
{
    public class k2Scrollbar : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
