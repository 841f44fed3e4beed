using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// The two members have different types, so they serialize as a number and a boolean.
    /// </summary>
    public class FieldSize
    {
        [JsonProperty("height")]
        public float Height {get;set;}
        [JsonProperty("width")]
        public bool Width {get;set;}
    }
}
