using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// Both members are numeric, so they serialize as numbers.
    /// </summary>
    public class FieldSize
    {
        [JsonProperty("height")]
        public float Height {get;set;}
        [JsonProperty("width")]
        public float Width {get;set;}
    }
}
