/*
 * ASP.NET page code-behind; its Page_Load handler is empty.
 */
namespace SourceCode.BeltaTia.Directives.K2StackPanel.K2TextBox
{
    using System;
    using System.Web.UI;

    public class K2TextBox : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
