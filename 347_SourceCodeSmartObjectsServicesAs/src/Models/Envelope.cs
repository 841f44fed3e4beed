/*
 * Models an envelope: the container that ties an account, its documents and its lifecycle
 * together. Identifiers, names and every lifecycle date are plain strings, passed through without
 * parsing. Three enums, decline behavior, view behavior and status, are written as member names
 * through StringEnumConverter. Because the two bools are non-nullable, they always serialize,
 * defaulting to false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Envelope
    {
        [JsonProperty("accountID")]
        public string AccountID {get;set;}
        [JsonProperty("accountName")]
        public string AccountName {get;set;}
        [JsonProperty("cancelledDate")]
        public string CancelledDate {get;set;}
        [JsonProperty("completionDate")]
        public string CompletionDate {get;set;}
        /// <summary>
        /// With no value set, the property holds the enum's zero member, and that member's name is
        /// sent.
        /// </summary>
        [JsonProperty("declineBehavior")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeclineBehaviorType DeclineBehavior {get;set;}
        /// <summary>
        /// Each date property keeps the raw text from JSON. A missing key leaves it null, and
        /// nothing checks its format.
        /// </summary>
        [JsonProperty("declinedDate")]
        public string DeclinedDate {get;set;}
        [JsonProperty("expiredDate")]
        public string ExpiredDate {get;set;}
        [JsonProperty("staledDate")]
        public string StaledDate {get;set;}
        [JsonProperty("staleDate")]
        public string StaleDate {get;set;}
        [JsonProperty("hasPassword")]
        public bool HasPassword {get;set;}
        [JsonProperty("envelopeID")]
        public string EnvelopeID {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("redirectUrl")]
        public string RedirectUrl {get;set;}
        [JsonProperty("signerAuthFailureDate")]
        public string SignerAuthFailureDate {get;set;}
        [JsonProperty("userAccountID")]
        public string UserAccountID {get;set;}
        [JsonProperty("viewBehavior")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ViewBehaviorType ViewBehavior {get;set;}
        [JsonProperty("closedDate")]
        public string ClosedDate {get;set;}
        /// <summary>
        /// When deserializing, the status must match an enum member name; the converter throws on
        /// text that names no member.
        /// </summary>
        [JsonProperty("envelopeStatusType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EnvelopeStatusType EnvelopeStatusType {get;set;}
        [JsonProperty("isFinalized")]
        public bool IsFinalized {get;set;}
    }
}
