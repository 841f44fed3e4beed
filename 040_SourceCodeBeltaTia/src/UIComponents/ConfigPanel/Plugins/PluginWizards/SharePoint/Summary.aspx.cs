/*
 * Page class Summary for this wizard; its empty Page_Load adds no server behaviour.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.SharePoint
{
    public class Summary : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
