/*
 * Defines one SMS notification: its message body, its recipients and when it fires, by stage, step
 * and days before expiration.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class SmsNotificationSubmission
    {
        [JsonProperty("body")]
        public string Body {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("recipients")]
        public string[] Recipients {get;set;}
        /// <summary>
        /// StringEnumConverter here writes Stage as a member name.
        /// </summary>
        [JsonProperty("stage")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Stage Stage {get;set;}
        [JsonProperty("step")]
        public int Step {get;set;}
        /// <summary>
        /// Both Step and PreExpirationDays are non-nullable ints, so each is sent as 0 when unset.
        /// </summary>
        [JsonProperty("preExpirationDays")]
        public int PreExpirationDays {get;set;}
    }
}
