/*
 * Pairs workflow metadata with its schema, serialized as workflowInfo and then workflowSchema; the
 * schema is carried as a string.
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
