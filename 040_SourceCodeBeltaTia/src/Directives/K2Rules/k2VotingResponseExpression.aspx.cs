/*
 * ASP.NET page code-behind; its Page_Load handler is empty.
 */
namespace SourceCode.BeltaTia.directives.k2Rules
{
    using System;
    using System.Web.UI;

    public class k2VotingResponseExpression : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
