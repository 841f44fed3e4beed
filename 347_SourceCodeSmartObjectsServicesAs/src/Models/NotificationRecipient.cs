/*
 * Names a party that receives notifications, identified by email address, label and display name,
 * all plain strings.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class NotificationRecipient
    {
        [JsonProperty("email")]
        public string Email {get;set;}
        [JsonProperty("label")]
        public string Label {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
    }
}
