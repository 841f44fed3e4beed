// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public enum ActivityDomain
    {
        Unknown,
        Work,
        Personal,
        Unrestricted,
    }
}
