/*
 * Page class for the sub-workflow configuration page; its Page_Load is empty, so no server-side
 * logic runs.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.CustomWizards.CallSubWorkflowWizard
{
    public class CallSubWorkflowConfiguration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
