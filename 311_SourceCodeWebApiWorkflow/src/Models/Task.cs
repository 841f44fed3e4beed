/*
 * Describes one worklist task as the API returns it: identity, status, workflow and activity
 * details, originator, available actions and field data. Data fields and item references are
 * serialized as JObjects and also as JSON text strings. The typed lists, custom actions, comments
 * and chosen action are marked JsonIgnore, so they are held in memory but never written out.
 * CreateExample returns a sample through the SchemaProvider base for schema documentation.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NJsonSchema;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Workflow.Client;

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
        /// Ignored in output, which leaves order slot 21 unused in the serialized sequence.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IWorkflowComment> Comments { get; set; }
        /// <summary>
        /// This JObject is what gets serialized for instance data fields. The typed
        /// WorkflowInstanceDataFields list further down is ignored.
        /// </summary>
        [JsonProperty(PropertyName = "workflowInstanceDataFields", Order = 22)]
        public Newtonsoft.Json.Linq.JObject WorkfowInstanceDataFieldsJson { get; set; }
        [JsonProperty(PropertyName = "activityDataFields", Order = 23)]
        public Newtonsoft.Json.Linq.JObject ActivityDataFieldsJson { get; set; }
        [JsonProperty(PropertyName = "workflowInstanceXmlFields", Order = 24)]
        public IEnumerable<UserDefinedXmlField> WorkflowInstanceXmlFields { get; set; }
        [JsonProperty(PropertyName = "itemReferences", Order = 25)]
        public Newtonsoft.Json.Linq.JObject ItemReferencesJson { get; set; }
        [JsonProperty(PropertyName = "instruction", Order = 26)]
        public string Instruction { get; set; }
        /// <summary>
        /// Text form of the data fields JObject, indented by Newtonsoft's ToString, or null when
        /// the JObject is null. ItemReferencesString works the same way.
        /// </summary>
        [JsonProperty(PropertyName = "workflowInstanceDataFieldsString", Order = 27)]
        public string WorkflowInstanceDataFieldsString { get { return this.WorkfowInstanceDataFieldsJson?.ToString(); } }
        [JsonProperty(PropertyName = "itemReferencesString", Order = 28)]
        public string ItemReferencesString { get { return this.ItemReferencesJson?.ToString(); } }
        /// <summary>
        /// Not nullable, so an unset due date serializes as DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "dueDate", Order = 29)]
        public DateTime DueDate { get; set; }
        /// <summary>
        /// Held for processing only. The action names clients see come through the Actions response
        /// object.
        /// </summary>
        [JsonIgnore]
        public IList<CustomAction> CustomActions { get; set; }
        [JsonIgnore]
        public IEnumerable<DataField> WorkflowInstanceDataFields { get; set; }
        [JsonIgnore]
        public IEnumerable<DataField> ActivityDataFields { get; set; }
        [JsonIgnore]
        public IEnumerable<ItemReference> ItemReferences { get; set; }
        [JsonIgnore]
        public TaskAction Action { get; set; }
        /// <summary>
        /// Starts Comments as an empty list, so readers need not check for null unless it is later
        /// set to null.
        /// </summary>
        public Task()
        {
            this.Comments = new List<IWorkflowComment>();
        }
        /// <summary>
        /// Uses the base example builder with its default arguments.
        /// </summary>
        public override object CreateExample()
        {
            return GetSwaggerExample<Task>();
        }
    }
}
