/*
 * Response model for a single worklist task, serialized by Json.NET with explicit camel-case names
 * and a fixed Order. Several typed members are marked JsonIgnore and exist only for server-side
 * use. Their JSON-visible counterparts are JObject properties and two read-only string projections
 * of them. The SchemaProvider base supplies the Swagger example through CreateExample.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class Task : SchemaProvider
    {
        [JsonProperty(PropertyName = "serialNumber", Order = 1)]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "status", Order = 2)]
        public WorklistStatus Status { get; set; }

        [JsonProperty(PropertyName = "taskStartDate", Order = 3)]
        public DateTime? TaskStartDate { get; set; }

        [JsonProperty(PropertyName = "sleepUntil", Order = 4)]
        public DateTime? SleepUntil { get; set; }

        [JsonProperty(PropertyName = "priority", Order = 5)]
        public int Priority { get; set; }

        [JsonProperty(PropertyName = "formURL", Order = 6)]
        public string FormURL { get; set; }

        [JsonProperty(PropertyName = "viewFlowURL", Order = 7)]
        public string ViewFlowURL { get; set; }

        [JsonProperty(PropertyName = "workflowID", Order = 8)]
        public int WorkflowID { get; set; }

        [JsonProperty(PropertyName = "workflowName", Order = 9)]
        public string WorkflowName { get; set; }

        [JsonProperty(PropertyName = "workflowDisplayName", Order = 10)]
        public string WorkflowDisplayName { get; set; }

        [JsonProperty(PropertyName = "workflowCategory", Order = 11)]
        public string WorkflowCategory { get; set; }

        [JsonProperty(PropertyName = "workflowInstanceID", Order = 12)]
        public int WorkflowInstanceID { get; set; }

        [JsonProperty(PropertyName = "workflowInstanceFolio", Order = 13)]
        public string WorkflowInstanceFolio { get; set; }

        [JsonProperty(PropertyName = "activityInstanceID", Order = 14)]
        public int ActivityInstanceID { get; set; }

        [JsonProperty(PropertyName = "activityInstanceDestinationID", Order = 15)]
        public int ActivityInstanceDestinationID { get; set; }

        [JsonProperty(PropertyName = "activityName", Order = 16)]
        public string ActivityName { get; set; }

        [JsonProperty(PropertyName = "eventName", Order = 17)]
        public string EventName { get; set; }

        [JsonProperty(PropertyName = "eventDescription", Order = 18)]
        public string EventDescription { get; set; }

        [JsonProperty(PropertyName = "originator", Order = 19)]
        public User Originator { get; set; }

        [JsonProperty(PropertyName = "actions", Order = 20)]
        public TaskActionsResponse Actions { get; set; }

        /// <summary>
        /// Comments is never serialized. The constructor sets it to an empty list, so it stays
        /// non-null unless a caller assigns null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IWorkflowComment> Comments { get; set; }

        /// <summary>
        /// Data fields reach the client as this raw JObject. The typed WorkflowInstanceDataFields
        /// below is ignored by the serializer.
        /// </summary>
        [JsonProperty(PropertyName = "workflowInstanceDataFields", Order = 22)]
        public JObject WorkfowInstanceDataFieldsJson { get; set; }

        [JsonProperty(PropertyName = "activityDataFields", Order = 23)]
        public JObject ActivityDataFieldsJson { get; set; }

        [JsonProperty(PropertyName = "workflowInstanceXmlFields", Order = 24)]
        public IEnumerable<UserDefinedXmlField> WorkflowInstanceXmlFields { get; set; }

        [JsonProperty(PropertyName = "itemReferences", Order = 25)]
        public JObject ItemReferencesJson { get; set; }

        [JsonProperty(PropertyName = "instruction", Order = 26)]
        public string Instruction { get; set; }

        /// <summary>
        /// This is a read-only projection: JObject.ToString() yields indented JSON text, or null
        /// when the JObject is null. Because there is no setter, it is written on output but never
        /// bound on input.
        /// </summary>
        [JsonProperty(PropertyName = "workflowInstanceDataFieldsString", Order = 27)]
        public string WorkflowInstanceDataFieldsString => WorkfowInstanceDataFieldsJson?.ToString();

        /// <summary>
        /// Same projection as above, applied to ItemReferencesJson.
        /// </summary>
        [JsonProperty(PropertyName = "itemReferencesString", Order = 28)]
        public string ItemReferencesString => ItemReferencesJson?.ToString();

        /// <summary>
        /// DueDate is not nullable, so an unset task serializes DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "dueDate", Order = 29)]
        public DateTime DueDate { get; set; }

        [JsonIgnore]
        public IList<CustomAction> CustomActions { get; set; }

        /// <summary>
        /// The typed collections and Action below are kept off the wire by JsonIgnore. Nothing in
        /// this class keeps them in step with the JObject properties.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<DataField> WorkflowInstanceDataFields { get; set; }

        [JsonIgnore]
        public IEnumerable<DataField> ActivityDataFields { get; set; }

        [JsonIgnore]
        public IEnumerable<ItemReference> ItemReferences { get; set; }

        [JsonIgnore]
        public TaskAction Action { get; set; }

        /// <summary>
        /// Only Comments is pre-initialized. All other reference members start as null.
        /// </summary>
        public Task()
        {
            Comments = new List<IWorkflowComment>();
        }

        /// <summary>
        /// The example is built by the base class helper for this exact type.
        /// </summary>
        public override object CreateExample() => GetSwaggerExample<Task>();
    }
}
