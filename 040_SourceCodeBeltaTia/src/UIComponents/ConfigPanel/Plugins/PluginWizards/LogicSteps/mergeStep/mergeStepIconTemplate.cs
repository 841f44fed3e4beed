/*
 * ASP.NET page code-behind; Page_Load is empty, so all content comes from markup.
 */
namespace SourceCode.BeltaTia.uiComponents.configPanel.plugins.pluginWizards.logicSteps.mergeStep
{
    using System;
    using System.Web.UI;

    public class mergeStepIconTemplate : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
