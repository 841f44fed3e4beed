// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The properties of the Appointment element, in the order the service writes them.</summary>
    public class AppointmentSchema : ItemSchema
    {
        /// <summary>
        /// This stub defines only the properties listed here. The library's AppointmentSchema also
        /// has others, such as ICalUid and Recurrence, so they can be neither requested nor read
        /// through this class.
        /// </summary>
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start", "calendar:Start", typeof(DateTime));
        public static readonly PropertyDefinition End = new PropertyDefinition("End", "calendar:End", typeof(DateTime));
        public static readonly PropertyDefinition IsAllDayEvent = new PropertyDefinition("IsAllDayEvent", "calendar:IsAllDayEvent", typeof(bool));
        public static readonly PropertyDefinition LegacyFreeBusyStatus = new PropertyDefinition("LegacyFreeBusyStatus", "calendar:LegacyFreeBusyStatus", typeof(LegacyFreeBusyStatus));
        public static readonly PropertyDefinition Location = new PropertyDefinition("Location", "calendar:Location", typeof(string));
        public static readonly PropertyDefinition IsMeeting = new PropertyDefinition("IsMeeting", "calendar:IsMeeting", typeof(bool), true);
        public static readonly PropertyDefinition IsCancelled = new PropertyDefinition("IsCancelled", "calendar:IsCancelled", typeof(bool), true);
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring", "calendar:IsRecurring", typeof(bool), true);
        public static readonly PropertyDefinition MeetingRequestWasSent = new PropertyDefinition("MeetingRequestWasSent", "calendar:MeetingRequestWasSent", typeof(bool), true);
        public static readonly PropertyDefinition IsResponseRequested = new PropertyDefinition("IsResponseRequested", "calendar:IsResponseRequested", typeof(bool));
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("CalendarItemType", "calendar:CalendarItemType", typeof(AppointmentType), true);
        public static readonly PropertyDefinition MyResponseType = new PropertyDefinition("MyResponseType", "calendar:MyResponseType", typeof(MeetingResponseType), true);
        public static readonly PropertyDefinition Organizer = new PropertyDefinition("Organizer", "calendar:Organizer", typeof(EmailAddress), true);
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees", "calendar:RequiredAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees", "calendar:OptionalAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition Resources = new PropertyDefinition("Resources", "calendar:Resources", typeof(AttendeeCollection));
        public static readonly PropertyDefinition ConflictingMeetingCount = new PropertyDefinition("ConflictingMeetingCount", "calendar:ConflictingMeetingCount", typeof(int), true);
        public static readonly PropertyDefinition AdjacentMeetingCount = new PropertyDefinition("AdjacentMeetingCount", "calendar:AdjacentMeetingCount", typeof(int), true);
        public static readonly PropertyDefinition Duration = new PropertyDefinition("Duration", "calendar:Duration", typeof(TimeSpan), true);
        public static readonly PropertyDefinition TimeZone = new PropertyDefinition("TimeZone", "calendar:TimeZone", typeof(string), true);
        public static readonly PropertyDefinition AppointmentSequenceNumber = new PropertyDefinition("AppointmentSequenceNumber", "calendar:AppointmentSequenceNumber", typeof(int), true);
        public static readonly PropertyDefinition AllowNewTimeProposal = new PropertyDefinition("AllowNewTimeProposal", "calendar:AllowNewTimeProposal", typeof(bool));
        public static readonly PropertyDefinition IsOnlineMeeting = new PropertyDefinition("IsOnlineMeeting", "calendar:IsOnlineMeeting", typeof(bool), true);
        public static readonly PropertyDefinition NetShowUrl = new PropertyDefinition("NetShowUrl", "calendar:NetShowUrl", typeof(string));
        public static readonly PropertyDefinition StartTimeZone = new PropertyDefinition("StartTimeZone", "calendar:StartTimeZone", typeof(TimeZoneInfo));
        public static readonly PropertyDefinition EndTimeZone = new PropertyDefinition("EndTimeZone", "calendar:EndTimeZone", typeof(TimeZoneInfo));
    }
}
