/*
 * Activity priorities where high is 0, so the default value is high.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum ActivityPriorityTypes { high = 0, med = 1, low = 2 }
}
