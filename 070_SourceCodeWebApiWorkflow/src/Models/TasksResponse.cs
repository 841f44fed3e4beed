/*
 * Response wrapper for a list of lightweight tasks, with a count that is derived from the list and
 * not stored.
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

        /// <summary>
        /// ItemCount reads 0 when Tasks is null, so it never throws.
        /// </summary>
        [JsonProperty(PropertyName = "itemCount")]
        public int ItemCount => Tasks?.Count ?? 0;

        [JsonProperty(PropertyName = "tasks")]
        public List<TaskLite> Tasks { get; internal set; }
    }
}
