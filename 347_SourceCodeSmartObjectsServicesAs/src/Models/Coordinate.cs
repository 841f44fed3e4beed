using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// Both members are numbers, so they serialize as numbers.
    /// </summary>
    public class Coordinate
    {
        [JsonProperty("x")]
        public float X {get;set;}
        [JsonProperty("y")]
        public float Y {get;set;}
    }
}
