namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    // https://github.com/OAI/OpenAPI-Specification/blob/3.0.0/versions/3.0.0.md

    /// <summary>
    /// Provides descriptions of Swagger 3.0 files
    /// </summary>
    public class SwaggerDescriptorV3 : ISwaggerDescriptor
    {
        /// <summary>
        /// Only operation properties whose names start with this prefix are copied into Extensions.
        /// </summary>
        public const string ExtensionPrefix = "x-k2-";

        /// <summary>
        /// The name map is static and shared, so it is cleared here before each new document fills
        /// it. Reading two documents at the same time would mix their entries.
        /// </summary>
        public SwaggerDescriptorV3()
        {
            SwaggerDefinitionsConverterV3.ClearNameMap();
        }

        [JsonProperty("servers")]
        public List<Servers> Servers { get; set; }

        /// <summary>
        /// Gets or sets the schema definitions. (Swagger renamed this 'definitions' to 'components')
        /// </summary>
        [JsonConverter(typeof(SwaggerDefinitionsConverterV3))]
        [JsonProperty("components")]
        public IDictionary<string, SwaggerSchema> Entities { get; set; }

        /// <summary>
        /// Gets or sets the path objects.
        /// </summary>
        [JsonConverter(typeof(SwaggerPathDictionaryConverterV3))]
        [JsonProperty("paths")]
        public IDictionary<string, SwaggerPathItemV3> Paths { get; set; }

        /// <summary>
        /// Gets or sets the Swagger version.
        /// </summary>
        [JsonProperty("openapi")]
        public string OpenapiVersion { get; set; }

        /// <summary>
        /// Gives a read-only view of the schema-to-name map that the components converter filled
        /// for the most recently constructed descriptor.
        /// </summary>
        public static IReadOnlyDictionary<SwaggerSchema, string> GetNameMap()
        {
            return SwaggerDefinitionsConverterV3.NameMap;
        }
    }
}
