/*
 * ASP.NET Web Forms page class; its Page_Load handler is empty and does nothing.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.configPanel.plugins.pluginWizards.taskStep
{
    public class taskStepBasicTaskForm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
