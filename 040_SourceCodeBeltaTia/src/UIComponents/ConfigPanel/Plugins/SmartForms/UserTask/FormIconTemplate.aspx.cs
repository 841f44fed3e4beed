/*
 * Page class FormIconTemplate; its Page_Load is empty, so loading the page runs no server-side
 * code of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.SmartForms.UserTask
{
    public class FormIconTemplate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
