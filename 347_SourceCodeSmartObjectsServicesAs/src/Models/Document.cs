/*
 * Describes a document as the signing service reports it: identity, name, page count, finalization
 * state and related dates. Every date is a string that no code here parses, so callers must
 * convert it themselves.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Document
    {
        [JsonProperty("additionalAgreement")]
        public string AdditionalAgreement {get;set;}
        [JsonProperty("additionalDisclosures")]
        public string AdditionalDisclosures {get;set;}
        [JsonProperty("additionalTerms")]
        public string AdditionalTerms {get;set;}
        [JsonProperty("cultureType")]
        public string CultureType {get;set;}
        [JsonProperty("documentID")]
        public string DocumentID {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("fileExtension")]
        public string FileExtension {get;set;}
        /// <summary>
        /// A non-nullable int: a response without "pageCount" leaves it at 0, which cannot be told
        /// apart from a real zero.
        /// </summary>
        [JsonProperty("pageCount")]
        public int PageCount {get;set;}
        [JsonProperty("signingDeviceEnabled")]
        public bool SigningDeviceEnabled {get;set;}
        [JsonProperty("isFinalized")]
        public bool IsFinalized {get;set;}
        /// <summary>
        /// Completion and decline dates keep the exact text received, and stay null when the JSON
        /// omits them or holds null.
        /// </summary>
        [JsonProperty("completionDate")]
        public string CompletionDate {get;set;}
        [JsonProperty("declinedDate")]
        public string DeclinedDate {get;set;}
    }
}
