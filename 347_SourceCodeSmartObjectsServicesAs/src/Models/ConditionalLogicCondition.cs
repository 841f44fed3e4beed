/*
 * Describes one test in a conditional-logic rule: the target object, how to compare it and the
 * value to compare against. Both enums travel as member names because of StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class ConditionalLogicCondition
    {
        [JsonProperty("objectEntityID")]
        public string ObjectEntityID {get;set;}
        [JsonProperty("objectEntityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ObjectEntityType ObjectEntityType {get;set;}
        /// <summary>
        /// Held as raw pattern text; nothing in this class compiles or checks it.
        /// </summary>
        [JsonProperty("regex")]
        public string Regex {get;set;}
        /// <summary>
        /// An unset CompareType holds the enum's zero value, which the converter then writes by
        /// that member's name.
        /// </summary>
        [JsonProperty("compareType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CompareType CompareType {get;set;}
        [JsonProperty("conditionalValue")]
        public string ConditionalValue {get;set;}
        /// <summary>
        /// Typed as a string, so JSON carries exactly the text assigned, or null when nothing is
        /// set.
        /// </summary>
        [JsonProperty("isCaseSensitive")]
        public string IsCaseSensitive {get;set;}
        [JsonProperty("trim")]
        public bool Trim {get;set;}
    }
}
