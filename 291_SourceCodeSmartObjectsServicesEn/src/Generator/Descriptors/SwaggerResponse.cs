/*
 * A response entry: an HTML-encoded description, optional headers, and a Swagger 2 body schema
 * beside the OpenAPI 3 content.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerResponse
    {
        private string _description;
        
        [JsonProperty("description")]
        public string Description
        {
            get => _description;
            // Encoded with named entities on every set, during binding and in ReadResponse alike,
            // so "<b>" is stored as "&lt;b&gt;".
            set => _description = AntiXssEncoder.HtmlEncode(value, true);
        }
        
        [JsonProperty("headers")]
        public IDictionary<string, SwaggerHeader> Headers { get; set; }

        [JsonProperty("schema")]
        public SwaggerSchema Schema { get; set; }

        /// <summary>
        /// The body schemas of an OpenAPI 3 response, by media type.
        /// </summary>
        [JsonProperty("content")]
        public Content Content { get; set; }
    }
}
