/*
 * Fields shared by schemas, parameters and headers. Description is HTML-encoded, and type and
 * format are XML-attribute encoded whenever they are set, including during JSON binding. Default,
 * enum and pattern are stored as given.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerSchemaBase
    {
        private string _description;
        private string _type;
        private string _format;
        [JsonProperty("default")]
        public object Default { get; set; }
        
        [JsonProperty("description")]
        public string Description
        {
            get => _description;
            set => _description = AntiXssEncoder.HtmlEncode(value, true);
        }

        [JsonProperty("enum")]
        public IList<object> Enum { get; set; }

        [JsonProperty("format")]
        public string Format
        {
            get => _format;
            set => _format = AntiXssEncoder.XmlAttributeEncode(value);
        }

        /// <summary>
        /// SwaggerSchema hides this with its own Items, so a value stored here is not seen through
        /// that property.
        /// </summary>
        [JsonProperty("items")]
        public SwaggerSchemaBase Items { get; set; }

        [JsonProperty("pattern")]
        public string Pattern { get; set; }

        [JsonProperty("type")]
        public string Type
        {
            get => _type;
            set => _type = AntiXssEncoder.XmlAttributeEncode(value);
        }
    }
}
