/*
 * Lists the action names available on a task in three groups. System actions come from the task's
 * status through TaskAction.GetAvailableSystemActions. Custom actions are split by their Batchable
 * flag.
 */
using System.Linq;
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class TaskActionsResponse
    {
        internal const string BatchableActionsName = "batchableActions";
        internal const string NonBatchableActionsName = "nonBatchableActions";
        internal const string SystemActionsName = "systemActions";

        public TaskActionsResponse(Task task, TaskAction action)
        {
            if (task != null)
            {
                this.SystemActions = TaskAction.GetAvailableSystemActions(task.Status);
            }
            if (action != null)
            {
                // Keys keep the dictionary's own order. For example, {Approve: batchable, Reject:
                // not} gives BatchableActions [Approve] and NonBatchableActions [Reject]. A null
                // action or null dictionary leaves both arrays null.
                this.BatchableActions = action.CustomActions?.Where(ca => ca.Value.Batchable).Select(a => a.Key).ToArray();
                this.NonBatchableActions = action.CustomActions?.Where(ca => !ca.Value.Batchable).Select(a => a.Key).ToArray();
            }
        }
        [JsonProperty(PropertyName = NonBatchableActionsName)]
        public string[] NonBatchableActions { get; private set; }
        [JsonProperty(PropertyName = BatchableActionsName)]
        public string[] BatchableActions { get; private set; }
        [JsonProperty(PropertyName = SystemActionsName)]
        public string[] SystemActions { get; private set; }
    }
}
