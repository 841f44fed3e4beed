/*
 * Page class ConfigureFolio; its empty Page_Load adds no server-side behaviour on load.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.Smartforms
{
    public class ConfigureFolio : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
