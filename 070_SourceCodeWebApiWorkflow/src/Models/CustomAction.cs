using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class CustomAction
    {
        /// <summary>
        /// if the task was allocated to its user, send 1 if the task is batch allocatable, otherwise it can be 0.
        /// </summary>
        [JsonProperty(PropertyName = "batchable")]
        public bool Batchable { get; set; }

        /// <summary>
        /// Free-form text; nothing here parses or validates it.
        /// </summary>
        [JsonProperty(PropertyName = "metadata")]
        public string MetaData { get; set; }


        /// <summary>
        /// specifies the name of the custom action (ie: on approving a Purchase Order, the Action would be "Approve").
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
