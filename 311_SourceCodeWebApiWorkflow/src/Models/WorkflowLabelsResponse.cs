using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    /// <summary>
    /// Response wrapper for a list of workflows; Workflows has a public setter, so it can be
    /// replaced.
    /// </summary>
    public class WorkflowLabelsResponse<T>
    {
        public WorkflowLabelsResponse()
        {
            Workflows = new List<T>();
        }

        /// <summary>Gets the number of items (of this paginated response).</summary>
        [JsonProperty(PropertyName = "itemCount", Order = 1)]
        public int ItemCount => this.Workflows?.Count ?? 0;

        /// <summary>Gets a list of all workflow objects.</summary>
        [JsonProperty(PropertyName = "workflows", Order = 2)]
        public List<T> Workflows { get; set; }
    }
}
