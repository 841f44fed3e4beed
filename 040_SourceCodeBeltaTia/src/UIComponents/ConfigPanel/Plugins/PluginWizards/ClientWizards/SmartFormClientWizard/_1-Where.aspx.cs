/*
 * Wizard page whose empty handler is named Page1_Load, which AutoEventWireup does not bind to
 * Load.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.ClientWizards.SmartFormClientWizard
{
    public class Page1 : System.Web.UI.Page
    {
        protected void Page1_Load(object sender, EventArgs e)
        {

        }
    }
}
