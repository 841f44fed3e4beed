// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// ListItemCollectionPosition is read through GetProperty as a value.
    /// </summary>
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        public ListItemCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public ListItemCollectionPosition ListItemCollectionPosition => GetProperty<ListItemCollectionPosition>(nameof(ListItemCollectionPosition));
    }
}
