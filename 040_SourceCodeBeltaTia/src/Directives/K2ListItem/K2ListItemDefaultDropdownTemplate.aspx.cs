/*
 * ASP.NET page code-behind whose Page_Load handler has an empty body.
 */
namespace SourceCode.BeltaTia.Directives.K2ListItem
{
    using System;
    using System.Web.UI;

    public class K2ListItemDefaultDropDownTemplate : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
