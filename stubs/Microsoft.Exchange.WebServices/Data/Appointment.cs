// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A calendar item; meetings send their invitations, answers and cancellations through the service.</summary>
    public class Appointment : Item
    {
        public Appointment(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "CalendarItem"; }
        }

        internal override Type Schema
        {
            get { return typeof(AppointmentSchema); }
        }

        public DateTime Start
        {
            get { return Get<DateTime?>(AppointmentSchema.Start) ?? DateTime.MinValue; }
            set { Set(AppointmentSchema.Start, value); }
        }

        public DateTime End
        {
            get { return Get<DateTime?>(AppointmentSchema.End) ?? DateTime.MinValue; }
            set { Set(AppointmentSchema.End, value); }
        }

        public bool IsAllDayEvent
        {
            get { return Get<bool?>(AppointmentSchema.IsAllDayEvent) ?? false; }
            set { Set(AppointmentSchema.IsAllDayEvent, value); }
        }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus
        {
            get { return Get<LegacyFreeBusyStatus?>(AppointmentSchema.LegacyFreeBusyStatus) ?? LegacyFreeBusyStatus.Busy; }
            set { Set(AppointmentSchema.LegacyFreeBusyStatus, value); }
        }

        public string Location
        {
            get { return Get<string>(AppointmentSchema.Location); }
            set { Set(AppointmentSchema.Location, value); }
        }

        public TimeZoneInfo StartTimeZone
        {
            get { return Get<TimeZoneInfo>(AppointmentSchema.StartTimeZone); }
            set { Set(AppointmentSchema.StartTimeZone, value); }
        }

        public TimeZoneInfo EndTimeZone
        {
            get { return Get<TimeZoneInfo>(AppointmentSchema.EndTimeZone); }
            set { Set(AppointmentSchema.EndTimeZone, value); }
        }

        public string NetShowUrl
        {
            get { return Get<string>(AppointmentSchema.NetShowUrl); }
            set { Set(AppointmentSchema.NetShowUrl, value); }
        }

        public bool AllowNewTimeProposal
        {
            get { return Get<bool?>(AppointmentSchema.AllowNewTimeProposal) ?? true; }
            set { Set(AppointmentSchema.AllowNewTimeProposal, value); }
        }

        public bool? IsResponseRequested
        {
            get { return Get<bool?>(AppointmentSchema.IsResponseRequested); }
            set { Set(AppointmentSchema.IsResponseRequested, value); }
        }

        public bool IsMeeting
        {
            get { return Get<bool?>(AppointmentSchema.IsMeeting) ?? false; }
        }

        public EmailAddress Organizer
        {
            get { return Get<EmailAddress>(AppointmentSchema.Organizer); }
        }

        public AttendeeCollection RequiredAttendees
        {
            get { return Get<AttendeeCollection>(AppointmentSchema.RequiredAttendees); }
        }

        public AttendeeCollection OptionalAttendees
        {
            get { return Get<AttendeeCollection>(AppointmentSchema.OptionalAttendees); }
        }

        public AttendeeCollection Resources
        {
            get { return Get<AttendeeCollection>(AppointmentSchema.Resources); }
        }

        public static new Appointment Bind(ExchangeService service, ItemId id)
        {
            return Bind<Appointment>(service, id, null);
        }

        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return Bind<Appointment>(service, id, propertySet);
        }

        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            Create(null, null, sendInvitationsMode.ToString());
        }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            Update(conflictResolutionMode, sendInvitationsOrCancellationsMode.ToString());
        }

        /// <summary>
        /// Cancellations always go to all attendees, and a copy is saved. The public Appointment
        /// takes that choice as a separate SendCancellationsMode argument, Delete(DeleteMode,
        /// SendCancellationsMode).
        /// </summary>
        public new void Delete(DeleteMode deleteMode)
        {
            Delete(deleteMode, writer => writer.WriteAttributeString("SendMeetingCancellations", "SendToAllAndSaveCopy"));
        }

        public ResponseMessage CreateReply(bool replyAll)
        {
            return new ResponseMessage(this, replyAll ? "ReplyAllToItem" : "ReplyToItem");
        }

        /// <summary>
        /// These answers return nothing in this stub. In the public Appointment, Accept,
        /// AcceptTentatively, Decline and CancelMeeting each return CalendarActionResults, which
        /// carry the items the call created.
        /// </summary>
        public void Accept(bool sendResponse)
        {
            Respond("AcceptItem", sendResponse, null);
        }

        public void AcceptTentatively(bool sendResponse)
        {
            Respond("TentativelyAcceptItem", sendResponse, null);
        }

        public void Decline(bool sendResponse)
        {
            Respond("DeclineItem", sendResponse, null);
        }

        public void CancelMeeting()
        {
            Respond("CancelCalendarItem", true, null);
        }

        public void CancelMeeting(string cancellationMessageText)
        {
            Respond("CancelCalendarItem", true, cancellationMessageText);
        }

        private void Respond(string kind, bool send, string text)
        {
            Service.Execute(writer =>
            {
                writer.WriteStartElement("CreateItem", M);
                writer.WriteAttributeString("MessageDisposition", send ? "SendAndSaveCopy" : "SaveOnly");
                writer.WriteStartElement("Items", M);
                writer.WriteStartElement(kind, T);
                writer.WriteStartElement("ReferenceItemId", T);
                Id.WriteAttributes(writer);
                writer.WriteEndElement();
                if (text != null)
                    WriteValue(writer, "NewBodyContent", new MessageBody(BodyType.Text, text));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }
    }
}
