/*
 * ASP.NET Web Forms page class whose Page_Load handler performs no work.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.configPanel.plugins.pluginWizards.taskStep
{
    public class taskReminders : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
