// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class AttendeeBase : Recipient
    {
        public AttendeeType? Type { get; set; }
    }
}
