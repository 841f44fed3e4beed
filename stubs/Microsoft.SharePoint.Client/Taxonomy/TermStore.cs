// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStore : TaxonomyItem
    {
        public TermStore(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public TermGroupCollection Groups => GetChild<TermGroupCollection>(nameof(Groups));
        public TermSet GetTermSet(System.Guid termSetId) => Method<TermSet>("GetTermSet", termSetId);
    }
}
