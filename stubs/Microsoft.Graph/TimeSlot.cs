// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class TimeSlot
    {
        public DateTimeTimeZone Start { get; set; }

        public DateTimeTimeZone End { get; set; }
    }
}
