// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class Place : Entity
    {
        public string DisplayName { get; set; }

        public PhysicalAddress Address { get; set; }

        public string Phone { get; set; }
    }
}
