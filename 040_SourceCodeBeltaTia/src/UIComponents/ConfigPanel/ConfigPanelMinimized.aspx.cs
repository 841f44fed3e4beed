/*
 * Page class named ConfigPanel; its Page_Load is empty, so no server-side work happens on load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel
{
    public class ConfigPanel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
