/*
 * Wizard page whose empty handler is named Page3_Load, which AutoEventWireup does not bind to
 * Load.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.ClientWizards.SharePointClientWizard
{
    public class Page3 : System.Web.UI.Page
    {
        protected void Page3_Load(object sender, EventArgs e)
        {

        }
    }
}
