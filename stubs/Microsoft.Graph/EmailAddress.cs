// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class EmailAddress
    {
        public string Address { get; set; }

        public string Name { get; set; }
    }
}
