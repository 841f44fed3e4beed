/*
 * One path's operations, with one property per HTTP method, each read through
 * SwaggerOperationConverter. A slot is null both when the method is absent from the JSON and when
 * its operation failed to read, since the converter returns null on errors.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerPathItem : ISwaggerPathItem
    {
        [JsonProperty("patch")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Patch { get; set; }

        [JsonProperty("delete")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Delete { get; set; }

        [JsonProperty("get")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Get { get; set; }

        [JsonProperty("head")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Head { get; set; }

        [JsonProperty("options")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Options { get; set; }

        [JsonProperty("post")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Post { get; set; }

        [JsonProperty("put")]
        [JsonConverter(typeof(SwaggerOperationConverter))]
        public SwaggerBaseOperation Put { get; set; }
    }
}
