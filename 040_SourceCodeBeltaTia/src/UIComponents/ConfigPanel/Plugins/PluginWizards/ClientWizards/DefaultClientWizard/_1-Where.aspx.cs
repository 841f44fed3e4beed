/*
 * Page class Page1 for this client wizard step; its Page_Load is empty, so no server logic runs.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.ClientWizards.DefaultClientWizard
{
    public class Page1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
