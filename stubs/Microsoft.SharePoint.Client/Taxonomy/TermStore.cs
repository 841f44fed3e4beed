// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStore : TaxonomyItem
    {
        public TermStore(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
