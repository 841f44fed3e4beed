/*
 * ASP.NET page code-behind; its Page_Load handler is empty.
 */
namespace SourceCode.BeltaTia.Directives.K2Rules
{
    using System;
    using System.Web.UI;

    public class K2IfStatement : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
