/*
 * Page class for the set-data-fields configuration page; its Page_Load is empty, so no server-side
 * logic runs.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.CustomWizards.SetDataFieldsWizard
{
    public class SetDataFieldsConfiguration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
