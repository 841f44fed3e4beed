/*
 * Brings together the queryable task and process instance sets with a single SaveChanges call.
 */
namespace SourceCode.Client.Workflow
{
    /// <summary>
    /// The workflow context represents all workflow based API's.
    /// </summary>
    public interface IWorkflowContext
    {
        IWorkflowTaskSet Tasks { get; }

        IProcessInstanceSet ProcessInstances { get; }

        void SaveChanges();
    }
}
