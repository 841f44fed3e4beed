// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class Attachment
    {
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public int? Size { get; set; }

        public bool? IsInline { get; set; }

        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }
}
