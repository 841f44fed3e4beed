// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        public TaxonomySession(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context) =>
            new TaxonomySession(context, new ObjectPathStaticMethod(context, "SP.Taxonomy.TaxonomySession", "GetTaxonomySession", new object[0]));

        public TermStoreCollection TermStores => GetChild<TermStoreCollection>(nameof(TermStores));
        public Term GetTerm(Guid termId) => Method<Term>("GetTerm", termId);
    }
}
