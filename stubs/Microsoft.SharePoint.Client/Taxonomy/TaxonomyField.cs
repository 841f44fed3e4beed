// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyField : Field
    {
        public TaxonomyField(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid TermSetId { get { return GetProperty<Guid>(nameof(TermSetId)); } set { SetProperty(nameof(TermSetId), value); } }
        public void SetFieldValueByValue(ListItem item, TaxonomyFieldValue taxValue) => Invoke("SetFieldValueByValue", item, taxValue);
        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection taxValueCollection) => Invoke("SetFieldValueByValueCollection", item, taxValueCollection);
        public void ValidateSetValue(ListItem item, string value) => Invoke("ValidateSetValue", item, value);
    }
}
