/*
 * Fetches a WorkflowManagementServer from ConnectionClass on every call and returns its process
 * instances matching the given filter.
 */
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Facades
{
    public class WorkflowManagerFacade : IWorkflowManagerFacade
    {

        /// <summary>
        /// Virtual, so a derived class can override the server call.
        /// </summary>
        public virtual ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter)
        {
            WorkflowManagementServer manager = ConnectionClass.GetWorkflowManager(false);
            return manager.GetProcessInstancesAll(filter);
        }

    }
}
