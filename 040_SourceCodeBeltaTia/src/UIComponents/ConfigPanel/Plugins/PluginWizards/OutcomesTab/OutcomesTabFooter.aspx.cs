/*
 * Page class for the outcomes tab footer; its Page_Load is empty, so loading the page runs no
 * server-side code of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.OutcomesTab
{
    public class OutcomesTabFooter : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
