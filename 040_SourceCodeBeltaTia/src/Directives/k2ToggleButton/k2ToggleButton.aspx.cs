/*
 * ASP.NET page code-behind whose only member, k2Toggle_Load, has an empty body.
 */
namespace SourceCode.BeltaTia.Directives.k2ToggleButton
{
    using System;
    using System.Web.Http;
    using System.Web.UI;

    public class k2ToggleButton : Page
    {
        protected void k2Toggle_Load(object sender, EventArgs e) { }
    }
}
