// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Lookups go through Method; Add creates through AddItem.
    /// </summary>
    public class ListCollection : ClientObjectCollection<List>
    {
        public ListCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public List GetByTitle(string title) => Method<List>("GetByTitle", title);
        public List GetById(Guid id) => Method<List>("GetById", id);
        public List Add(ListCreationInformation parameters) => AddItem("Add", parameters);
    }
}
