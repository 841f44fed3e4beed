/*
 * Forms the top-level request that creates an envelope. It gathers the envelope itself, documents,
 * signers, workflow steps, notifications, conditional logic, web hooks and document transmissions
 * into one JSON object. Json.NET walks the nested model classes and writes each under its
 * attribute key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Submission
    {
        /// <summary>
        /// Every collection is an array reference that stays null unless assigned. Under default
        /// settings, an unset one is written as null, not as an empty array.
        /// </summary>
        [JsonProperty("addendums")]
        public Addendum[] Addendums {get;set;}
        [JsonProperty("documents")]
        public SubmissionDocument[] Documents {get;set;}
        [JsonProperty("emailNotifications")]
        public EmailNotification[] EmailNotifications {get;set;}
        /// <summary>
        /// Envelope is the one non-array member: a single nested object.
        /// </summary>
        [JsonProperty("envelope")]
        public Envelope Envelope {get;set;}
        [JsonProperty("notificationRecipients")]
        public NotificationRecipient[] NotificationRecipients {get;set;}
        [JsonProperty("signers")]
        public Signer[] Signers {get;set;}
        [JsonProperty("smsNotifications")]
        public SmsNotificationSubmission[] SmsNotifications {get;set;}
        [JsonProperty("steps")]
        public WorkflowStep[] Steps {get;set;}
        [JsonProperty("conditionalLogicItems")]
        public ConditionalLogicItem[] ConditionalLogicItems {get;set;}
        [JsonProperty("webHookNotifications")]
        public SubmissionWebHook[] WebHookNotifications {get;set;}
        [JsonProperty("documentTransmissions")]
        public SubmissionDocumentTransmission[] DocumentTransmissions {get;set;}
    }
}
