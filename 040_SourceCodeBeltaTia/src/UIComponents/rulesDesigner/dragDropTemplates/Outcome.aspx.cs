/*
 * Page class outcome, a drag-drop template; its Page_Load is empty, so no server code runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.uiComponents.rulesDesigner.dragDropTemplates
{
    public class outcome : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
