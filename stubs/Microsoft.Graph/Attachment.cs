// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    /// <summary>
    /// An attachment of a message; the service tells its kinds apart by their OData type.
    /// </summary>
    public class Attachment
    {
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }

        public string Name { get; set; }
    }
}
