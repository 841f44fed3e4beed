/*
 * Holds attendee, location and time-zone strings plus optional dates as plain data; the type is
 * public but every property is internal, so only code in its own assembly can read or set them.
 */
using System;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    public class MeetingSearchCriteria
    {
        internal string Organizer {get;set;}
        internal string RequiredAttendees {get;set;}
        internal string OptionalAttendees {get;set;}
        internal string Resources {get;set;}
        internal string Room {get;set;}
        internal string TimeZone{get;set;}
        /// <summary>
        /// These nullable dates stay null when unset instead of defaulting to DateTime.MinValue.
        /// </summary>
        internal DateTime? CurrentMeetingTime {get;set;}
        /// <summary>
        /// Not nullable, so an unset duration reads as zero.
        /// </summary>
        internal int MeetingDuration {get; set;}
        internal DateTime? CurrentMeetingDate {get;set;}
        internal DateTime? StartDate {get;set;}
        internal DateTime? EndDate {get;set;}
    }
}
