// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermSet : TaxonomyItem
    {
        public TermSet(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Description => GetProperty<string>(nameof(Description));
        public string Contact => GetProperty<string>(nameof(Contact));
        public string Owner => GetProperty<string>(nameof(Owner));
        public bool IsOpenForTermCreation => GetProperty<bool>(nameof(IsOpenForTermCreation));
        public bool IsAvailableForTagging => GetProperty<bool>(nameof(IsAvailableForTagging));
        public TermGroup Group => GetChild<TermGroup>(nameof(Group));
        public TermCollection Terms => GetChild<TermCollection>(nameof(Terms));
        public TermCollection GetAllTerms() => Method<TermCollection>("GetAllTerms");
        public Term GetTerm(System.Guid termId) => Method<Term>("GetTerm", termId);
    }
}
