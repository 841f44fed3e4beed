// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class OutlookCategory : Entity
    {
        public string DisplayName { get; set; }

        public CategoryColor? Color { get; set; }
    }
}
