// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermSet : TaxonomyItem
    {
        public TermSet(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
