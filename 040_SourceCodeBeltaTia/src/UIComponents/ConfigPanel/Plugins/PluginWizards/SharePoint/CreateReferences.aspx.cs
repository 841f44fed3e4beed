/*
 * Page class CreateReferences; its Page_Load is empty, so no server-side logic runs on load.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.SharePoint
{
    public class CreateReferences : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
