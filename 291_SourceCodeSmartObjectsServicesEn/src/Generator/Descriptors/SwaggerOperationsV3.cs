using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Model containing details of the Swagger operation.
    /// </summary>
    [JsonConverter(typeof(SwaggerOperationConverterV3))]
    public class SwaggerOperationV3 : SwaggerBaseOperation
    {
        /// <summary>
        /// OpenAPI 3.0 request body. It is filled only when "requestBody" is a non-empty object.
        /// </summary>
        [JsonProperty("requestBody")]
        public RequestBody RequestBody { get; set; }
    }

    /// <summary>
    /// Request body provides a schema for Json format.
    /// </summary>
    public class RequestBody
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("content")]
        public Content Content { get; set; }

        /// <summary>
        /// Defaults to false when the document omits "required".
        /// </summary>
        [JsonProperty("required")]
        public bool Required { get; set; }
    }

    /// <summary>
    /// Content provides more details about the resource's content.
    /// </summary>
    public class Content
    {
        /// <summary>
        /// Content type specified to application/json.
        /// </summary>
        [JsonProperty("application/json")]
        public SwaggerSchema JsonSchema { get; set; }

        /// <summary>
        /// Content type specified to application/xml.
        /// </summary>
        [JsonProperty("application/xml")]
        public SwaggerSchema XmlSchema { get; set; }

        /// <summary>
        /// Content type specified to application/x-www-form-urlencoded.
        /// </summary>
        [JsonProperty("application/x-www-form-urlencoded")]
        public SwaggerSchema FormUrlEncodedSchema { get; set; }
    }
}
