/*
 * Recipient-side shapes: an agent recipient whose email is bound to the JSON name email,
 * per-language email notification text, SMS authentication numbers, and a template recipient whose
 * flags and routing order are typed values rather than strings.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class Agent : Recipient
    {
        /// <summary>
        /// The C# name differs from the JSON name, so the same value is EmailAddress in code and
        /// email in JSON.
        /// </summary>
        [JsonProperty("email")]
        public string EmailAddress { get; set; }
        public string Name { get; set; }
    }

    public class EmailNotification
    {
        public string EmailBody { get; set; }
        public string EmailSubject { get; set; }
        public string SupportedLanguage { get; set; }
      }

    public class SmsAuthentication
    {
        /// <summary>
        /// Starts as an empty list, so numbers can be added without a null check; the setter can
        /// still replace it with null.
        /// </summary>
        private System.Collections.Generic.List<string> _senderProvidedNumbers = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.List<string> SenderProvidedNumbers
        {
            get => _senderProvidedNumbers;
            set => _senderProvidedNumbers = value;
        }
    }

    /// <summary>
    /// Flags here are real bools, so an unset flag reads as false rather than null.
    /// </summary>
    public class TemplateRecipient : RecipientIdentifer
    {
        public string AccessCode
        {
            get;
            set;
        }
        public bool DefaultRecipient
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public bool InheritEmailNotificationChange
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Note
        {
            get;
            set;
        }
        public bool RequireIdLookup
        {
            get;
            set;
        }
        public string RoleName
        {
            get;
            set;
        }
        /// <summary>
        /// An int here, while RecipientStatus.RoutingOrder is a string, so copying between them
        /// needs a conversion.
        /// </summary>
        public int RoutingOrder
        {
            get;
            set;
        }
        public bool SignInEachLocation
        {
            get;
            set;
        }
        public bool TemplateLocked
        {
            get;
            set;
        }
        public bool TemplateRequired
        {
            get;
            set;
        }
    }
}
