/*
 * Groups a set of conditions with the actions they trigger. AndOrType, written by name, decides
 * how the conditions combine.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class ConditionalLogicItem
    {
        [JsonProperty("andOrType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AndOrType AndOrType {get;set;}
        /// <summary>
        /// Both arrays stay null unless assigned, and Json.NET then writes them as null rather than
        /// as empty arrays.
        /// </summary>
        [JsonProperty("conditions")]
        public ConditionalLogicCondition[] Conditions {get;set;}
        [JsonProperty("actions")]
        public ConditionalLogicAction[] Actions {get;set;}
    }
}
