/*
 * Declares a message contract whose properties Newtonsoft.Json reads and writes under camelCase
 * keys set by JsonProperty, so the wire names differ from the C# names; for example, Username
 * travels as "userName". Version is a 64-bit number and ObjectIds a list of strings.
 */
namespace SourceCode.BeltaTia.SignalR
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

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
