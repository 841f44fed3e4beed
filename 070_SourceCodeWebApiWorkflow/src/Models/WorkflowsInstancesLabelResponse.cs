/*
 * Generic wrapper for workflow instances, with a derived count. Its members carry no JsonProperty
 * names, so they serialize under the serializer's own naming.
 */
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowsInstancesLabelResponse<T>
    {
        public WorkflowsInstancesLabelResponse()
        {
            WorkflowInstances = new List<T>();
        }

        /// <summary>
        /// The count is 0 when the list is null.
        /// </summary>
        public int ItemCount => WorkflowInstances?.Count ?? 0;

        public List<T> WorkflowInstances { get; internal set; }
    }
}
