/*
 * Task list wrapper: itemCount is computed from Tasks, giving 0 when Tasks is null; Tasks starts
 * empty and only internal code can replace it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class TasksResponse
    {
        public TasksResponse()
        {
            Tasks = new List<TaskLite>();
        }

        [JsonProperty(PropertyName = "itemCount")]
        public int ItemCount => Tasks?.Count ?? 0;

        [JsonProperty(PropertyName = "tasks")]
        public List<TaskLite> Tasks { get; internal set; }
    }
}
