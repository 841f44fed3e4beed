/*
 * Process priorities where high is 0, so high is the default value.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum ProcessPriorityTypes { high = 0, med = 1, low = 2 }
}
