/*
 * XML naming hint of a schema, holding only the element name.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerXml
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
