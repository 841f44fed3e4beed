// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// Unlike the Graph library's class, this stub has no Locations or Order.
    /// </summary>
    public class MeetingTimeSuggestion
    {
        public TimeSlot MeetingTimeSlot { get; set; }

        public double? Confidence { get; set; }

        public FreeBusyStatus? OrganizerAvailability { get; set; }

        public IEnumerable<AttendeeAvailability> AttendeeAvailability { get; set; }

        public string SuggestionReason { get; set; }
    }
}
