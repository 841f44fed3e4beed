/*
 * One Swagger parameter: its location, name and required flag, a nested schema for body
 * parameters, and the inherited type fields for all others.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerParameter : SwaggerSchemaBase
    {
        /// <summary>
        /// Starts with empty vendor extensions and csv, so a parameter read without a
        /// collectionFormat key reports csv.
        /// </summary>
        public SwaggerParameter()
        {
            this.VendorExtensions = new Dictionary<string, object>();
            this.CollectionFormat = CollectionFormat.csv;
        }

        [JsonProperty("collectionFormat")]
        public CollectionFormat CollectionFormat { get; set; }

        [JsonProperty("in")]
        public string In { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("schema")]
        public SwaggerSchema Schema { get; set; }

        [JsonProperty("vendorExtensions")]
        public Dictionary<string, object> VendorExtensions { get; set; }
    }
}
