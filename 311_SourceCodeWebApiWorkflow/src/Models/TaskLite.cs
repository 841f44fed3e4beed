/*
 * Flat task record serialized to JSON with camelCase names. Nullable start and sleep dates
 * serialize as null when unset. Originator and actions are nested objects serialized through their
 * own types.
 */
using Newtonsoft.Json;
using SourceCode.Workflow.Client;
using System;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class TaskLite
    {
        /// <summary>
        /// Order values 1 through 22 fix the JSON property sequence, so output order does not
        /// depend on declaration order.
        /// </summary>
        [JsonProperty(PropertyName = "serialNumber", Order = 1)]
        public string SerialNumber { get; set; }
        /// <summary>
        /// WorklistStatus comes from the workflow client library; Newtonsoft writes enums as
        /// numbers unless a string enum converter is configured.
        /// </summary>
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
        /// <summary>
        /// A User built from a null IUser still exists with all fields null, so originator is null
        /// here only if it was never assigned.
        /// </summary>
        [JsonProperty(PropertyName = "originator", Order = 19)]
        public User Originator { get; set; }
        [JsonProperty(PropertyName = "actions", Order = 20)]
        public TaskActionsResponse Actions { get; set; }
        [JsonProperty(PropertyName = "instruction", Order = 21)]
        public string Instruction { get; set; }
        /// <summary>
        /// Unlike TaskStartDate and SleepUntil, this is non-nullable, so an unassigned due date
        /// serializes as DateTime.MinValue instead of null.
        /// </summary>
        [JsonProperty(PropertyName = "dueDate", Order = 22)]
        public DateTime DueDate { get; set; }
    }
}
