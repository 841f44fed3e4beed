// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermCollection : ClientObjectCollection<Term>
    {
        public TermCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
