// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// This stub has no Details property. In the public CalendarEvent, Details also gives the
    /// event's subject, location and flags when detailed free/busy data is asked for.
    /// </summary>
    public class CalendarEvent
    {
        internal CalendarEvent(DateTime startTime, DateTime endTime, LegacyFreeBusyStatus freeBusyStatus)
        {
            StartTime = startTime;
            EndTime = endTime;
            FreeBusyStatus = freeBusyStatus;
        }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public LegacyFreeBusyStatus FreeBusyStatus { get; private set; }
    }
}
