/*
 * ASP.NET page code-behind whose Page_Load handler has an empty body.
 */
namespace SourceCode.BeltaTia.Directives.K2PickerControl
{
    using System;
    using System.Web.Http;
    using System.Web.UI;

    public class K2PickerControl : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
