/*
 * Json.NET data contract for a project-opening request, with each property bound to the JSON name
 * in its attribute. Renaming a C# property leaves the JSON unchanged, while editing an attribute
 * string changes it. PreviousFlush and ProcessName are written with Pascal-case names, unlike the
 * camel-case rest.
 */
#region Using Directives
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion Using Directives

namespace SourceCode.BeltaTia.SignalR
{
    internal class OpenProject
    {
        #region Public Properties
        [JsonProperty("objectReference")]
        public string ObjectReference { get; set; }

        [JsonProperty("solutionId")]
        public string SolutionId { get; set; }

        /// <summary>
        /// An int here, while RootObject declares projectId as a string.
        /// </summary>
        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("objectIds")]
        public List<string> ObjectIds { get; set; }

        [JsonProperty("users")]
        public List<string> Users { get; set; }

        [JsonProperty("PreviousFlush")]
        public long PreviousFlush { get; set; }

        [JsonProperty("ProcessName")]
        public string ProcessName { get; set; }
        #endregion Public Properties
    }
}
