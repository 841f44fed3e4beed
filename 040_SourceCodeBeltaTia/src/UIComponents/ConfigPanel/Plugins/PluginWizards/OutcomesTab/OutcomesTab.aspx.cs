/*
 * Page class for the outcomes tab; its empty Page_Load adds no server-side behaviour.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.OutcomesTab
{
    public class OutcomesTab : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
