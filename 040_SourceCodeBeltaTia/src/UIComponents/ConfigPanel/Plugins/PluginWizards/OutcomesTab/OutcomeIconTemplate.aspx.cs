/*
 * Page class for the outcome icon template; its empty Page_Load adds no server-side behaviour.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.OutcomesTab
{
    public class OutcomeIconTemplate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
