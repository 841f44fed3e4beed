/*
 * Lightweight task summary returned by the API, serialized under fixed names in a fixed order. Its
 * Actions member is a TaskActionsResponse. That class sorts a task's available actions into three
 * arrays: system actions derived from the task's status, and custom actions split by their
 * Batchable flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Newtonsoft.Json;

using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class TaskLite
  {
    #region Task Properties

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

    #endregion

    #region Task Action Properties

    [JsonProperty(PropertyName = "actions", Order = 20)]
    public TaskActionsResponse Actions { get; set; }

    [JsonProperty(PropertyName = "instruction", Order = 21)]
    public string Instruction { get; set; }

    /// <summary>
    /// Not nullable, unlike TaskStartDate and SleepUntil, so an unset value serializes as
    /// DateTime.MinValue rather than null.
    /// </summary>
    [JsonProperty(PropertyName = "dueDate", Order = 22)]
    public DateTime DueDate { get; set; }

    #endregion
  }

  public class TaskActionsResponse
  {
    /// <summary>
    /// Internal constants shared with the JsonProperty attributes below, so other code can use the
    /// same JSON names.
    /// </summary>
    internal const string BatchableActionsName = "batchableActions";

    internal const string NonBatchableActionsName = "nonBatchableActions";

    internal const string SystemActionsName = "systemActions";

    /// <summary>
    /// Either argument may be null, and the arrays tied to a null argument stay null rather than
    /// empty.
    /// </summary>
    public TaskActionsResponse(Task task, TaskAction action)
    {
      // System actions depend only on the task's status, through
      // TaskAction.GetAvailableSystemActions.
      if(task != null)
        SystemActions = TaskAction.GetAvailableSystemActions(task.Status);

      if(action != null)
      {
        // Each custom action key goes into exactly one of the two arrays, depending on its
        // Batchable flag. For example, {Approve: batchable, Reject: not} gives BatchableActions
        // ["Approve"] and NonBatchableActions ["Reject"]. If CustomActions is null, both arrays
        // are null.
        BatchableActions = action.CustomActions?.Where(ca => ca.Value.Batchable).Select(a => a.Key).ToArray();
        NonBatchableActions = action.CustomActions?.Where(ca => !ca.Value.Batchable).Select(a => a.Key).ToArray();
      }
    }

    /// <summary>
    /// The private setters mean the constructor is the only place these arrays are assigned in this
    /// code.
    /// </summary>
    [JsonProperty(PropertyName = NonBatchableActionsName)]
    public string[] NonBatchableActions { get; private set; }

    [JsonProperty(PropertyName = BatchableActionsName)]
    public string[] BatchableActions { get; private set; }

    [JsonProperty(PropertyName = SystemActionsName)]
    public string[] SystemActions { get; private set; }
  }
}
