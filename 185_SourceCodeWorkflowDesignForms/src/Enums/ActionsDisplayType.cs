/*
 * Three choices for presenting workflow actions: strip, existing control, or configure later.
 */
namespace SourceCode.Workflow.Design.Forms.Enums
{
    /// <summary>
    /// 
    /// </summary>
    public enum ActionsDisplayType
    {
        WorkflowStrip,
        ExistingControl,
        ConfigureLater
    }

}
