/*
 * Page class Page1 for the first step of this event wizard; its Page_Load is empty, so the page
 * runs no server-side code on load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.CustomWizards.SmartObjectEventWizard
{
    public class Page1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
