/*
 * Response header description: the shared schema fields plus a collectionFormat kept as plain
 * text.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerHeader : SwaggerSchemaBase
    {
        [JsonProperty("collectionFormat")]
        public string CollectionFormat { get; set; }
    }
}
