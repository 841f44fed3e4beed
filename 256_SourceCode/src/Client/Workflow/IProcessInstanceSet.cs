/*
 * A queryable set of workflow tasks that can also start a process instance.
 */
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Workflow
{ public interface IProcessInstanceSet : IOrderedQueryable<IWorkflowTask>
    {
        IProcessInstance Start(IProcessInstance processInstance);
    }
}
