/*
 * Describes one effect a conditional-logic rule has on a target object, identified by an ID string
 * and a type enum. Json.NET serializes the effect's boolean switches as true or false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class ConditionalLogicAction
    {
        [JsonProperty("objectEntityID")]
        public string ObjectEntityID {get;set;}
        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number. A value that
        /// matches no named member is still written as a number.
        /// </summary>
        [JsonProperty("objectEntityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ObjectEntityType ObjectEntityType {get;set;}
        /// <summary>
        /// All five switches are non-nullable bools. An action built without setting them sends
        /// every switch as false, so only the flags set to true carry meaning.
        /// </summary>
        [JsonProperty("requireSignerAttachment")]
        public bool RequireSignerAttachment {get;set;}
        [JsonProperty("isHidden")]
        public bool IsHidden {get;set;}
        [JsonProperty("isShown")]
        public bool IsShown {get;set;}
        [JsonProperty("isRequired")]
        public bool IsRequired {get;set;}
        [JsonProperty("requirePayment")]
        public bool RequirePayment {get;set;}
    }
}
