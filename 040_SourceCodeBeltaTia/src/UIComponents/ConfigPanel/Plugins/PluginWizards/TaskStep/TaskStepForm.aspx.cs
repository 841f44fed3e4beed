/*
 * Page class TaskStepForm; its Page_Load is empty, so loading the page runs no server-side code of
 * its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UiComponents.ConfigPanel.Plugins.PluginWizards.TaskStep
{
    public class TaskStepForm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
