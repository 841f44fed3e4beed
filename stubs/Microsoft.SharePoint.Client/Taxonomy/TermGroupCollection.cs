// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermGroupCollection : ClientObjectCollection<TermGroup>
    {
        public TermGroupCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
