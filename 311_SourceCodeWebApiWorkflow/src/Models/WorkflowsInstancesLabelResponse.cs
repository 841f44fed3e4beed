using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models
{
    /// <summary>
    /// Response wrapper for a list of workflow instances.
    /// </summary>
    public class WorkflowsInstancesLabelResponse<T>
    {
        public WorkflowsInstancesLabelResponse()
        {
            // Starts empty so ItemCount is 0 until items are added.
            WorkflowInstances = new List<T>();
        }

        /// <summary>
        /// Gets the number of items (of this paginated response).
        /// </summary>
        public int ItemCount => WorkflowInstances?.Count ?? 0;

        /// <summary>
        /// Gets a list of workflow instance objects.
        /// </summary>
        public List<T> WorkflowInstances { get; internal set; }
    }
}
