/*
 * Property bags for an envelope and its parts. The envelope reaches its recipients through a
 * wrapper list and splits custom fields into list and text kinds. Audit events keep their data as
 * name/value pairs whose names match the Field constants. They carry no logic of their own; every
 * member is an auto-property or a constant.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class DsEnvelope
    {
        /// <summary>
        /// Each envelope option is a nullable bool, so null marks an option that was not given,
        /// distinct from an explicit false.
        /// </summary>
        public bool? AllowMarkup
        {
            get;
            set;
        }
        public bool? AllowReassign
        {
            get;
            set;
        }
        public bool? AllowRecipientRecursion
        {
            get;
            set;
        }
        public bool? Asynchronous
        {
            get;
            set;
        }
        public bool? AuthoritativeCopy
        {
            get;
            set;
        }
        public bool? AutoNavigation
        {
            get;
            set;
        }
        public string BrandId
        {
            get;
            set;
        }
        public DsCustomFields CustomFields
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
        public bool? EnableWetSign
        {
            get;
            set;
        }
        public bool? MessageLocked
        {
            get;
            set;
        }
        public bool? EnforceSignerVisibility
        {
            get;
            set;
        }
        public bool? EnvelopeIdStamping
        {
            get;
            set;
        }
        /// <summary>
        /// Recipients sit one level down: DsRecipientInfo wraps the list, so the list itself is
        /// Recipients.Recipients.
        /// </summary>
        public DsRecipientInfo Recipients
        {
            get;
            set;
        }
        public string SigningLocation
        {
            get;
            set;
        }
        /// <summary>
        /// Status is free text; no set of allowed values is enforced here.
        /// </summary>
        public string Status
        {
            get;
            set;
        }
        public string TemplateId
        {
            get;
            set;
        }
    }

    public class DsRecipientInfo
    {
        public List<Recipient> Recipients
        {
            get;
            set;
        }
    }

    public class DsCustomFields
    {
        /// <summary>
        /// Either list may be null when no custom fields of that kind were given, since nothing
        /// here initializes them.
        /// </summary>
        public List<DsListCustomField> ListCustomFields
        {
            get;
            set;
        }
        public List<DsTextCustomField> TextCustomFields
        {
            get;
            set;
        }
    }

    public class DsListCustomField
    {
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Required and Show are strings, not bools, so whatever text is supplied is kept as is.
        /// </summary>
        public string Required
        {
            get;
            set;
        }
        public string Show
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
        public List<string> ListItems
        {
            get;
            set;
        }
    }

    public class DsTextCustomField
    {
        public string Name
        {
            get;
            set;
        }
        public string Required
        {
            get;
            set;
        }
        public string Show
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

    /// <summary>
    /// An audit event has no fixed properties; each datum is one DsEventField, and the constants
    /// below give the names to look for in EventFields.
    /// </summary>
    public class DsAuditEvent
    {
        /// <summary>
        /// This name starts lower-case, unlike the other constants, so compare against the constant
        /// rather than retyping the text.
        /// </summary>
        public const string FieldLogTime = "logTime";
        public const string FieldSource = "Source";
        public const string FieldUserName = "UserName";
        public const string FieldUserId = "UserId";
        public const string FieldAction = "Action";
        public const string FieldMessage = "Message";
        public const string FieldEnvelopeStatus = "EnvelopeStatus";
        public const string FieldClientIpAddress = "ClientIPAddress";
        public const string FieldInformation = "Information";
        public const string FieldGeoLocation = "GeoLocation";
        public const string FieldLanguage = "Language";

        /// <summary>
        /// Null until set, so a search for a field must handle a missing list as well as a missing
        /// name.
        /// </summary>
        public List<DsEventField> EventFields
        {
            get;
            set;
        }
    }

    public class DsEventField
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
