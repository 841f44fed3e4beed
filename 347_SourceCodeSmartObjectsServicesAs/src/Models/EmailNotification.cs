/*
 * Defines one email notification: its recipients, its content and when it fires, given by stage,
 * step and days before expiration.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class EmailNotification
    {
        [JsonProperty("body")]
        public string Body {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("recipients")]
        public string[] Recipients {get;set;}
        /// <summary>
        /// No converter attribute is applied here, so unless the serializer settings add one, Stage
        /// is written as the enum's underlying number, whereas SmsNotificationSubmission writes it
        /// as a name.
        /// </summary>
        [JsonProperty("stage")]
        public Stage Stage {get;set;}
        [JsonProperty("step")]
        public int Step {get;set;}
        [JsonProperty("subject")]
        public string Subject {get;set;}
        [JsonProperty("customMessage")]
        public string CustomMessage {get;set;}
        /// <summary>
        /// A non-nullable int, so an unset value is sent as 0.
        /// </summary>
        [JsonProperty("preExpirationDays")]
        public int PreExpirationDays {get;set;}
    }
}
