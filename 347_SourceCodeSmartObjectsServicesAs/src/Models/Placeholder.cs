/*
 * Defines a named placeholder with validation rules (regex, required, error message), a prompt, a
 * type and default values. The type is written as an enum name, and the regex is stored as text
 * that is never evaluated here.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Placeholder
    {
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("regex")]
        public string Regex { get; set; }
        /// <summary>
        /// Like every DefaultValue(false) here, this affects output only when the serializer's
        /// DefaultValueHandling setting honours it.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("required")]
        public bool Required { get; set; }
        [JsonProperty("prompt")]
        public string Prompt { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage {get;set;}
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceholderType Type {get;set;}
        /// <summary>
        /// DefaultValue holds a single default and DefaultValues an array. The two are separate
        /// keys, and nothing here keeps them consistent with each other.
        /// </summary>
        [JsonProperty("defaultValue")]
        public string DefaultValue {get;set;}
        [JsonProperty("defaultValues")]
        public string[] DefaultValues {get;set;}
        [JsonProperty("tag")]
        public string Tag {get;set;}
        /// <summary>
        /// Also a non-nullable bool, so it is written as false unless default handling omits it.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("inherited")]
        public bool Inherited {get;set;}
    }
}
