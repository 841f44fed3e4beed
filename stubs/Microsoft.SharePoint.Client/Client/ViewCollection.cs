// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Unlike SharePoint's ViewCollection, this stub has no Add method.
    /// </summary>
    public class ViewCollection : ClientObjectCollection<View>
    {
        public ViewCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public View GetByTitle(string strTitle) => Method<View>("GetByTitle", strTitle);
        public View GetById(Guid guidId) => Method<View>("GetById", guidId);
    }
}
