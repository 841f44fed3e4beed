/*
 * One JSON-mapped list entry that pairs the text shown with its stored value and a flag marking it
 * as default.
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Translation.Models
{
    public class StaticItem
    {
        [JsonProperty("display")]
        public string Display { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
    }
}
