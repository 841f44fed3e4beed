/*
 * Page class for the workflow canvas; its empty Page_Load leaves rendering to the page itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.UIComponents.Canvas
{
    public class WorkflowCanvas : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
