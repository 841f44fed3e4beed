/*
 * Generic list wrapper for workflow results. The count is derived from the list on each read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowLabelsResponse<T>
    {
        public WorkflowLabelsResponse()
        {
            Workflows = new List<T>();
        }

        /// <summary>
        /// The count is 0 when Workflows has been set to null.
        /// </summary>
        [JsonProperty(PropertyName = "itemCount", Order = 1)]
        public int ItemCount => Workflows?.Count ?? 0;

        [JsonProperty(PropertyName = "workflows", Order = 2)]
        public List<T> Workflows { get; set; }
    }
}
