/*
 * Describes an attachment a signer can be asked to supply, linked to that signer only by the
 * Signer string, and serialized by Json.NET under the keys named in the attributes.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Attachment
    {
        /// <summary>
        /// These flags are plain bools rather than nullable ones, so an unset flag still serializes
        /// as false unless the serializer settings drop default values.
        /// </summary>
        [JsonProperty("allowMultipleUploads")]
        public bool AllowMultipleUploads {get;set;}
        [JsonProperty("instructions")]
        public string Instructions {get;set;}
        [JsonProperty("label")]
        public string Label {get;set;}
        [JsonProperty("required")]
        public bool Required {get;set;}
        [JsonProperty("signer")]
        public string Signer {get;set;}
    }
}
