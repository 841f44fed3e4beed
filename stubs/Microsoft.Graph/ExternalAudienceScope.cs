// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public enum ExternalAudienceScope
    {
        None,
        ContactsOnly,
        All,
    }
}
