/*
 * Email priorities where med is 0, unlike ProcessPriorityTypes and ActivityPriorityTypes, where
 * high is 0.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email
{
    public enum EmailPriorityTypes { med = 0, low = 1, high = 2 }
}
