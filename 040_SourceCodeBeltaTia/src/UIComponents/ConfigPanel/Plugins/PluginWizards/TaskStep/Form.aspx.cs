/*
 * Page class Form whose empty handler is named Form_Load, which AutoEventWireup does not bind to
 * Load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.TaskStep
{
    public class Form : System.Web.UI.Page
    {
        protected void Form_Load(object sender, EventArgs e)
        {

        }
    }
}
