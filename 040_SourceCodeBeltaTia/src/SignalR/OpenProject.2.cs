using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.signalR
{
    /// <summary>
    /// Serialized record of a design object that is currently open, with the users who have it
    /// open.
    /// </summary>
    internal class OpenProject
    {
        /// <summary>
        /// Gets or sets the object reference. This should be a reference to the open solution.
        /// </summary>
        [JsonProperty("objectReference")]
        public string ObjectReference { get; set; }
        /// <summary>
        /// Gets or sets the solution id.
        /// </summary>
        [JsonProperty("solutionId")]
        public string SolutionId { get; set; }
        /// <summary>
        /// Gets or sets the project id.
        /// </summary>
        [JsonProperty("projectId")]
        public int ProjectId { get; set; }
        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }
        /// <summary>
        /// Gets or sets the object id.
        /// </summary>
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }
        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        [JsonProperty("host")]
        public string Host { get; set; }
        /// <summary>
        /// Gets or sets additional object ids.
        /// </summary>
        [JsonProperty("objectIds")]
        public List<string> ObjectIds { get; set; }
        /// <summary>
        /// Gets or sets a list users opening the object.
        /// </summary>
        [JsonProperty("users")]
        public List<string> Users { get; set; }
        /// <summary>
        /// Gets or sets the time since the last flush.
        /// </summary>
        [JsonProperty("PreviousFlush")]
        public long PreviousFlush { get; set; } = 0;
        /// <summary>
        /// Gets or sets the process name.
        /// </summary>
        [JsonProperty("ProcessName")]
        public string ProcessName { get; set; }
    }
}
