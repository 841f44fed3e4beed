/*
 * Reply and account shapes. The document add and delete replies map fixed JSON names onto public
 * fields. EnvelopeStatus and its EnvelopeStatusChange subclass describe an envelope with its
 * resource URIs and times, and EnvelopeMinimal is a short status record. LoginAccount describes an
 * account with its settings. In this file only the two document replies pin JSON names; the other
 * types rely on their property names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class AddDocumentResponse
    {
        /// <summary>
        /// Starts as an empty list, so a reply without envelopeDocuments yields no items rather
        /// than null, unless the JSON sets the field to null explicitly.
        /// </summary>
        [JsonProperty("envelopeDocuments")]
        public List<DsDocumentReference> Documents = new List<DsDocumentReference>();
    }

    public class DeleteDocumentsResponse
    {
        /// <summary>
        /// One deleted-document entry; the envelope id is kept once, at the outer level.
        /// </summary>
        public class ResponseItem
        {
            /// <summary>
            /// An int here, while DsDocument.DocumentId is a string; Json.NET turns a numeric
            /// string such as "3" into 3 when reading and fails on non-numeric text.
            /// </summary>
            [JsonProperty("documentId")]
            public int DocumentId;

            [JsonProperty("uri")]
            public string Uri;
        }

        [JsonProperty("envelopeDocuments")]
        public List<ResponseItem> Documents = new List<ResponseItem>();

        [JsonProperty("envelopeId")]
        public string EnvelopeId;
    }

    public class EnvelopeStatus
    {
        /// <summary>
        /// AllowReassign and EnableWetSign are plain bools, so an absent value reads as false,
        /// unlike the nullable flags on DsEnvelope.
        /// </summary>
        public bool AllowReassign
        {
            get;
            set;
        }
        public string CertificateUri
        {
            get;
            set;
        }
        /// <summary>
        /// The dates in this class are non-nullable DateTime, so a missing value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime CreatedDateTime
        {
            get;
            set;
        }
        public string CustomFieldsUri
        {
            get;
            set;
        }
        public string DocumentsCombinedUri
        {
            get;
            set;
        }
        public string DocumentsUri
        {
            get;
            set;
        }
        public string EmailBlurb
        {
            get;
            set;
        }
        public string EmailSubject
        {
            get;
            set;
        }
        public bool EnableWetSign
        {
            get;
            set;
        }
        public string EnvelopeId
        {
            get;
            set;
        }
        public string EnvelopeUri
        {
            get;
            set;
        }
        public string NotificationUri
        {
            get;
            set;
        }
        public string RecipientsUri
        {
            get;
            set;
        }
        public string Status
        {
            get;
            set;
        }
        public System.DateTime StatusChangedDateTime
        {
            get;
            set;
        }
        public string TemplatesUri
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds delivery, send and completion times. These are non-nullable too, so an envelope not yet
    /// completed shows DateTime.MinValue for CompletedDateTime.
    /// </summary>
    public class EnvelopeStatusChange : EnvelopeStatus
    {
        public System.DateTime DeliveredDateTime
        {
            get;
            set;
        }
        public System.DateTime SentDateTime
        {
            get;
            set;
        }
        public System.DateTime CompletedDateTime
        {
            get;
            set;
        }
    }

    public class EnvelopeMinimal
    {
        public string EnvelopeId
        {
            get;
            set;
        }
        public string Status
        {
            get;
            set;
        }
        public System.DateTime StatusDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// A System.Uri rather than a string, unlike the URI properties elsewhere in these types.
        /// </summary>
        public System.Uri Uri
        {
            get;
            set;
        }
    }

    public class LoginAccount
    {
        public string AccountId
        {
            get;
            set;
        }
        public string AccountIdGuid
        {
            get;
            set;
        }
        public string BaseUrl
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// IsDefault is a string, not a bool, so callers must compare its text.
        /// </summary>
        public string IsDefault
        {
            get;
            set;
        }
        /// <summary>
        /// Settings are name/value lists; account settings use LoginAccountSetting below, while
        /// user settings use a separate type.
        /// </summary>
        public List<LoginAccountSetting> LoginAccountSettings
        {
            get;
            set;
        }
        public List<LoginUserSetting> LoginUserSettings
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string SiteDescription
        {
            get;
            set;
        }
        public string UserId
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One name/value pair; both sides are strings whatever the setting means.
    /// </summary>
    public class LoginAccountSetting
    {
        public string Name
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
    }
}
