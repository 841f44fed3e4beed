// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class AttendeeAvailability
    {
        public AttendeeBase Attendee { get; set; }

        public FreeBusyStatus? Availability { get; set; }
    }
}
