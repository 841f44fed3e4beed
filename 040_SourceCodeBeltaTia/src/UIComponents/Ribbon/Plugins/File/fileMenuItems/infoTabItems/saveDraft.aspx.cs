/*
 * Page class saveDraft for the info tab; its Page_Load is empty, so loading runs no server-side
 * code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.uiComponents.ribbon.plugins.file.fileMenuItems.infoTabItems
{
    public class saveDraft : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
