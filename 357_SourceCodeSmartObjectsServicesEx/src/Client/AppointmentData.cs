/*
 * Plain data holders for a calendar appointment and for one attendee of it. They carry values only
 * and run no logic beyond the attendee's default response.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    public class AppointmentData
    {
        /// <summary>
        /// Attendees are kept as one string each, not as a list; SplitToValidEmails in this
        /// document reads such strings with ';' between addresses.
        /// </summary>
        public string RequiredAttendees { get; set; }        
        public string OptionalAttendees { get; set; }
        public string TimeZone { get; set; } 
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        /// <summary>
        /// Nullable fields let a caller tell "not given" (null) from a real value such as 0 minutes
        /// or false.
        /// </summary>
        public int? ReminderMinutesBeforeStart { get; set; }
        public string Location { get; set; }
        public bool? IsAllDayEvent { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string BusyStatus { get; set; }
        public string OnlineMeetingUrl { get; set; }
        public bool? IsResponseRequested { get; set; }
        public bool? AllowNewTimeProposal { get; set; }
        public string Category { get; set; }
        public bool IsWorkTime { get; set; }
        public string Quality { get; set; }
        public string AvailableAttendees { get; set; }
        public string UnavailableAttendees { get; set; }
        public int TotalConflicts { get; set; }
        public string OnBehalfOf { get; set; }
    }

    public class AttendeeData
    {
        internal AttendeeData() 
        {
            // A new attendee starts as not having answered rather than null. The enum is named
            // with its full namespace because the property shares its name.
            MeetingResponseType = Microsoft.Exchange.WebServices.Data.MeetingResponseType.NoResponseReceived;
        }

        internal string Name { get; set; }
        internal string EmailAddress { get; set; }
        internal MeetingResponseType? MeetingResponseType { get; set; }
        internal bool Required { get; set; }
    }
}
