/*
 * Deserialization target for one page of a query result. Records stays a raw JArray so each
 * record's fields can be read without a fixed type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    internal class QueryResponse
    {
        [JsonProperty("done")]
        internal bool Done { get; set; }

        [JsonProperty("nextRecordsUrl")]
        internal string NextRecordsUrl { get; set; }

        [JsonProperty("records")]
        internal JArray Records { get; set; }

        [JsonProperty("totalSize")]
        internal int TotalSize { get; set; }
    }
}
