/*
 * ASP.NET Web Forms page class with a Page_Load handler that does nothing.
 */
using System;
using System.Web.UI;

namespace SourceCode.BeltaTia.directives.k2Badges
{
    public class k2MiniBadges : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
