/*
 * A repository set of IWorkflowTask items, adding no members of its own.
 */
namespace SourceCode.Client.Workflow
{
    public interface IWorkflowTaskSet : IRepositorySet<IWorkflowTask>
    {
    }
}
