// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class Attendee : AttendeeBase
    {
        public ResponseStatus Status { get; set; }
    }
}
