// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermGroup : TaxonomyItem
    {
        public TermGroup(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public TermSetCollection TermSets => GetChild<TermSetCollection>(nameof(TermSets));
    }
}
