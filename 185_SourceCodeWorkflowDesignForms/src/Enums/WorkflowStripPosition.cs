/*
 * Two positions for the workflow strip, top or bottom; top is the default value.
 */
namespace SourceCode.Workflow.Design.Forms.Enums
{
    /// <summary>
    /// 
    /// </summary>
    public enum WorkflowStripPosition
    {
        top,
        bottom
    }

}
