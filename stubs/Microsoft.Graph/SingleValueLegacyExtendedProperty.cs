// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class SingleValueLegacyExtendedProperty : Entity
    {
        public string Value { get; set; }
    }
}
