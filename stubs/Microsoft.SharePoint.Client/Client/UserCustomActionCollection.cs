// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class UserCustomActionCollection : ClientObjectCollection<UserCustomAction>
    {
        public UserCustomActionCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public UserCustomAction Add() => AddItem("Add");
        public UserCustomAction GetById(Guid id) => Method<UserCustomAction>("GetById", id);
        public void Clear() => Invoke("Clear");
    }
}
