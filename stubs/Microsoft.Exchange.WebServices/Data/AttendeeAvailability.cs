// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public class AttendeeAvailability
    {
        internal AttendeeAvailability()
        {
            CalendarEvents = new Collection<CalendarEvent>();
        }

        public Collection<CalendarEvent> CalendarEvents { get; private set; }
    }
}
