/*
 * Virtual wrapper over the workflow management connection, so code depending on
 * IWorkflowManagerFacade can fetch the process instances that match a filter, and subclasses can
 * override the call.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.Web.Api.Workflow.Facades
{
    public class WorkflowManagerFacade : IWorkflowManagerFacade
    {
        public WorkflowManagerFacade() : base() { }

        public virtual ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter) => ConnectionClass.GetWorkflowManager(false).GetProcessInstancesAll(filter);
    }
}
