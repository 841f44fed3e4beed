using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    /// <summary>
    /// Narrows workflow management to a single query that returns all process instances matching a
    /// criteria filter.
    /// </summary>
    public interface IWorkflowManagerFacade
    {
        ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter);
    }
}
