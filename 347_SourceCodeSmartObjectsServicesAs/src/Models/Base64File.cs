/*
 * Carries file content as a Base64 string together with its file name and options that control
 * document parsing. Json.NET writes and reads it under the camel-case keys given in the
 * attributes.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Base64File
    {
        [JsonProperty("data")]
        public string Data {get;set;}
        [JsonProperty("fileName")]
        public string FileName {get;set;}
        /// <summary>
        /// DefaultValue(false) only has an effect when the serializer's DefaultValueHandling
        /// setting consults it, for example to omit false; otherwise false is written like any
        /// other value.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("parseDocument")]
        public bool ParseDocument {get;set;}
        [JsonProperty("dynamicDocumentVersion")]
        public string DynamicDocumentVersion {get;set;}
        /// <summary>
        /// Both page counts are non-nullable ints, so an unset count is sent as 0, not left out.
        /// </summary>
        [JsonProperty("initialPagesToParse")]
        public int InitialPagesToParse {get;set;}
        [JsonProperty("finalPagesToParse")]
        public int FinalPagesToParse {get;set;}
    }
}
