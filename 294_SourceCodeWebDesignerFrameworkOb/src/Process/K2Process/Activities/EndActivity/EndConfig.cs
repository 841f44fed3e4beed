/*
 * Two end configurations: end is 1 and terminate is 2.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EndActivity
{
    public enum EndConfig { end = 1, terminate = 2 }
}
