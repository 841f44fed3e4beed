// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Add creates a node through AddItem.
    /// </summary>
    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        public NavigationNodeCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public NavigationNode Add(NavigationNodeCreationInformation parameters) => AddItem("Add", parameters);
    }
}
