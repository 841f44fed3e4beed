/*
 * Page class RemoveIntegrationResult whose only member, Page_Load, is empty, so loading runs no
 * server-side logic.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.Smartforms.Remove
{
    public class RemoveIntegrationResult : System.Web.UI.Page
    {
        #region protected methods
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        #endregion

    }
}
