/*
 * Page class Page1 for event settings; its Page_Load is empty, so no server logic runs.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.Settings.EventSettings
{
    public class Page1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
