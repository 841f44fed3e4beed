/*
 * Holds the fixed names and lookup tables the Exchange broker shares: the default service name and
 * Graph base address used when a new service is described, configuration keys, service object
 * metadata keys, property and parameter names, and tables that map Exchange Web Services and
 * Microsoft Graph enums onto common description keys. Broker.GetConfigSection registers settings
 * whose keys equal the ConfigKeys values. Broker.Execute reads the Attributes.ExecutionType
 * metadata key to choose the type that runs a call. Every field is static and assigned once at
 * type initialization, so no call order is needed before reading any of them.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using System.Collections.Generic;
using R = SourceCode.SmartObjects.Services.Exchange.Resources;

namespace SourceCode.SmartObjects.Services.Exchange
{
    /// <summary>
    /// Nested classes group related names, and each initializes its static fields on its own, apart
    /// from the three mapping tables declared directly here.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Broker.DescribeSchema assigns this as Service.Name when the service arrives with an
        /// empty name, which is how it tells a new service apart; on later calls the name is set
        /// and the schema-describing branch runs instead.
        /// </summary>
        internal static readonly string ServiceName = "Exchange Online";
        internal static readonly string MSGraphAPI = "https://graph.microsoft.com/v1.0/";

        /// <summary>
        /// Keys are boxed enum values, and Enum equality compares the enum type as well as the
        /// number, so members of different enum types never collide even when their numbers match.
        /// Values join the enum type and member name, e.g. AppointmentType.RecurringMaster gives
        /// "AppointmentTypeRecurringMaster". A key repeated in this initializer makes
        /// Dictionary.Add throw while Constants initializes, which surfaces as a
        /// TypeInitializationException on the first access to a static field of Constants itself.
        /// </summary>
        internal static readonly IReadOnlyDictionary<Enum, string> EnumDescriptionMappings = new Dictionary<Enum, string>
        {
            { LegacyFreeBusyStatus.Free, "LegacyFreeBusyStatusFree" },
            { LegacyFreeBusyStatus.Tentative, "LegacyFreeBusyStatusTentative" },
            { LegacyFreeBusyStatus.Busy, "LegacyFreeBusyStatusBusy" },
            { LegacyFreeBusyStatus.OOF, "LegacyFreeBusyStatusOOF" },
            { LegacyFreeBusyStatus.WorkingElsewhere, "LegacyFreeBusyStatusWorkingElsewhere" },
            { LegacyFreeBusyStatus.NoData, "LegacyFreeBusyStatusNoData" },

            { AppointmentType.Single, "AppointmentTypeSingle" },
            { AppointmentType.Occurrence, "AppointmentTypeOccurrence" },
            { AppointmentType.Exception, "AppointmentTypeException" },
            { AppointmentType.RecurringMaster, "AppointmentTypeRecurringMaster" },

            { MeetingResponseType.Unknown, "MeetingResponseTypeUnknown" },
            { MeetingResponseType.Organizer, "MeetingResponseTypeOrganizer" },
            { MeetingResponseType.Tentative, "MeetingResponseTypeTentative" },
            { MeetingResponseType.Accept, "MeetingResponseTypeAccept" },
            { MeetingResponseType.Decline, "MeetingResponseTypeDecline" },
            { MeetingResponseType.NoResponseReceived, "MeetingResponseTypeNoResponseReceived" },

            { SuggestionQuality.Excellent, "SuggestionQualityExcellent" },
            { SuggestionQuality.Fair, "SuggestionQualityFair" },
            { SuggestionQuality.Good, "SuggestionQualityGood" },
            { SuggestionQuality.Poor, "SuggestionQualityPoor" },

            { Microsoft.Exchange.WebServices.Data.TaskStatus.NotStarted, "TaskStatusNotStarted" },
            { Microsoft.Exchange.WebServices.Data.TaskStatus.InProgress, "TaskStatusInProgress" },
            { Microsoft.Exchange.WebServices.Data.TaskStatus.Completed, "TaskStatusCompleted" },
            { Microsoft.Exchange.WebServices.Data.TaskStatus.WaitingOnOthers, "TaskStatusWaitingOnOthers" },
            { Microsoft.Exchange.WebServices.Data.TaskStatus.Deferred, "TaskStatusDeferred" },

            { Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential, "SensitivityConfidential" },
            { Microsoft.Exchange.WebServices.Data.Sensitivity.Normal, "SensitivityNormal" },
            { Microsoft.Exchange.WebServices.Data.Sensitivity.Personal, "SensitivityPersonal" },
            { Microsoft.Exchange.WebServices.Data.Sensitivity.Private, "SensitivityPrivate" },

            { Microsoft.Exchange.WebServices.Data.Importance.High, "ImportanceHigh" },
            { Microsoft.Exchange.WebServices.Data.Importance.Low, "ImportanceLow" },
            { Microsoft.Exchange.WebServices.Data.Importance.Normal, "ImportanceNormal" },

            { Client.RecipientType.Bcc, "RecipientTypeBcc" },
            { Client.RecipientType.Cc, "RecipientTypeCc" },
            { Client.RecipientType.To, "RecipientTypeTo" }
        };

        /// <summary>
        /// Maps Microsoft Graph enum members onto the same strings as EnumDescriptionMappings, so
        /// equivalent values from both APIs share one description key even where member names
        /// differ. For example, FreeBusyStatus.Oof gives "LegacyFreeBusyStatusOOF",
        /// FreeBusyStatus.Unknown gives "LegacyFreeBusyStatusNoData", EventType.SeriesMaster gives
        /// "AppointmentTypeRecurringMaster" and ResponseType.None gives
        /// "MeetingResponseTypeUnknown". The SuggestionQuality and Client.RecipientType entries are
        /// identical in both maps.
        /// </summary>
        internal static readonly IReadOnlyDictionary<Enum, string> MSG_EnumDescriptionMappings = new Dictionary<Enum, string>
        {
            { Microsoft.Graph.FreeBusyStatus.Free, "LegacyFreeBusyStatusFree" },
            { Microsoft.Graph.FreeBusyStatus.Tentative, "LegacyFreeBusyStatusTentative" },
            { Microsoft.Graph.FreeBusyStatus.Busy, "LegacyFreeBusyStatusBusy" },
            { Microsoft.Graph.FreeBusyStatus.Oof, "LegacyFreeBusyStatusOOF" },
            { Microsoft.Graph.FreeBusyStatus.WorkingElsewhere, "LegacyFreeBusyStatusWorkingElsewhere" },
            { Microsoft.Graph.FreeBusyStatus.Unknown, "LegacyFreeBusyStatusNoData" },

            { Microsoft.Graph.EventType.SingleInstance, "AppointmentTypeSingle" },
            { Microsoft.Graph.EventType.Occurrence, "AppointmentTypeOccurrence" },
            { Microsoft.Graph.EventType.Exception, "AppointmentTypeException" },
            { Microsoft.Graph.EventType.SeriesMaster, "AppointmentTypeRecurringMaster" },

            { Microsoft.Graph.ResponseType.None, "MeetingResponseTypeUnknown" },
            { Microsoft.Graph.ResponseType.Organizer, "MeetingResponseTypeOrganizer" },
            { Microsoft.Graph.ResponseType.TentativelyAccepted, "MeetingResponseTypeTentative" },
            { Microsoft.Graph.ResponseType.Accepted, "MeetingResponseTypeAccept" },
            { Microsoft.Graph.ResponseType.Declined, "MeetingResponseTypeDecline" },
            { Microsoft.Graph.ResponseType.NotResponded, "MeetingResponseTypeNoResponseReceived" },

            { SuggestionQuality.Excellent, "SuggestionQualityExcellent" },
            { SuggestionQuality.Fair, "SuggestionQualityFair" },
            { SuggestionQuality.Good, "SuggestionQualityGood" },
            { SuggestionQuality.Poor, "SuggestionQualityPoor" },

            { Microsoft.Graph.TaskStatus.NotStarted, "TaskStatusNotStarted" },
            { Microsoft.Graph.TaskStatus.InProgress, "TaskStatusInProgress" },
            { Microsoft.Graph.TaskStatus.Completed, "TaskStatusCompleted" },
            { Microsoft.Graph.TaskStatus.WaitingOnOthers, "TaskStatusWaitingOnOthers" },
            { Microsoft.Graph.TaskStatus.Deferred, "TaskStatusDeferred" },

            { Microsoft.Graph.Sensitivity.Confidential, "SensitivityConfidential" },
            { Microsoft.Graph.Sensitivity.Normal, "SensitivityNormal" },
            { Microsoft.Graph.Sensitivity.Personal, "SensitivityPersonal" },
            { Microsoft.Graph.Sensitivity.Private, "SensitivityPrivate" },

            { Microsoft.Graph.Importance.High, "ImportanceHigh" },
            { Microsoft.Graph.Importance.Low, "ImportanceLow" },
            { Microsoft.Graph.Importance.Normal, "ImportanceNormal" },

            { Client.RecipientType.Bcc, "RecipientTypeBcc" },
            { Client.RecipientType.Cc, "RecipientTypeCc" },
            { Client.RecipientType.To, "RecipientTypeTo" }
        };

        /// <summary>
        /// Keys and values are Type.Name, the simple name without namespace, so this turns a Graph
        /// enum type name into the EWS one: "FreeBusyStatus" to "LegacyFreeBusyStatus", "EventType"
        /// to "AppointmentType", "ResponseType" to "MeetingResponseType". The other enum types in
        /// the description maps, such as TaskStatus, Sensitivity and Importance, have the same
        /// simple name in both libraries and have no entry here.
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, string> MsgToEws = new Dictionary<string, string> {
            { typeof(Microsoft.Graph.FreeBusyStatus).Name, typeof(LegacyFreeBusyStatus).Name },
            { typeof(Microsoft.Graph.EventType).Name, typeof(AppointmentType).Name },
            { typeof(Microsoft.Graph.ResponseType).Name, typeof(MeetingResponseType).Name } 
        };

        /// <summary>
        /// Names under which settings are stored in the service configuration; GetConfigSection
        /// adds the EWS URL and page size entries through these fields.
        /// </summary>
        internal static class ConfigKeys
        {
            /// <summary>
            /// A const, unlike most neighbours, so its text is copied into each compiled use;
            /// GetConfigSection adds this setting using the same text as a literal, so editing one
            /// without the other leaves two different keys.
            /// </summary>
            internal const string OnBehalfOfEmail = "On Behalf Of Email";
            /// <summary>
            /// Matches the literal key GetConfigSection registers with bool.FalseString as its
            /// default, so a new service starts with the text "False" here.
            /// </summary>
            internal const string MSGraphUse = "Use Microsoft Graph";
            /// <summary>
            /// Registered by GetConfigSection with an empty default, so a new service holds no EWS
            /// address until one is entered.
            /// </summary>
            internal static readonly string EwsUrl = "EwsUrl";
            /// <summary>
            /// Key of the page size setting, added by GetConfigSection together with the default
            /// value on the next line.
            /// </summary>
            internal static readonly string PageSize = "PageSize";
            /// <summary>
            /// Default of 100 passed to the PageSize setting when GetConfigSection prepares a new
            /// service.
            /// </summary>
            internal static readonly int PageSizeDefaultValue = 100;
        }

        /// <summary>
        /// Keys looked up in a service object's metadata rather than in the service configuration.
        /// </summary>
        internal static class Attributes
        {
            /// <summary>
            /// Execute reads this key from the first service object and resolves the value with
            /// Type.GetType, which for a name without an assembly searches only the calling
            /// assembly and the core library. An empty value or an unresolved name raises
            /// ExecutionTypeNotFoundException. The resolved type must have a constructor taking the
            /// settings as its only argument and must implement IExecute of
            /// ExchangeServiceSettings.
            /// </summary>
            internal static readonly string ExecutionType = "execType";
            internal static readonly string MapPrefix = "mapPrefix";
        }

        // Strings used to map service properties, do not change these!
        internal static class ServiceProps
        {
            /// <summary>
            /// A const so it is a compile-time constant; Parameters.OnBehalfOf reuses it so the
            /// property and the parameter carry one name.
            /// </summary>
            internal const string PropOnBehalfOf = "OnBehalfOf";
            /// <summary>
            /// nameof yields the member's identifier, here "Email", not the resource text it
            /// returns, and stops compiling if that resource member is removed; the same holds for
            /// each ServiceObject name below.
            /// </summary>
            internal static readonly string ServiceObjectEmail = nameof(R.ServiceObjectName.Email);
            internal static readonly string ServiceObjectAppointment = nameof(R.ServiceObjectName.Appointment);
            internal static readonly string ServiceObjectAttachment = nameof(R.ServiceObjectName.Attachment);
            internal static readonly string ServiceObjectCategory = nameof(R.ServiceObjectName.Category);
            internal static readonly string ServiceObjectFolder = nameof(R.ServiceObjectName.Folder);
            internal static readonly string ServiceObjectTask = nameof(R.ServiceObjectName.Task);
            internal static readonly string ServiceObjectAutomaticReply = nameof(R.ServiceObjectName.AutomaticReply);
            internal static readonly string ServiceObjectTimeZone = nameof(R.ServiceObjectName.TimeZone);
            internal static readonly string ServiceObjectAttendee = nameof(R.ServiceObjectName.Attendee);
            internal static readonly string ServiceObjectRoom = nameof(R.ServiceObjectName.Room);
            internal static readonly string ServiceObjectEmailRecipient = nameof(R.ServiceObjectName.EmailRecipient);
            internal static readonly string ServiceObjectLookupList = nameof(R.ServiceObjectName.LookupList);
            internal static readonly string PropId = "Id";
            internal static readonly string PropSubject = "Subject";
            internal static readonly string PropBody = "Body";
            internal static readonly string PropIsBodyHTML = "IsBodyHTML";
            internal static readonly string PropType = "Type";
            /// <summary>
            /// Like Importance, Sensitivity and TaskStatus below, this property has a companion
            /// DisplayName property, and its enum has entries in both description maps.
            /// </summary>
            internal static readonly string PropRecipientType = "RecipientType";
            internal static readonly string PropRecipientTypeDisplayName = "RecipientTypeDisplayName";
            internal static readonly string PropReceivedOn = "ReceivedOn";
            internal static readonly string PropTo = "To";
            internal static readonly string PropCc = "Cc";
            internal static readonly string PropBcc = "Bcc";
            internal static readonly string PropFrom = "From";
            internal static readonly string PropContainsAttachments = "ContainsAttachments";
            internal static readonly string PropImportance = "Importance";
            internal static readonly string PropImportanceDisplayName = "ImportanceDisplayName";
            internal static readonly string PropSize = "Size";
            internal static readonly string PropName = "Name";
            internal static readonly string PropDisplayName = "DisplayName";
            internal static readonly string PropClass = "Class";
            internal static readonly string PropParentId = "ParentId";
            internal static readonly string PropTotalItems = "TotalItems";
            internal static readonly string PropTotalUnread = "TotalUnread";
            internal static readonly string PropTotalChildFolders = "TotalChildFolders";
            internal static readonly string PropFolderId = "FolderId";
            internal static readonly string PropImpersonate = "Impersonate";
            internal static readonly string PropAllowExternalOutOfOffice = "AllowExternalOutOfOffice";
            internal static readonly string PropAllowContactsOnly = "AllowContactsOnly";
            internal static readonly string PropStartDate = "StartDate";
            internal static readonly string PropDueDate = "DueDate";
            internal static readonly string PropCompletedDate = "CompletedDate";
            internal static readonly string PropExternalReply = "ExternalReply";
            internal static readonly string PropInternalReply = "InternalReply";
            internal static readonly string PropIsOof = "IsOOF";
            internal static readonly string PropIsScheduled = "IsScheduled";
            internal static readonly string PropIsReminderSet = "IsReminderSet";
            internal static readonly string PropReminderDate = "ReminderDate";
            internal static readonly string PropContacts = "Contacts";
            internal static readonly string PropPreview = "Preview";
            internal static readonly string PropHasAttachments = "HasAttachments";
            internal static readonly string PropSensitivity = "Sensitivity";
            internal static readonly string PropSensitivityDisplayName = "SensitivityDisplayName";
            internal static readonly string PropStatus = "Status";
            internal static readonly string PropTaskStatus = "TaskStatus";
            internal static readonly string PropTaskStatusDisplayName = "TaskStatusDisplayNAme";
            internal static readonly string PropPercentageComplete = "PercentageComplete";
            internal static readonly string PropIsComplete = "IsComplete";
            internal static readonly string PropTotalWorkMinutes = "TotalWorkMinutes";
            internal static readonly string PropActualWorkMinutes = "ActualWorkMinutes";
            internal static readonly string PropMileage = "Mileage";
            internal static readonly string PropBilling = "Billing";
            internal static readonly string PropCompanies = "Companies";
            internal static readonly string PropParentFolderId = "ParentFolderId";
            internal static readonly string PropColorHex = "ColorHex";
            internal static readonly string PropImpersonateUser = "ImpersonateUser";
            internal static readonly string PropSentOn = "SentOn";
            internal static readonly string PropCreatedOn = "CreatedOn";
            internal static readonly string PropIsDraft = "IsDraft";
            internal static readonly string PropIsRead = "IsRead";
            internal static readonly string PropEndDate = "EndDate";
            internal static readonly string PropTimeZone = "TimeZone";
            internal static readonly string PropTimeZoneDisplayName = "TimeZoneDisplayName";
            internal static readonly string PropUtcOffset = "UtcOffset";
            internal static readonly string PropRemindMinutesBeforeStart = "RemindMinutesBeforeStart";
            internal static readonly string PropIsAllDayEvent = "IsAllDayEvent";
            internal static readonly string PropRequiredAttendees = "RequiredAttendees";
            internal static readonly string PropOptionalAttendees = "OptionalAttendees";
            internal static readonly string PropBusyStatus = "BusyStatus";
            /// <summary>
            /// Named after the EWS enum; MsgToEws maps the Graph FreeBusyStatus type name to this
            /// same enum name.
            /// </summary>
            internal static readonly string PropLegacyFreeBusyStatus = "LegacyFreeBusyStatus";
            internal static readonly string PropLegacyFreeBusyStatusDisplayName = "LegacyFreeBusyStatusDisplayName";
            internal static readonly string PropOnlineMeetingUrl = "OnlineMeetingUrl";
            internal static readonly string PropCategory = "Category";
            internal static readonly string PropAdjacentMeetingCount = "AdjacentMeetingCount";
            internal static readonly string PropAllowNewTimeProposal = "AllowNewTimeProposal";
            internal static readonly string PropReplyTime = "ReplyTime";
            internal static readonly string PropSequenceNumber = "SequenceNumber";
            internal static readonly string PropTotalConflicts = "Total Conflicts";
            /// <summary>
            /// Holds the same text as PropConversationId, so both fields name one property.
            /// </summary>
            internal static readonly string PropCoversationId = "ConversationId";
            internal static readonly string PropDisplayTo = "DisplayTo";
            internal static readonly string PropDisplayCc = "DisplayCc";
            internal static readonly string PropDuration = "Duration";
            internal static readonly string PropAppointmentType = "AppointmentType";
            internal static readonly string PropAppointmentTypeDisplayName = "AppointmentTypeDisplayName";
            internal static readonly string PropIsCancelled = "IsCancelled";
            internal static readonly string PropIsFromMe = "IsFromMe";
            internal static readonly string PropIsMeeting = "IsMeeting";
            internal static readonly string PropMeetingResponseType = "MeetingResponseType";
            internal static readonly string PropMeetingResponseTypeDisplayName = "MeetingResponseTypeDisplayName";
            internal static readonly string PropIsOnlineMeeting = "IsOnlineMeeting";
            internal static readonly string PropIsRecurring = "IsRecurring";
            internal static readonly string PropIsResponseRequested = "IsResponseRequested";
            internal static readonly string PropMeetingRequestSent = "MeetingRequestSent";
            internal static readonly string PropResponseType = "ResponseType";
            internal static readonly string PropOrganizer = "Organizer";
            internal static readonly string PropOriginalStart = "OriginalStart";
            internal static readonly string PropResources = "Resources";
            internal static readonly string PropSuggestionQuality = "SuggestionQuality";
            internal static readonly string PropSuggestionQualityDisplayName = "SuggestionQualityDisplayName";
            internal static readonly string PropIsWorkTime = "IsWorkTime";
            internal static readonly string PropAttending = "Attending";
            internal static readonly string PropNotAttending = "NotAttending";
            internal static readonly string PropRoom = "Room";
            internal static readonly string PropRoomList = "RoomList";
            internal static readonly string PropAcceptedAttendees = "AcceptedAttendees";
            internal static readonly string PropDeclinedAttendees = "DeclinedAttendees";
            internal static readonly string PropTentativeAttendees = "TentativeAttendees";
            internal static readonly string PropLocation = "Location";
            internal static readonly string PropConversationId = "ConversationId";
            internal static readonly string PropAttachmentId = "AttachmentId";
            internal static readonly string PropContentType = "ContentType";
            internal static readonly string PropLastModified = "LastModified";
            internal static readonly string PropIsInline = "IsInline";
            internal static readonly string PropContentId = "ContentId";
            internal static readonly string PropAttachmentFile = "AttachmentFile";
            internal static readonly string PropReplyAll = "ReplyAll";
            internal static readonly string PropSaveAsDraft = "SaveAsDraft";
            internal static readonly string PropReason = "Reaason";
            internal static readonly string PropSendResponse = "SendResponse";
            internal static readonly string PropAccepted = "Accepted";
            internal static readonly string PropDeclined = "Declined";
            internal static readonly string PropTentative = "Tentative";
            internal static readonly string PropAppointmentId = "AppointmentId";
            internal static readonly string PropEmailAddress = "EmailAddress";
            internal static readonly string PropAttendanceRequirement = "AttendanceRequirement";
            internal static readonly string PropCurrentlyScheduleOn = "CurrentlyScheduledOn";
            internal static readonly string PropAvailableAttendees = "AvailableAttendees";
            internal static readonly string PropUnavailableAttendees = "UnavailableAttendees";
            internal static readonly string PropEmailId = "EmailId";
            internal static readonly string PropFromAddress = "FromAddress";
        }

        /// <summary>
        /// Names of method parameters, kept apart from property names even where the text is the
        /// same.
        /// </summary>
        internal static class Parameters
        {
            /// <summary>
            /// Reads a const, so its value is "OnBehalfOf" whichever nested class initializes
            /// first.
            /// </summary>
            internal static readonly string OnBehalfOf = ServiceProps.PropOnBehalfOf;
        }

        /// <summary>
        /// Names and display texts for service parameters that apply to Microsoft Graph.
        /// </summary>
        internal static class ServiceParams
        {
            /// <summary>
            /// nameof on the field itself gives "MSGraphSubIncl", so the stored name follows any
            /// rename of the field.
            /// </summary>
            internal static readonly string MSGraphSubIncl = nameof(MSGraphSubIncl);
            /// <summary>
            /// Text shown to users for MSGraphSubIncl; it can be reworded without changing the
            /// parameter's name.
            /// </summary>
            internal static readonly string MSGraphSubInclDisplay = "MSGraph only, Include sub folders";
        }
    }
}
