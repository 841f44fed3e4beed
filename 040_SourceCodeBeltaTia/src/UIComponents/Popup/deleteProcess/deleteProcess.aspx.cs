/*
 * Page class deleteProcess; its Page_Load is empty, so loading the page runs no server-side code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.uiComponents.popup.deleteProcess
{
    public class deleteProcess : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
