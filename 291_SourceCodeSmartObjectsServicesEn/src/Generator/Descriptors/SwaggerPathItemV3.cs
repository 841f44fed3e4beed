/*
 * Holds the operation declared for each HTTP method of one OpenAPI 3 path. Each operation is read
 * by SwaggerOperationConverterV3, named on SwaggerOperationV3, and a method the path omits, or
 * whose operation failed to read, stays null.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Represents a swagger path item
    /// </summary>
    public class SwaggerPathItemV3 : ISwaggerPathItem
    {
        [JsonProperty("patch")]
        public SwaggerOperationV3 Patch { get; set; }

        [JsonProperty("delete")]
        public SwaggerOperationV3 Delete { get; set; }

        [JsonProperty("get")]
        public SwaggerOperationV3 Get { get; set; }

        [JsonProperty("head")]
        public SwaggerOperationV3 Head { get; set; }

        [JsonProperty("options")]
        public SwaggerOperationV3 Options { get; set; }

        [JsonProperty("post")]
        public SwaggerOperationV3 Post { get; set; }

        [JsonProperty("put")]
        public SwaggerOperationV3 Put { get; set; }
    }
}
