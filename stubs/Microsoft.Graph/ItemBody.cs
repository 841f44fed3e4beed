// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class ItemBody
    {
        public BodyType? ContentType { get; set; }

        public string Content { get; set; }
    }
}
