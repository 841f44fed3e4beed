/*
 * Page class WorkflowIntegration; its Page_Load is empty, so no server logic runs on load.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.Settings.ProcessSettings
{
    public class WorkflowIntegration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
