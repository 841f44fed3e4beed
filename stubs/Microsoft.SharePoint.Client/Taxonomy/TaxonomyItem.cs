// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyItem : ClientObject
    {
        public TaxonomyItem(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Name { get { return GetProperty<string>(nameof(Name)); } set { SetProperty(nameof(Name), value); } }
        public TermStore TermStore => GetChild<TermStore>(nameof(TermStore));
    }
}
