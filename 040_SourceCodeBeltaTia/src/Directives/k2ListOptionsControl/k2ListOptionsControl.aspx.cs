/*
 * ASP.NET Web Forms page class whose Page_Load handler performs no work at all.
 */
using System;
using System.Web.UI;

namespace SourceCode.BeltaTia.directives.k2ListOptionsControl
{
    public class k2ListOptionsControl : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
