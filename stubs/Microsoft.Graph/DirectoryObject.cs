// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DirectoryObject
    {
        public string Id { get; set; }
    }
}
