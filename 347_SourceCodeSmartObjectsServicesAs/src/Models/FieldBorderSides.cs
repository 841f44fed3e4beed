/*
 * Marks which of a field's four border edges are drawn. Each flag is a plain bool that defaults to
 * false, so an unset instance asks for no borders.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class FieldBorderSides
    {
        [JsonProperty("bottom")]
        public bool Bottom {get;set;}
        [JsonProperty("left")]
        public bool Left {get;set;}
        [JsonProperty("right")]
        public bool Right {get;set;}
        [JsonProperty("top")]
        public bool Top {get;set;}
    }
}
