/*
 * Publishes an appointment object to the SmartObject broker and runs its calls against either
 * Microsoft Graph or Exchange Web Services. DescribeSchema declares the object's properties and
 * ten methods, each with its inputs and returns. Execute takes the result table from the base
 * class and fills the property maps on first use, under a lock guarded by a static flag. It then
 * dispatches on ExecutingMethod to one private handler. Each handler reads its inputs from
 * ExecutingServiceObject, calls MSGraphClient when ServiceSettings.IsMSGraph is true and
 * ExchangeClient otherwise, and writes any rows into that table. Both maps key each field by the
 * "appt" prefix plus the property name: _mapper binds EWS items, while _mgmapper binds Graph
 * events through converters that join lists into semicolon-separated strings and turn Graph times
 * into server-local times.
 */
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Graph = Microsoft.Graph;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    /// <summary>
    /// The generic argument makes ExecutingMethod an AppointmentMethod value, so Execute can switch
    /// directly on the enum.
    /// </summary>
    internal class AppointmentServiceObject : ExchangeServiceObject<AppointmentServiceObject.AppointmentMethod>
    {
        /// <summary>
        /// Each value is passed to SoFactory.CreateMethod in DescribeSchema and has a matching case
        /// in Execute. A new value needs both: without the first it is never published, and without
        /// the second Execute runs nothing and returns the base result table untouched.
        /// </summary>
        internal enum AppointmentMethod
        {
            Create,
            Delete,
            List,
            ListSuggested,
            Load,
            Update,
            Cancel,
            Accept,
            Decline,
            AcceptTentatively
        }

        /// <summary>
        /// Set to true only at the end of InjectPropertyMap, and read twice in Execute, once
        /// outside and once inside the lock, so the maps are filled once rather than on every call.
        /// Because it is static, the flag is shared by every instance of this class.
        /// </summary>
        private static bool _isMapPopulated = false;
        /// <summary>
        /// Prepended to every property name when InjectPropertyMap builds map keys, so each key is
        /// "appt" followed by the property's name. DescribeSchema stores the same constant in the
        /// object's MapPrefix metadata, which keeps the keys and the metadata in step.
        /// </summary>
        private const string MapperPrefix = "appt";

        /// <summary>
        /// The settings go to the base class, and the handlers read them back through
        /// ServiceSettings, mainly IsMSGraph and PageSize.
        /// </summary>
        public AppointmentServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        /// <summary>
        /// Builds the broker-facing definition. It creates one service object carrying every
        /// property, adds ten methods that each pick a subset of those properties as inputs and
        /// returns, and registers the object on the service instance at the end. AddInput is given
        /// true for exactly the properties that the handlers later read with GetValue(..., true).
        /// </summary>
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            #region so appointment

            // The declared types decide how the broker holds each value. Attendee lists, which the
            // handlers produce as semicolon-joined strings, are Memo; counts are Number; flags are
            // YesNo. The last property uses the literal "OnBehalfOf" instead of a Constants entry,
            // so the Create input and the GetValue call in Create must spell it the same way.
            var serviceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectAppointment, CommonNameOf.ServiceObjectAppointment, true)
                .AddProperty(Constants.ServiceProps.PropId, CommonNameOf.PropId, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSubject, CommonNameOf.PropSubject, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropBody, CommonNameOf.PropBody, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropStartDate, CommonNameOf.PropStartDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropEndDate, CommonNameOf.PropEndDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropTimeZone, CommonNameOf.PropTimeZone, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropTimeZoneDisplayName, CommonNameOf.PropTimeZoneDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropUtcOffset, CommonNameOf.PropUtcOffset, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropLocation, CommonNameOf.PropLocation, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRemindMinutesBeforeStart, CommonNameOf.PropReminderMinutesBeforeStart, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsAllDayEvent, CommonNameOf.PropIsAllDayEvent, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRequiredAttendees, CommonNameOf.PropRequiredAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropOptionalAttendees, CommonNameOf.PropOptionalAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropLegacyFreeBusyStatus, CommonNameOf.PropLegacyFreeBusyStatus, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropLegacyFreeBusyStatusDisplayName, CommonNameOf.PropLegacyFreeBusyStatusDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropOnlineMeetingUrl, CommonNameOf.PropOnlineMeetingUrl, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropPreview, CommonNameOf.PropPreview, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropCategory, CommonNameOf.PropCategory, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAdjacentMeetingCount, CommonNameOf.PropAdjacentMeetingCount, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAllowNewTimeProposal, CommonNameOf.PropAllowNewTimeProposal, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropReplyTime, CommonNameOf.PropReplyTime, SoType.DateTime, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSequenceNumber, CommonNameOf.PropSequnceNumber, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAppointmentType, CommonNameOf.PropAppointmentType, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAppointmentTypeDisplayName, CommonNameOf.PropAppointmentTypeDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropTotalConflicts, CommonNameOf.PropTotalConflicts, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropConversationId, CommonNameOf.PropConversationId, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropCreatedOn, CommonNameOf.PropCreatedOn, SoType.DateTime, string.Empty)
                .AddProperty(Constants.ServiceProps.PropReceivedOn, CommonNameOf.PropReceivedOn, SoType.DateTime, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSentOn, CommonNameOf.PropSentOn, SoType.DateTime, string.Empty)
                .AddProperty(Constants.ServiceProps.PropDisplayTo, CommonNameOf.PropDisplayTo, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropDisplayCc, CommonNameOf.PropDisplayCc, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropDuration, CommonNameOf.PropDuration, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropHasAttachments, CommonNameOf.PropHasAttachments, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsCancelled, CommonNameOf.PropIsCancelled, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsFromMe, CommonNameOf.PropIsFromMe, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsMeeting, CommonNameOf.PropIsMeeting, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsOnlineMeeting, CommonNameOf.PropIsOnlineMeeting, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsRecurring, CommonNameOf.PropIsRecurring, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsResponseRequested, CommonNameOf.PropIsResponseRequested, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropMeetingRequestSent, CommonNameOf.PropRequestSent, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropMeetingResponseType, CommonNameOf.PropMeetingResponseType, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropMeetingResponseTypeDisplayName, CommonNameOf.PropMeetingResponseTypeDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropOrganizer, CommonNameOf.PropOrganizer, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropOriginalStart, CommonNameOf.PropOriginalStart, SoType.DateTime, string.Empty)
                .AddProperty(Constants.ServiceProps.PropResources, CommonNameOf.PropResources, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSuggestionQuality, CommonNameOf.PropSuggestionQuality, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSuggestionQualityDisplayName, CommonNameOf.PropSuggestionQualityDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsWorkTime, CommonNameOf.PropIsWorkTime, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAttending, CommonNameOf.PropAttending, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropNotAttending, CommonNameOf.PropNotAttending, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRoom, CommonNameOf.PropRoom, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRoomList, CommonNameOf.PropRoomList, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAcceptedAttendees, CommonNameOf.PropAcceptedAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropDeclinedAttendees, CommonNameOf.PropDeclinedAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropTentativeAttendees, CommonNameOf.PropTentativeAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropAvailableAttendees, CommonNameOf.PropAvailableAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropUnavailableAttendees, CommonNameOf.PropUnavailableAttendees, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropReason, CommonNameOf.PropReason, SoType.Memo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropSendResponse, CommonNameOf.PropSendResponse, SoType.YesNo, string.Empty)
                .AddProperty(Constants.ServiceProps.PropCurrentlyScheduleOn, CommonNameOf.PropCurrentlyScheduledOn, SoType.DateTime, string.Empty)
                .AddProperty("OnBehalfOf", CommonNameOf.PropOnBehalfOf, SoType.Text);
            // Stores the key prefix and this class's full type name on the object. The prefix is
            // the same MapperPrefix used for the property map keys.
            serviceObject.MetaData.SetValue(Constants.Attributes.MapPrefix, MapperPrefix);
            serviceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(AppointmentServiceObject).FullName);
            #endregion

            // List takes a required start and end date and returns summary fields. Body, the
            // attendee lists and SentOn are not among its returns, so the EWS path, which builds
            // its property set from these returns, does not request them.
            var methodListAppoinments = SoFactory.CreateMethod(AppointmentMethod.List, CommonNameOf.MethodList, MethodType.List);
            serviceObject.Methods.Create(methodListAppoinments)
                .AddInput(Constants.ServiceProps.PropStartDate, true)
                .AddInput(Constants.ServiceProps.PropEndDate, true)
                .AddReturn(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropSubject)
                .AddReturn(Constants.ServiceProps.PropStartDate)
                .AddReturn(Constants.ServiceProps.PropEndDate)
                .AddReturn(Constants.ServiceProps.PropTimeZone)
                .AddReturn(Constants.ServiceProps.PropLocation)
                .AddReturn(Constants.ServiceProps.PropRemindMinutesBeforeStart)
                .AddReturn(Constants.ServiceProps.PropIsAllDayEvent)
                .AddReturn(Constants.ServiceProps.PropLegacyFreeBusyStatus)
                .AddReturn(Constants.ServiceProps.PropLegacyFreeBusyStatusDisplayName)
                .AddReturn(Constants.ServiceProps.PropIsOnlineMeeting)
                .AddReturn(Constants.ServiceProps.PropPreview)
                .AddReturn(Constants.ServiceProps.PropAllowNewTimeProposal)
                .AddReturn(Constants.ServiceProps.PropAppointmentType)
                .AddReturn(Constants.ServiceProps.PropAppointmentTypeDisplayName)
                .AddReturn(Constants.ServiceProps.PropConversationId)
                .AddReturn(Constants.ServiceProps.PropCreatedOn)
                .AddReturn(Constants.ServiceProps.PropReceivedOn)
                .AddReturn(Constants.ServiceProps.PropDisplayTo)
                .AddReturn(Constants.ServiceProps.PropDisplayCc)
                .AddReturn(Constants.ServiceProps.PropDuration)
                .AddReturn(Constants.ServiceProps.PropHasAttachments)
                .AddReturn(Constants.ServiceProps.PropIsFromMe)
                .AddReturn(Constants.ServiceProps.PropIsMeeting)
                .AddReturn(Constants.ServiceProps.PropIsRecurring)
                .AddReturn(Constants.ServiceProps.PropIsResponseRequested)
                .AddReturn(Constants.ServiceProps.PropMeetingRequestSent)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseType)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseTypeDisplayName)
                .AddReturn(Constants.ServiceProps.PropOrganizer)
                .AddReturn(Constants.ServiceProps.PropCategory);

            // ListSuggested needs the organizer, the date window, the required attendees and a
            // duration; the other inputs narrow the search. Its returns are filled by hand in
            // ListSuggested rather than through a mapper, so a return added here also needs a
            // SetValue call there.
            var methodListSuggested = SoFactory.CreateMethod(AppointmentMethod.ListSuggested, CommonNameOf.MethodListSuggested, MethodType.List);
            serviceObject.Methods.Create(methodListSuggested)
                .AddInput(Constants.ServiceProps.PropOrganizer, true)
                .AddInput(Constants.ServiceProps.PropStartDate, true)
                .AddInput(Constants.ServiceProps.PropEndDate, true)
                .AddInput(Constants.ServiceProps.PropRequiredAttendees, true)
                .AddInput(Constants.ServiceProps.PropTimeZone, false)
                .AddInput(Constants.ServiceProps.PropOptionalAttendees, false)
                .AddInput(Constants.ServiceProps.PropResources, false)
                .AddInput(Constants.ServiceProps.PropRoom, false)
                .AddInput(Constants.ServiceProps.PropDuration, true)
                .AddInput(Constants.ServiceProps.PropCurrentlyScheduleOn, false)
                .AddReturn(Constants.ServiceProps.PropStartDate)
                .AddReturn(Constants.ServiceProps.PropEndDate)
                .AddReturn(Constants.ServiceProps.PropTotalConflicts)
                .AddReturn(Constants.ServiceProps.PropSuggestionQuality)
                .AddReturn(Constants.ServiceProps.PropSuggestionQualityDisplayName)
                .AddReturn(Constants.ServiceProps.PropIsWorkTime)
                .AddReturn(Constants.ServiceProps.PropAvailableAttendees)
                .AddReturn(Constants.ServiceProps.PropUnavailableAttendees);

            // Load takes only the Id and returns the widest set of fields, including Body and the
            // attendee lists. On the EWS path, Load builds its fetch property set from these
            // returns.
            var methodLoadAppoinment = SoFactory.CreateMethod(AppointmentMethod.Load, CommonNameOf.MethodLoad, MethodType.Read);
            serviceObject.Methods.Create(methodLoadAppoinment)
                .AddInput(Constants.ServiceProps.PropId, true)
                .AddReturn(Constants.ServiceProps.PropSubject)
                .AddReturn(Constants.ServiceProps.PropBody)
                .AddReturn(Constants.ServiceProps.PropStartDate)
                .AddReturn(Constants.ServiceProps.PropEndDate)
                .AddReturn(Constants.ServiceProps.PropTimeZone)
                .AddReturn(Constants.ServiceProps.PropLocation)
                .AddReturn(Constants.ServiceProps.PropRemindMinutesBeforeStart)
                .AddReturn(Constants.ServiceProps.PropIsAllDayEvent)
                .AddReturn(Constants.ServiceProps.PropRequiredAttendees)
                .AddReturn(Constants.ServiceProps.PropOptionalAttendees)
                .AddReturn(Constants.ServiceProps.PropLegacyFreeBusyStatus)
                .AddReturn(Constants.ServiceProps.PropLegacyFreeBusyStatusDisplayName)
                .AddReturn(Constants.ServiceProps.PropIsOnlineMeeting)
                .AddReturn(Constants.ServiceProps.PropPreview)
                .AddReturn(Constants.ServiceProps.PropAdjacentMeetingCount)
                .AddReturn(Constants.ServiceProps.PropAllowNewTimeProposal)
                .AddReturn(Constants.ServiceProps.PropSequenceNumber)
                .AddReturn(Constants.ServiceProps.PropAppointmentType)
                .AddReturn(Constants.ServiceProps.PropAppointmentTypeDisplayName)
                .AddReturn(Constants.ServiceProps.PropTotalConflicts)
                .AddReturn(Constants.ServiceProps.PropConversationId)
                .AddReturn(Constants.ServiceProps.PropCreatedOn)
                .AddReturn(Constants.ServiceProps.PropReceivedOn)
                .AddReturn(Constants.ServiceProps.PropSentOn)
                .AddReturn(Constants.ServiceProps.PropDisplayTo)
                .AddReturn(Constants.ServiceProps.PropDisplayCc)
                .AddReturn(Constants.ServiceProps.PropDuration)
                .AddReturn(Constants.ServiceProps.PropHasAttachments)
                .AddReturn(Constants.ServiceProps.PropIsCancelled)
                .AddReturn(Constants.ServiceProps.PropIsFromMe)
                .AddReturn(Constants.ServiceProps.PropIsRecurring)
                .AddReturn(Constants.ServiceProps.PropIsResponseRequested)
                .AddReturn(Constants.ServiceProps.PropMeetingRequestSent)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseType)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseTypeDisplayName)
                .AddReturn(Constants.ServiceProps.PropResources)
                .AddReturn(Constants.ServiceProps.PropAcceptedAttendees)
                .AddReturn(Constants.ServiceProps.PropDeclinedAttendees)
                .AddReturn(Constants.ServiceProps.PropTentativeAttendees)
                .AddReturn(Constants.ServiceProps.PropCategory)
                .AddReturn(Constants.ServiceProps.PropSubject);

            // Unlike the methods above, this one is registered first and its inputs are added
            // afterwards to the same method object. Subject, both dates and the time zone are
            // required, and only the Id comes back, set by Create from the client's result.
            var methodCreateAppointment = SoFactory.CreateMethod(AppointmentMethod.Create, CommonNameOf.MethodCreate, MethodType.Create);
            serviceObject.Methods.Create(methodCreateAppointment);
            methodCreateAppointment.AddInput(Constants.ServiceProps.PropSubject, true)
                .AddInput(Constants.ServiceProps.PropBody)
                .AddInput(Constants.ServiceProps.PropStartDate, true)
                .AddInput(Constants.ServiceProps.PropEndDate, true)
                .AddInput(Constants.ServiceProps.PropTimeZone, true)
                .AddInput(Constants.ServiceProps.PropLocation)
                .AddInput(Constants.ServiceProps.PropRemindMinutesBeforeStart)
                .AddInput(Constants.ServiceProps.PropIsAllDayEvent)
                .AddInput(Constants.ServiceProps.PropRequiredAttendees)
                .AddInput(Constants.ServiceProps.PropOptionalAttendees)
                .AddInput(Constants.ServiceProps.PropLegacyFreeBusyStatus)
                .AddInput(Constants.ServiceProps.PropOnlineMeetingUrl)
                .AddInput(Constants.ServiceProps.PropIsResponseRequested)
                .AddInput(Constants.ServiceProps.PropAllowNewTimeProposal)
                .AddInput(Constants.ServiceProps.PropCategory)
                .AddInput("OnBehalfOf")
                .AddReturn(Constants.ServiceProps.PropId);

            // Takes the Id only and declares no returns.
            var methodDeleteAppointment = SoFactory.CreateMethod(AppointmentMethod.Delete, CommonNameOf.MethodDelete, MethodType.Delete);
            serviceObject.Methods.Create(methodDeleteAppointment);
            methodDeleteAppointment.AddInput(Constants.ServiceProps.PropId, true);

            // Only the Id is required; every other input is optional. Unlike Create, Update has no
            // OnBehalfOf input.
            var methodUpdateAppointment = SoFactory.CreateMethod(AppointmentMethod.Update, CommonNameOf.MethodUpdate, MethodType.Update);
            serviceObject.Methods.Create(methodUpdateAppointment);
            methodUpdateAppointment.AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropSubject)
                .AddInput(Constants.ServiceProps.PropBody)
                .AddInput(Constants.ServiceProps.PropStartDate)
                .AddInput(Constants.ServiceProps.PropEndDate)
                .AddInput(Constants.ServiceProps.PropTimeZone)
                .AddInput(Constants.ServiceProps.PropLocation)
                .AddInput(Constants.ServiceProps.PropRemindMinutesBeforeStart)
                .AddInput(Constants.ServiceProps.PropIsAllDayEvent)
                .AddInput(Constants.ServiceProps.PropRequiredAttendees)
                .AddInput(Constants.ServiceProps.PropOptionalAttendees)
                .AddInput(Constants.ServiceProps.PropLegacyFreeBusyStatus)
                .AddInput(Constants.ServiceProps.PropOnlineMeetingUrl)
                .AddInput(Constants.ServiceProps.PropIsResponseRequested)
                .AddInput(Constants.ServiceProps.PropAllowNewTimeProposal)
                .AddInput(Constants.ServiceProps.PropCategory);

            // Cancel, Accept, Decline and AcceptTentatively are Execute-type methods. Each takes
            // the Id plus one optional value and declares no returns.
            var methodCancelAppointment = SoFactory.CreateMethod(AppointmentMethod.Cancel, CommonNameOf.MethodCancel, MethodType.Execute);
            serviceObject.Methods.Create(methodCancelAppointment);
            methodCancelAppointment.AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropReason);

            // SendResponse is optional here; the Accept handler reads it as a plain bool.
            var methodAcceptAppointment = SoFactory.CreateMethod(AppointmentMethod.Accept, CommonNameOf.MethodAccept, MethodType.Execute);
            serviceObject.Methods.Create(methodAcceptAppointment);
            methodAcceptAppointment.AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropSendResponse);

            var methodDeclineAppointment = SoFactory.CreateMethod(AppointmentMethod.Decline, CommonNameOf.MethodDecline, MethodType.Execute);
            serviceObject.Methods.Create(methodDeclineAppointment);
            methodDeclineAppointment.AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropSendResponse);

            var methodAcceptTentativelyAppointment = SoFactory.CreateMethod(AppointmentMethod.AcceptTentatively, CommonNameOf.MethodAcceptTentatively, MethodType.Execute);
            serviceObject.Methods.Create(methodAcceptTentativelyAppointment);
            methodAcceptTentativelyAppointment.AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropSendResponse);

            // The object is registered last, so it is added with all ten methods already attached.
            serviceInstance.ServiceObjects.Create(serviceObject);
        }

        /// <summary>
        /// Fills both maps in one pass; Execute calls it only under the lock while the static flag
        /// is false. Each key is MapperPrefix plus a property name. Each value pairs a schema
        /// definition with an optional converter that turns the backend value into what the broker
        /// column holds. Properties such as Attending, Room or the accepted and declined lists have
        /// no entry in either map.
        /// </summary>
        private void InjectPropertyMap()
        {
            // In the EWS map, most entries copy the item property unchanged. Converters are
            // supplied only where the EWS type differs from the broker column type.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create(ItemSchema.Body));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropStartDate, PropertyMapInfo.Create(AppointmentSchema.Start));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropEndDate, PropertyMapInfo.Create(AppointmentSchema.End));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTimeZone, PropertyMapInfo.Create(AppointmentSchema.TimeZone));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropLocation, PropertyMapInfo.Create(AppointmentSchema.Location));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropRemindMinutesBeforeStart, PropertyMapInfo.Create(ItemSchema.ReminderMinutesBeforeStart));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsAllDayEvent, PropertyMapInfo.Create(AppointmentSchema.IsAllDayEvent));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsCancelled, PropertyMapInfo.Create(AppointmentSchema.IsCancelled));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsFromMe, PropertyMapInfo.Create(ItemSchema.IsFromMe));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropLegacyFreeBusyStatus, PropertyMapInfo.Create(AppointmentSchema.LegacyFreeBusyStatus));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsOnlineMeeting, PropertyMapInfo.Create(AppointmentSchema.IsOnlineMeeting));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPreview, PropertyMapInfo.Create(ItemSchema.Preview));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAllowNewTimeProposal, PropertyMapInfo.Create(AppointmentSchema.AllowNewTimeProposal));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAppointmentType, PropertyMapInfo.Create(AppointmentSchema.AppointmentType));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropConversationId, PropertyMapInfo.Create(ItemSchema.ConversationId));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCreatedOn, PropertyMapInfo.Create(ItemSchema.DateTimeCreated));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReceivedOn, PropertyMapInfo.Create(ItemSchema.DateTimeReceived));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSentOn, PropertyMapInfo.Create(ItemSchema.DateTimeSent));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayTo, PropertyMapInfo.Create(ItemSchema.DisplayTo));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayCc, PropertyMapInfo.Create(ItemSchema.DisplayCc));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropHasAttachments, PropertyMapInfo.Create(ItemSchema.HasAttachments));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsMeeting, PropertyMapInfo.Create(AppointmentSchema.IsMeeting));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsRecurring, PropertyMapInfo.Create(AppointmentSchema.IsRecurring));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsResponseRequested, PropertyMapInfo.Create(AppointmentSchema.IsResponseRequested));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMeetingRequestSent, PropertyMapInfo.Create(AppointmentSchema.MeetingRequestWasSent));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMeetingResponseType, PropertyMapInfo.Create(AppointmentSchema.MyResponseType));
            // Organizer is an EmailAddress, so the converter keeps only its display name and drops
            // the address.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropOrganizer, PropertyMapInfo.Create<EmailAddress>(AppointmentSchema.Organizer, organizer => organizer.Name));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCategory, PropertyMapInfo.Create(ItemSchema.Categories));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAdjacentMeetingCount, PropertyMapInfo.Create(AppointmentSchema.AdjacentMeetingCount));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSequenceNumber, PropertyMapInfo.Create(AppointmentSchema.AppointmentSequenceNumber));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalConflicts, PropertyMapInfo.Create(AppointmentSchema.ConflictingMeetingCount));

            // FlattenAttendeeCollection turns each attendee collection into one
            // semicolon-separated string of addresses. It is used the same way for required
            // attendees, optional attendees and resources.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropRequiredAttendees, PropertyMapInfo.Create<AttendeeCollection>(AppointmentSchema.RequiredAttendees, FlattenAttendeeCollection));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropOptionalAttendees, PropertyMapInfo.Create<AttendeeCollection>(AppointmentSchema.OptionalAttendees, FlattenAttendeeCollection));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropResources, PropertyMapInfo.Create<AttendeeCollection>(AppointmentSchema.Resources, FlattenAttendeeCollection));

            // Duration is stored in minutes through TotalMinutes. For example, 1 hour 30 minutes
            // gives 90, and 45 seconds gives 0.75 because the value is fractional.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDuration, PropertyMapInfo.Create<TimeSpan>(AppointmentSchema.Duration, timespan => timespan.TotalMinutes));

            //mapper for microsoft graph

            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
            // The Graph entries reuse the EWS schema definitions, but their converters take Graph
            // model types, so the same key reads a differently shaped object.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
            // Only the body's content text is kept; a null body yields null through the
            // conditional access.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create<Graph.ItemBody>(ItemSchema.Body, body => body?.Content));
            // Graph start and end arrive as a time string plus a time-zone name;
            // GetLocalDTFromDTTZ turns each pair into the server's local time.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropStartDate, PropertyMapInfo.Create<Graph.DateTimeTimeZone>(AppointmentSchema.Start, GetLocalDTFromDTTZ));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropEndDate, PropertyMapInfo.Create<Graph.DateTimeTimeZone>(AppointmentSchema.End, GetLocalDTFromDTTZ));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTimeZone, PropertyMapInfo.Create(AppointmentSchema.TimeZone));
            // In Graph, Location is an object, so only its display name is kept; a null location
            // gives null.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropLocation, PropertyMapInfo.Create<Graph.Location>(AppointmentSchema.Location, location => location?.DisplayName));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropRemindMinutesBeforeStart, PropertyMapInfo.Create(ItemSchema.ReminderMinutesBeforeStart));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsAllDayEvent, PropertyMapInfo.Create(AppointmentSchema.IsAllDayEvent));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsCancelled, PropertyMapInfo.Create(AppointmentSchema.IsCancelled));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsFromMe, PropertyMapInfo.Create(ItemSchema.IsFromMe));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropLegacyFreeBusyStatus, PropertyMapInfo.Create(AppointmentSchema.LegacyFreeBusyStatus));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsOnlineMeeting, PropertyMapInfo.Create(AppointmentSchema.IsOnlineMeeting));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPreview, PropertyMapInfo.Create(ItemSchema.Preview));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAllowNewTimeProposal, PropertyMapInfo.Create(AppointmentSchema.AllowNewTimeProposal));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAppointmentType, PropertyMapInfo.Create(AppointmentSchema.AppointmentType));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropConversationId, PropertyMapInfo.Create(ItemSchema.ConversationId));
            // These converters take the DateTimeOffset's clock part, whose Kind is Unspecified,
            // and ToLocalTime treats that as UTC. For example, 09:00 with a zero offset becomes
            // 10:00 on a server at UTC+1. A null input gives null. The same rule is used for the
            // received and sent times.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCreatedOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeCreated, date =>
            {
                return date?.DateTime.ToLocalTime();
            }));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReceivedOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeReceived, date =>
            {
                return date?.DateTime.ToLocalTime();
            }));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSentOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeSent, date =>
            {
                return date?.DateTime.ToLocalTime();
            }));
            // DisplayTo and DisplayCc are rebuilt from the Graph attendee list. To takes the
            // display names of required attendees, and Cc takes those of optional attendees.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayTo, PropertyMapInfo.Create<List<Graph.Attendee>>(ItemSchema.DisplayTo, FlattenMGAttendeeDisplayTo));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayCc, PropertyMapInfo.Create<List<Graph.Attendee>>(ItemSchema.DisplayCc, FlattenMGAttendeeDisplayCC));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropHasAttachments, PropertyMapInfo.Create(ItemSchema.HasAttachments));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsMeeting, PropertyMapInfo.Create(AppointmentSchema.IsMeeting));
            // Graph has no recurring flag, so one is derived from the event type. Any value other
            // than SingleInstance, such as an occurrence or the series master, counts as
            // recurring, and a missing type counts as not recurring.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsRecurring, PropertyMapInfo.Create<Graph.EventType?>(AppointmentSchema.IsRecurring, et =>
            {
                return et != null && !et.Equals(Graph.EventType.SingleInstance) ? true : false;
            }));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsResponseRequested, PropertyMapInfo.Create(AppointmentSchema.IsResponseRequested));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMeetingRequestSent, PropertyMapInfo.Create(AppointmentSchema.MeetingRequestWasSent));
            // Only the Response member of the response status is kept; a null status gives null.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMeetingResponseType, PropertyMapInfo.Create<Graph.ResponseStatus>(AppointmentSchema.MyResponseType, rs => rs?.Response));
            // The organizer's name is reached through two nullable levels, and if either level is
            // missing the result is null.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropOrganizer, PropertyMapInfo.Create<Graph.Recipient>(AppointmentSchema.Organizer, recipient => recipient?.EmailAddress?.Name));
            // Categories are joined into one string; for example, the two categories Red and Blue
            // give "Red;Blue".
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCategory, PropertyMapInfo.Create<List<string>>(ItemSchema.Categories, FlattenStringArray));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropAdjacentMeetingCount, PropertyMapInfo.Create(AppointmentSchema.AdjacentMeetingCount));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSequenceNumber, PropertyMapInfo.Create(AppointmentSchema.AppointmentSequenceNumber));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalConflicts, PropertyMapInfo.Create(AppointmentSchema.ConflictingMeetingCount));

            // The required and optional columns both read the same Graph attendee list. Each
            // filters that list by Type and keeps the email addresses.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropRequiredAttendees, PropertyMapInfo.Create<List<Graph.Attendee>>(AppointmentSchema.RequiredAttendees, FlattenMGAttendeeRequired));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropOptionalAttendees, PropertyMapInfo.Create<List<Graph.Attendee>>(AppointmentSchema.OptionalAttendees, FlattenMGAttendeeOptional));
            // Resources uses the EWS flattener in this map as well, so its converter is typed to
            // AttendeeCollection.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropResources, PropertyMapInfo.Create<AttendeeCollection>(AppointmentSchema.Resources, FlattenAttendeeCollection));

            // Uses the same minute conversion as the EWS map.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDuration, PropertyMapInfo.Create<TimeSpan>(AppointmentSchema.Duration, timespan => timespan.TotalMinutes));

            // The flag is set last, so the checks in Execute stop calling this method only after
            // both maps have been filled.
            _isMapPopulated = true;
        }

        /// <summary>
        /// Turns a Graph date-time and time-zone pair into a DateTime in the server's local time.
        /// It parses the string, keeps only the clock time, finds the offset the named zone has at
        /// that clock time (so daylight saving applies), rebuilds the instant with that offset and
        /// converts it to local. For example, 10:00 in a zone at UTC+2 is 08:00 UTC, returned as
        /// 09:00 on a server at UTC+1. An unknown zone name makes FindSystemTimeZoneById throw, and
        /// an unparsable string makes Parse throw.
        /// </summary>
        private static object GetLocalDTFromDTTZ(Graph.DateTimeTimeZone dateTZ)
        {
            TimeZoneInfo apptTZ = TimeZoneInfo.FindSystemTimeZoneById(dateTZ.TimeZone);
            // Any offset written in the string is discarded, because only dt.DateTime is used
            // below.
            DateTimeOffset dt = DateTimeOffset.Parse(dateTZ.DateTime);
            // dt.DateTime has Kind Unspecified, so GetUtcOffset works from the wall-clock value
            // and returns the appointment zone's offset for that moment.
            TimeSpan utctonow = apptTZ.GetUtcOffset(dt.DateTime);
            DateTimeOffset result = new DateTimeOffset(dt.DateTime, utctonow);
            // LocalDateTime converts the rebuilt instant to the server's own zone; the
            // appointment's zone does not survive in the result.
            return result.LocalDateTime;
        }

        /// <summary>
        /// Joins each attendee's Address with ";" between entries and no separator at either end;
        /// for example, attendees A and B give "A;B". An empty collection gives an empty string.
        /// The length check means that leading null or empty addresses do not cause a separator to
        /// be written first.
        /// </summary>
        private static object FlattenAttendeeCollection(AttendeeCollection attendeeCollection)
        {
            var builder = new StringBuilder();
            foreach (var attendee in attendeeCollection)
            {
                if (builder.Length > 0)
                {
                    builder.Append(";");
                }

                builder.Append(attendee.Address);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Keeps only attendees whose Type is Required and joins their email addresses with ";". If
        /// no attendee is required, the result is an empty string.
        /// </summary>
        private static object FlattenMGAttendeeRequired(List<Graph.Attendee> attList)
        {
            var builder = new StringBuilder();
            foreach (var attendee in attList)
            {
                if (attendee.Type == Graph.AttendeeType.Required)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }

                    // The conditional access turns a missing EmailAddress into a null append,
                    // which adds no text.
                    builder.Append(attendee?.EmailAddress?.Address);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Works like the required-attendee version but keeps attendees whose Type is Optional, and
        /// feeds the optional-attendee column of the Graph map.
        /// </summary>
        private static object FlattenMGAttendeeOptional(List<Graph.Attendee> attList)
        {
            var builder = new StringBuilder();
            foreach (var attendee in attList)
            {
                if (attendee.Type == Graph.AttendeeType.Optional)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }

                    builder.Append(attendee?.EmailAddress?.Address);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Filters required attendees like FlattenMGAttendeeRequired, but joins display names
        /// instead of addresses; the result feeds the DisplayTo column.
        /// </summary>
        private static object FlattenMGAttendeeDisplayTo(List<Graph.Attendee> attList)
        {
            var builder = new StringBuilder();
            foreach (var attendee in attList)
            {
                if (attendee.Type == Graph.AttendeeType.Required)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }

                    builder.Append(attendee?.EmailAddress?.Name);
                }
            }

            return builder.ToString();
        }
        /// <summary>
        /// Joins the category strings with ";" and no separator at either end; an empty list gives
        /// an empty string.
        /// </summary>
        private static object FlattenStringArray(List<string> strings)
        {
            var builder = new StringBuilder();
            foreach (string _string in strings)
            {
                if (builder.Length > 0)
                {
                    builder.Append(";");
                }

                builder.Append(_string);
            }

            return builder.ToString();
        }
        /// <summary>
        /// Joins the display names of optional attendees with ";"; the result feeds the DisplayCc
        /// column.
        /// </summary>
        private static object FlattenMGAttendeeDisplayCC(List<Graph.Attendee> attList)
        {
            var builder = new StringBuilder();
            foreach (var attendee in attList)
            {
                if (attendee.Type == Graph.AttendeeType.Optional)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }

                    builder.Append(attendee?.EmailAddress?.Name);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Entry point for every call. The base class supplies the result table, the maps are
        /// filled if needed, and the executing method then selects one handler. Handlers that
        /// return data add rows to the table, while the others leave it as the base call returned
        /// it.
        /// </summary>
        public override DataTable Execute(ServiceObject serviceObject)
        {
            // The base call comes first, and the switch below works on the table it returns.
            DataTable resultTable = base.Execute(serviceObject);

            // The flag is checked again inside the lock because another thread may have filled the
            // maps while this one was waiting. Without the second check, InjectPropertyMap would
            // try to add every key a second time.
            if (!_isMapPopulated)
            {
                lock (_lock)
                {
                    if (!_isMapPopulated)
                    {
                        InjectPropertyMap();
                    }
                }
            }

            // Every AppointmentMethod value has a case here. A value without a case would skip the
            // switch and return the table unchanged.
            switch (ExecutingMethod)
            {
                case AppointmentMethod.Delete:
                    Delete();
                    break;
                case AppointmentMethod.List:
                    List(resultTable);
                    break;
                case AppointmentMethod.Create:
                    Create(resultTable);
                    break;
                case AppointmentMethod.Load:
                    Load(resultTable);
                    break;
                case AppointmentMethod.Update:
                    Update();
                    break;
                case AppointmentMethod.Cancel:
                    Cancel();
                    break;
                case AppointmentMethod.Accept:
                    Accept();
                    break;
                case AppointmentMethod.Decline:
                    Decline();
                    break;
                case AppointmentMethod.AcceptTentatively:
                    AcceptTentatively();
                    break;
                case AppointmentMethod.ListSuggested:
                    ListSuggested(resultTable);
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Reads the required date window and rejects a start later than the end; equal dates pass.
        /// It then fetches the appointments in that window from the selected backend and binds them
        /// as rows, using the return columns of the first method.
        /// </summary>
        private void List(DataTable resultTable)
        {
            var startDate = ExecutingServiceObject.GetValue<DateTime>(Constants.ServiceProps.PropStartDate, true);
            var endDate = ExecutingServiceObject.GetValue<DateTime>(Constants.ServiceProps.PropEndDate, true);
            if (startDate > endDate)
            {
                // The exception message is formatted with the end and start property display
                // names, in that order.
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.InvalidDateRangeException, CommonNameOf.PropEndDate, CommonNameOf.PropStartDate));
            }

            if (ServiceSettings.IsMSGraph)
            {
                // The page size from the settings is passed to the Graph client, and 1 is used
                // when the settings are absent.
                int pageSize = ServiceSettings != null ? ServiceSettings.PageSize : 1;
                var appointments = MSGraphClient.GetAppointments(startDate, endDate, pageSize);
                // Methods[0] is taken as the method whose returns decide which columns are bound
                // for each appointment.
                _mgmapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], appointments, false);
            }
            else
            {
                // The CalendarView limits results to ServiceSettings.PageSize items and starts
                // with an empty PropertySet, so only the properties added below are fetched.
                var calendarView = new CalendarView(startDate, endDate, ServiceSettings.PageSize)
                {
                    PropertySet = new PropertySet()
                };

                // Adds the EWS definition for each of the method's returns, so fields the caller
                // did not ask for are not requested from the server.
                foreach (var propertyDefinition in _mapper.GetReturnPropertyDefinitions(ExecutingServiceObject.Methods[0]))
                {
                    calendarView.PropertySet.Add(propertyDefinition);
                }
                // The date window is passed to the client along with the view, and the items that
                // come back are bound through _mapper.
                var appointments = ExchangeClient.GetAppointments(startDate, endDate, calendarView);
                _mapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], appointments);
            }
        }

        /// <summary>
        /// Collects the search criteria into a MeetingSearchCriteria, asks the selected backend for
        /// suggested time slots, and writes one row per suggestion by hand. The organizer, both
        /// dates, the required attendees and the duration are read as required, matching the inputs
        /// declared in DescribeSchema.
        /// </summary>
        private void ListSuggested(DataTable resultTable)
        {
            MeetingSearchCriteria data = new MeetingSearchCriteria();
            data.RequiredAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRequiredAttendees, true);
            data.StartDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropStartDate, true);
            data.EndDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropEndDate, true);
            // Duration is read as an int here, whereas the schema declares it as a Number.
            data.MeetingDuration = ExecutingServiceObject.GetValue<int>(Constants.ServiceProps.PropDuration, true);
            data.Organizer = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOrganizer, true);
            data.Resources = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropResources, false);
            data.CurrentMeetingDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropCurrentlyScheduleOn, false);
            data.TimeZone = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTimeZone, false);
            data.OptionalAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOptionalAttendees, false);
            data.Room = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRoom, false);
            IList<AppointmentData> results = null;

            if (ServiceSettings.IsMSGraph)
            {
                results = MSGraphClient.GetSuggestedAppointments(data);
            }
            else
            {
                results = ExchangeClient.GetSuggestedAppointments(data);
            }

            // If the client returns null, no rows are written and the empty table goes back to the
            // caller instead of raising an error.
            if (results != null)
            {
                foreach (var result in results)
                {
                    var row = resultTable.NewRow();
                    row.SetValue(Constants.ServiceProps.PropStartDate, result.StartDate);
                    row.SetValue(Constants.ServiceProps.PropEndDate, result.EndDate);
                    row.SetValue(Constants.ServiceProps.PropTotalConflicts, result.TotalConflicts);
                    row.SetValue(Constants.ServiceProps.PropSuggestionQuality, result.Quality);
                    // The quality string is also parsed into the EWS SuggestionQuality enum so its
                    // description can be looked up. This TryParse overload is case-sensitive, so a
                    // value that does not exactly match a member name leaves the display-name
                    // column unset, while the raw text is still written above.
                    if (Enum.TryParse<SuggestionQuality>(result.Quality, out var quality))
                    {
                        row.SetValue(
                            Constants.ServiceProps.PropSuggestionQualityDisplayName,
                            _enumDescriptionHelper.GetDescription(quality));
                    }

                    row.SetValue(Constants.ServiceProps.PropIsWorkTime, result.IsWorkTime);
                    row.SetValue(Constants.ServiceProps.PropAvailableAttendees, result.AvailableAttendees);
                    row.SetValue(Constants.ServiceProps.PropUnavailableAttendees, result.UnavailableAttendees);
                    resultTable.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Builds an AppointmentData from the inputs, has the selected client create the item, and
        /// returns the new Id in a single row. Start, end, subject and time zone are required.
        /// Flags are read as plain bool here, unlike the nullable reads in Update.
        /// </summary>
        private void Create(DataTable resultTable)
        {
            AppointmentData apptData = new AppointmentData();
            // The dates are read as non-nullable DateTime, because the Create method declares both
            // as required inputs.
            apptData.StartDate = ExecutingServiceObject.GetValue<DateTime>(Constants.ServiceProps.PropStartDate, true);
            apptData.EndDate = ExecutingServiceObject.GetValue<DateTime>(Constants.ServiceProps.PropEndDate, true);
            apptData.Subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject, true);
            apptData.Body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
            apptData.TimeZone = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTimeZone, true);
            apptData.Location = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropLocation);
            apptData.ReminderMinutesBeforeStart = ExecutingServiceObject.GetValue<int?>(Constants.ServiceProps.PropRemindMinutesBeforeStart, false);
            apptData.IsAllDayEvent = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropIsAllDayEvent, false);
            apptData.RequiredAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRequiredAttendees, false);
            apptData.OptionalAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOptionalAttendees, false);
            apptData.BusyStatus = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropLegacyFreeBusyStatus, false);
            apptData.OnlineMeetingUrl = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOnlineMeetingUrl, false);
            apptData.IsResponseRequested = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropIsResponseRequested, false);
            apptData.AllowNewTimeProposal = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropAllowNewTimeProposal, false);
            apptData.Category = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropCategory, false);
            // Read with the same literal name that DescribeSchema declares for this property.
            apptData.OnBehalfOf = ExecutingServiceObject.GetValue<string>("OnBehalfOf", false);
            string id;
            if (ServiceSettings.IsMSGraph)
            {
                id = MSGraphClient.CreateAppointment(apptData);
            }
            else
            {
                id = ExchangeClient.CreateAppointment(apptData);
            }

            // Exactly one row is added, holding only the Id that the client returned.
            var row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropId, id);
            resultTable.Rows.Add(row);
        }

        /// <summary>
        /// Deletes by the required Id and writes nothing to the result table.
        /// </summary>
        private void Delete()
        {
            // The required flag matches the Id input that DescribeSchema marks as required for
            // Delete.
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.DeleteAppointment(id);
            }
            else
            {
                ExchangeClient.DeleteAppointment(id);
            }
        }

        /// <summary>
        /// Fetches one appointment by Id and binds it as a single row made of the method's return
        /// columns.
        /// </summary>
        private void Load(DataTable resultTable)
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            if (ServiceSettings.IsMSGraph)
            {
                var appointment = MSGraphClient.GetAppointment(id);
                // The Graph event is bound through _mgmapper, whose converters flatten its nested
                // objects into column values.
                _mgmapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], appointment, false);
            }
            else
            {
                // Starts from IdOnly and adds the EWS definition of each declared return, so the
                // fetch requests only the columns Load returns. A null definition list leaves just
                // the Id.
                PropertySet propertySet = new PropertySet(BasePropertySet.IdOnly);
                var propertyDefinitions = _mapper.GetReturnPropertyDefinitions(ExecutingServiceObject.Methods[0]);
                if (propertyDefinitions != null)
                {
                    foreach (var propertyDefinition in propertyDefinitions)
                    {
                        propertySet.Add(propertyDefinition);
                    }
                }

                // The property set built above decides which fields the client loads with the
                // item.
                var appointment = ExchangeClient.GetAppointment(id, propertySet);

                // If the client returns null, nothing is bound and the table comes back with no
                // rows.
                if (appointment != null)
                {
                    _mapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], appointment);
                }
            }
        }

        /// <summary>
        /// Reads the optional inputs and passes them, with the required Id, to the selected
        /// client's update call; nothing is returned. Dates and flags are read as nullable types,
        /// so a blank input can stay null rather than become false or zero. The string reads use
        /// the overload without a required flag.
        /// </summary>
        private void Update()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            AppointmentData appointmentDetails = new AppointmentData();
            appointmentDetails.Subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject);
            appointmentDetails.Body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
            appointmentDetails.StartDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropStartDate, false);
            appointmentDetails.EndDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropEndDate, false);
            appointmentDetails.TimeZone = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTimeZone);
            appointmentDetails.Location = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropLocation);
            appointmentDetails.ReminderMinutesBeforeStart = ExecutingServiceObject.GetValue<int?>(Constants.ServiceProps.PropRemindMinutesBeforeStart, false);
            appointmentDetails.IsAllDayEvent = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropIsAllDayEvent, false);
            appointmentDetails.RequiredAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRequiredAttendees);
            appointmentDetails.OptionalAttendees = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOptionalAttendees);
            appointmentDetails.OnlineMeetingUrl = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOnlineMeetingUrl);
            appointmentDetails.IsResponseRequested = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropIsResponseRequested, false);
            appointmentDetails.AllowNewTimeProposal = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropAllowNewTimeProposal, false);
            appointmentDetails.Category = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropCategory);
            appointmentDetails.BusyStatus = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropLegacyFreeBusyStatus);
            if (ServiceSettings.IsMSGraph)
            {
                // The whole AppointmentData is handed over; which of its null fields are left
                // unchanged is up to the client.
                MSGraphClient.UpdateAppointment(id, appointmentDetails);
            }
            else
            {
                ExchangeClient.UpdateAppointment(id, appointmentDetails);
            }
        }

        /// <summary>
        /// Cancels by the required Id. The reason is optional and is passed through as read, which
        /// may be null.
        /// </summary>
        private void Cancel()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var reason = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropReason, false);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.CancelAppointment(id, reason);
            }
            else
            {
                ExchangeClient.CancelAppointment(id, reason);
            }
        }

        /// <summary>
        /// Accepts by the required Id. SendResponse is read as a plain bool, so an omitted value
        /// reaches the client as GetValue's result for a missing bool.
        /// </summary>
        private void Accept()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var sendResponse = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSendResponse, false);
            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.AcceptAppointment(id, sendResponse);
            }
            else
            {
                ExchangeClient.AcceptAppointment(id, sendResponse);
            }
        }

        /// <summary>
        /// Declines by the required Id, reading SendResponse in the same way as Accept.
        /// </summary>
        private void Decline()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var sendResponse = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSendResponse, false);
            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.DeclineAppointment(id, sendResponse);
            }
            else
            {
                ExchangeClient.DeclineAppointment(id, sendResponse);
            }
        }

        /// <summary>
        /// Tentatively accepts by the required Id, reading SendResponse in the same way as Accept.
        /// </summary>
        private void AcceptTentatively()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var sendResponse = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSendResponse, false);
            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.AcceptTentatively(id, sendResponse);
            }
            else
            {
                ExchangeClient.AcceptTentatively(id, sendResponse);
            }
        }
    }
}
