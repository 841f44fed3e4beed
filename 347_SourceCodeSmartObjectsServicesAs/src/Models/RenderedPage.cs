/*
 * Holds a page's width and height as strings, exactly as they appear in the JSON.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class RenderedPage
    {
        [JsonProperty("width")]
        public string Width {get;set;}
        [JsonProperty("height")]
        public string Height {get;set;}
    }
}
