/*
 * A full schema node: the shared value fields plus object structure (properties, required names,
 * allOf, additionalProperties), a reference and extension values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerSchema : SwaggerSchemaBase
    {
        private string _ref;
        private string _title;

        public SwaggerSchema()
        {
            // Extensions and required names start empty, not null, so code can add to them without
            // a null check.
            this.Extensions = new Dictionary<string, string>();
            this.RequiredProperties = new List<string>();
        }

        [JsonProperty("additionalProperties")]
        public SwaggerSchema AdditionalProperties { get; set; }

        [JsonProperty("allOf")]
        public IList<SwaggerSchema> AllOf { get; set; }

        [JsonProperty("vendorExtensions")]
        public Dictionary<string, string> Extensions { get; set; }

        /// <summary>
        /// Hides the base Items with a SwaggerSchema-typed property. Code that holds the object as
        /// SwaggerSchemaBase reads the base property, which is a separate value.
        /// </summary>
        [JsonProperty("items")]
        public new SwaggerSchema Items { get; set; }

        [JsonProperty("properties")]
        public IDictionary<string, SwaggerSchema> Properties { get; set; }

        [JsonProperty("$ref")]
        public string Ref
        {
            get => _ref;
            // Ref and Title are XML-attribute encoded on set, so a "&" in a reference is stored as
            // "&amp;".
            set => _ref = AntiXssEncoder.XmlAttributeEncode(value);
        }

        [JsonProperty("required")]
        public IList<string> RequiredProperties { get; set; }

        [JsonProperty("title")]
        public string Title
        {
            get => _title;
            set => _title = AntiXssEncoder.XmlAttributeEncode(value);
        }

        [JsonProperty("xml")]
        public SwaggerXml Xml { get; set; }
    }
}
