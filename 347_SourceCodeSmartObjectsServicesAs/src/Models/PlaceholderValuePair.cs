/*
 * Supplies a value for a named placeholder as a single string, a string array or attached files,
 * plus an overlay start page.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class PlaceholderValuePair
    {
        [JsonProperty("name")]
        public string Name {get;set;}
        [DefaultValue(false)]
        [JsonProperty("inherited")]
        public bool Inherited {get;set;}
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("values")]
        public string[] Values { get; set; }
        /// <summary>
        /// Each ApiFile can hold either a saved-file reference or a Base64 upload.
        /// </summary>
        [JsonProperty("files")]
        public ApiFile[] Files {get;set;}
        /// <summary>
        /// DefaultValue(0) matches the int default, so when DefaultValueHandling omits defaults, an
        /// unset start page is left out of the JSON.
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("overlayStartPage")]
        public int OverlayStartPage {get;set;}
    }
}
