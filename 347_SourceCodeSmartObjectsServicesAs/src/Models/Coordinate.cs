using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// The two members have different types, so they serialize as a number and a boolean.
    /// </summary>
    public class Coordinate
    {
        [JsonProperty("x")]
        public float X {get;set;}
        [JsonProperty("y")]
        public bool Y {get;set;}
    }
}
