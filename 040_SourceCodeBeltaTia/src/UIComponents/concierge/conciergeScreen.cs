/*
 * ASP.NET page code-behind; its Page_Load handler is empty.
 */
namespace SourceCode.BeltaTia.uiComponents.concierge
{
    using System;
    using System.Web.UI;

    public class conciergeScreen : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
