// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// The Graph Event also has Recurrence, which this stub lacks.
    /// </summary>
    public class Event : OutlookItem
    {
        public string Subject { get; set; }

        public ItemBody Body { get; set; }

        public string BodyPreview { get; set; }

        public DateTimeTimeZone Start { get; set; }

        public DateTimeTimeZone End { get; set; }

        public string OriginalStartTimeZone { get; set; }

        public string OriginalEndTimeZone { get; set; }

        public int? ReminderMinutesBeforeStart { get; set; }

        public bool? IsReminderOn { get; set; }

        public bool? IsAllDay { get; set; }

        public IEnumerable<Attendee> Attendees { get; set; }

        public FreeBusyStatus? ShowAs { get; set; }

        public bool? AllowNewTimeProposals { get; set; }

        public EventType? Type { get; set; }

        public bool? IsOrganizer { get; set; }

        public bool? ResponseRequested { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public Location Location { get; set; }

        public Recipient Organizer { get; set; }

        public bool? IsCancelled { get; set; }

        public bool? IsOnlineMeeting { get; set; }

        public string OnlineMeetingUrl { get; set; }

        public OnlineMeetingInfo OnlineMeeting { get; set; }

        public Sensitivity? Sensitivity { get; set; }

        public Importance? Importance { get; set; }

        public bool? HasAttachments { get; set; }

        public string WebLink { get; set; }

        public string ICalUId { get; set; }

        public string SeriesMasterId { get; set; }
    }
}
