/*
 * Response that pairs a workflow's descriptive information with its schema, which is carried as a
 * string.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowDataResponse
    {
        [JsonProperty(PropertyName = "workflowInfo", Order = 1)]
        public WorkflowDefinition WorkflowInfo { get; set; }

        [JsonProperty(PropertyName = "workflowSchema", Order = 2)]
        public string WorkflowSchema { get; set; }
    }
}
