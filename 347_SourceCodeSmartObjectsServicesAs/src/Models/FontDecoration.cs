/*
 * Holds bold, italic and underline flags that serialize as a nested object. Each flag defaults to
 * false.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class FontDecoration
    {
        [JsonProperty("bold")]
        public bool Bold {get;set;}
        [JsonProperty("italic")]
        public bool Italic {get;set;}
        [JsonProperty("underline")]
        public bool Underline {get;set;}
    }
}
