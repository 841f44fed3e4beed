// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class RoomList : Place
    {
        public string EmailAddress { get; set; }
    }
}
