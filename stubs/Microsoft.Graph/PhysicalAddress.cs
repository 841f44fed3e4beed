// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class PhysicalAddress
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string CountryOrRegion { get; set; }

        public string PostalCode { get; set; }
    }
}
