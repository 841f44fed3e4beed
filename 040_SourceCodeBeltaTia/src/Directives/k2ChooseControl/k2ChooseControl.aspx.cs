/*
 * ASP.NET page code-behind; its Page_Load handler is empty.
 */
namespace SourceCode.BeltaTia.directives.k2ChooseControl
{
    using System;
    using System.Web.UI;

    public class k2ChooseControl : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
