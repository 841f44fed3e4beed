/*
 * Lightweight identifying record for one workflow, serialized with ordered camel-case names.
 * Setters are internal, so only this assembly fills the values.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowLabel
    {
        [JsonProperty(PropertyName = "id", Order = 1)]
        public int Id { get; internal set; }

        /// <summary>
        /// DefaultVersionId is separate from Id, so a label and its default version are identified
        /// independently.
        /// </summary>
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
