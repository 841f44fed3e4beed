// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class TodoTaskList : Entity
    {
        public string DisplayName { get; set; }

        public WellknownListName? WellknownListName { get; set; }

        public bool? IsOwner { get; set; }
    }
}
