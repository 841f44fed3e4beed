/*
 * ASP.NET page code-behind with an empty Page_Load and a form1 HtmlForm field.
 */
namespace SourceCode.BeltaTia.uiComponents.concierge.skeletons
{
    using System;
    using System.Web.UI;

    public class workflowDesigner : Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
