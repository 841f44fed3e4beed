/*
 * Page class SetFolioConfiguration; its Page_Load is empty, so loading the page runs no
 * server-side logic.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.CustomWizards.SetFolioWizard
{
    public class SetFolioConfiguration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
