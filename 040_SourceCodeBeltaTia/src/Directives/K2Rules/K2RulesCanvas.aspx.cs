/*
 * ASP.NET Web Forms page class; its Page_Load handler does nothing.
 */
using System;

namespace SourceCode.BeltaTia.Directives.K2Rules
{
    public class K2RulesCanvas : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
