/*
 * Carries the data of a workflow server event for serialization and schema examples. It shares
 * most of its fields with the Task model, but has no actions or form URL. Data fields and item
 * references are held as JObjects and also exposed as JSON text. CreateExample builds the sample
 * document through the SchemaProvider base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Discovery;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class ServerEventDataResponse : SchemaProvider
    {
        [JsonProperty(PropertyName = "serialNumber", Order = 1)]
        public string SerialNumber { get; internal set; }
        /// <summary>
        /// JsonIgnore keeps this out of the serialized output even though it also has a
        /// JsonProperty name and order.
        /// </summary>
        [JsonProperty(PropertyName = "workflowID", Order = 2)]
        [JsonIgnore]
        public int WorkflowID { get; set; }
        [JsonProperty(PropertyName = "workflowName", Order = 3)]
        public string WorkflowName { get; set; }
        [JsonProperty(PropertyName = "workflowDisplayName", Order = 4)]
        public string WorkflowDisplayName { get; set; }
        [JsonProperty(PropertyName = "workflowCategory", Order = 5)]
        public string WorkflowCategory { get; set; }
        [JsonProperty(PropertyName = "workflowInstanceID", Order = 6)]
        public int WorkflowInstanceID { get; set; }
        [JsonProperty(PropertyName = "workflowInstanceFolio", Order = 7)]
        public string WorkflowInstanceFolio { get; set; }
        [JsonProperty(PropertyName = "activityInstanceID", Order = 8)]
        public int ActivityInstanceID { get; set; }
        [JsonProperty(PropertyName = "activityInstanceDestinationID", Order = 9)]
        public int ActivityInstanceDestinationID { get; set; }
        [JsonProperty(PropertyName = "activityName", Order = 10)]
        public string ActivityName { get; set; }
        [JsonProperty(PropertyName = "eventName", Order = 11)]
        public string EventName { get; set; }
        [JsonProperty(PropertyName = "eventDescription", Order = 12)]
        public string EventDescription { get; set; }
        /// <summary>
        /// Also excluded from output by JsonIgnore, like WorkflowID.
        /// </summary>
        [JsonProperty(PropertyName = "originator", Order = 13)]
        [JsonIgnore]
        public User Originator { get; set; }
        [JsonProperty(PropertyName = "eventInstance", Order = 14)]
        public IEventInstance EventInstance { get; internal set; }
        [JsonProperty(PropertyName = "dataFields", Order = 15)]
        public JObject WorkfowInstanceDataFieldsJson { get; set; }
        [JsonProperty(PropertyName = "xmlFields", Order = 16)]
        public IEnumerable<UserDefinedXmlField> WorkflowInstanceXmlFields { get; set; }
        [JsonProperty(PropertyName = "itemReferences", Order = 17)]
        public JObject ItemReferencesJson { get; set; }
        /// <summary>
        /// Repeats the data fields as a JSON text string, which Newtonsoft indents by default. It
        /// is null when the JObject is null; ItemReferencesString below works the same way.
        /// </summary>
        [JsonProperty(PropertyName = "workflowInstanceDataFieldsString", Order = 18)]
        public string WorkflowInstanceDataFieldsString { get { return this.WorkfowInstanceDataFieldsJson?.ToString(); } }
        [JsonProperty(PropertyName = "itemReferencesString", Order = 19)]
        public string ItemReferencesString { get { return this.ItemReferencesJson?.ToString(); } }
        [JsonProperty(PropertyName = "viewFlowURL", Order = 20)]
        public string ViewFlowURL { get; set; }
        /// <summary>
        /// Passes null and true to the base example builder, while Task calls it with no arguments.
        /// </summary>
        public override object CreateExample()
        {
            return GetSwaggerExample<ServerEventDataResponse>(null, true);
        }
    }
}
