/*
 * Three toolbox wizard kinds, explicitly numbered 1 to 3.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum WorkflowToolboxItemTypes { pluginWizard = 1, smartWizard = 2, smartObjectWizard = 3 }
}
