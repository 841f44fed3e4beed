using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Interfaces.SignalR
{
    /// <summary>
    /// A project's root object as the design providers take it; the site's hub keeps its own
    /// (SourceCode.BeltaTia.SignalR.IRootObject) with the same wire names.
    /// </summary>
    public interface IRootObject
    {
        [JsonProperty("title")]
        string Title { get; set; }

        [JsonProperty("categoryId")]
        string CategoryId { get; set; }

        [JsonProperty("userName")]
        string Username { get; set; }

        [JsonProperty("version")]
        long Version { get; set; }

        [JsonProperty("qp")]
        string Qp { get; set; }

        [JsonProperty("objectId")]
        string ObjectId { get; set; }

        [JsonProperty("projectId")]
        string ProjectId { get; set; }

        [JsonProperty("host")]
        string Host { get; set; }

        [JsonProperty("json")]
        string Json { get; set; }

        [JsonProperty("objectIds")]
        List<string> ObjectIds { get; set; }
    }
}
