/*
 * Data contract for a root document with camel-case JSON names. SqlRepository.DeleteRootObject
 * runs Guid.Parse on ObjectId and deletes the session with that ID, so ObjectId must hold GUID
 * text. Unlike OpenProject, ProjectId is a string here.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.SignalR
{
    public class RootObject : IRootObject
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        [JsonProperty("qp")]
        public string Qp { get; set; }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("projectId")]
        public string ProjectId { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("json")]
        public string Json { get; set; }

        [JsonProperty("objectIds")]
        public List<string> ObjectIds { get; set; }
    }
}
