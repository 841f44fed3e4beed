/*
 * ASP.NET page code-behind; its Page_Load handler is empty, so all output comes from markup.
 */
namespace SourceCode.BeltaTia.uiComponents.configPanel.plugins.pluginWizards.settings.processSettings.formsProcess
{
    using System;
    using System.Web.UI;

    public class formProcessDefinition : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
