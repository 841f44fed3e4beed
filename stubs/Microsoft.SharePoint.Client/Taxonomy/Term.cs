// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class Term : TaxonomyItem
    {
        public Term(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public bool IsRoot => GetProperty<bool>(nameof(IsRoot));
        public string PathOfTerm => GetProperty<string>(nameof(PathOfTerm));
        public int TermsCount => GetProperty<int>(nameof(TermsCount));
        public LabelCollection Labels => GetChild<LabelCollection>(nameof(Labels));
        public Term Parent => GetChild<Term>(nameof(Parent));
        public TermSet TermSet => GetChild<TermSet>(nameof(TermSet));
        public bool IsDeprecated => GetProperty<bool>(nameof(IsDeprecated));
        public TermCollection Terms => GetChild<TermCollection>(nameof(Terms));
    }
}
