/*
 * Describes a signer: contact details, password options, signature style and optional
 * knowledge-based verification data. The nested SignerKBA object carries identity details.
 * SignatureStyle is written as a member name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Signer
    {
        [JsonProperty("email")]
        public string Email {get;set;}
        [JsonProperty("label")]
        public string Label {get;set;}
        [JsonProperty("mobilePhone")]
        public string MobilePhone {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        /// <summary>
        /// Password and its prompt are plain strings, serialized as assigned, or written as null
        /// when unset.
        /// </summary>
        [JsonProperty("password")]
        public string Password {get;set;}
        [JsonProperty("passwordPrompt")]
        public string PasswordPrompt {get;set;}
        [JsonProperty("signatureStyle")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureStyle SignatureStyle {get;set;}
        [JsonProperty("smsAuthPhone")]
        public string SmsAuthPhone {get;set;}
        /// <summary>
        /// EnableKba is a separate bool from the Kba object. Setting one does not set the other, so
        /// callers assign both.
        /// </summary>
        [JsonProperty("enableKba")]
        public bool EnableKba {get;set;}
        [JsonProperty("kba")]
        public SignerKBA Kba {get;set;}
        /// <summary>
        /// Typed as a string, so it carries whatever text is assigned rather than true or false.
        /// </summary>
        [JsonProperty("canDelegateSigning")]
        public string CanDelegateSigning {get;set;}
    }
    /// <summary>
    /// Holds identity details for knowledge-based verification: name, address and date of birth
    /// split into year, month and day strings. Every member is a string, so nothing here checks its
    /// format or range.
    /// </summary>
    public class SignerKBA
    {
        [JsonProperty("firstName")]
        public string FirstName {get;set;}
        [JsonProperty("lastName")]
        public string LastName {get;set;}
        [JsonProperty("address")]
        public string Address {get;set;}
        [JsonProperty("city")]
        public string City {get;set;}
        [JsonProperty("state")]
        public string State {get;set;}
        [JsonProperty("zip")]
        public string ZIP {get;set;}
        [JsonProperty("ssn")]
        public string SSN {get;set;}
        [JsonProperty("dobYear")]
        public string DOBYear {get;set;}
        [JsonProperty("dobMonth")]
        public string DOBMonth {get;set;}
        [JsonProperty("dobDay")]
        public string DOBDay {get;set;}
    }
}
