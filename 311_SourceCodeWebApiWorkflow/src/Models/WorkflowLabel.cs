/*
 * Summary record for one workflow in a listing, with camelCase JSON names in a fixed order;
 * internal setters let only this assembly fill it.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowLabel
    {
        [JsonProperty(PropertyName = "id", Order = 1)]
        public int Id { get; internal set; }

        [JsonProperty(PropertyName = "defaultVersionId", Order = 2)]
        public int DefaultVersionId { get; internal set; }

        [JsonProperty(PropertyName = "name", Order = 3)]
        public string Name { get; internal set; }

        [JsonProperty(PropertyName = "folder", Order = 4)]
        public string Folder { get; internal set; }

        [JsonProperty(PropertyName = "systemName", Order = 5)]
        public string SystemName { get; internal set; }
    }
}
