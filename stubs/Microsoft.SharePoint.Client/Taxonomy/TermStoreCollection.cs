// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStoreCollection : ClientObjectCollection<TermStore>
    {
        public TermStoreCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public TermStore GetById(Guid id) => Method<TermStore>("GetById", id);
    }
}
