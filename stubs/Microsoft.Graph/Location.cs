// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class Location
    {
        public string DisplayName { get; set; }

        public string LocationEmailAddress { get; set; }
    }
}
