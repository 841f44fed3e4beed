// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj): a
// lookup field, answered as SP.FieldLookup in a field collection.
namespace Microsoft.SharePoint.Client
{
    public class FieldLookup : Field
    {
        public FieldLookup(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public bool IsRelationship { get { return GetProperty<bool>(nameof(IsRelationship)); } set { SetProperty(nameof(IsRelationship), value); } }
        public string LookupField { get { return GetProperty<string>(nameof(LookupField)); } set { SetProperty(nameof(LookupField), value); } }
        public string LookupList { get { return GetProperty<string>(nameof(LookupList)); } set { SetProperty(nameof(LookupList), value); } }
        public string PrimaryFieldId { get { return GetProperty<string>(nameof(PrimaryFieldId)); } set { SetProperty(nameof(PrimaryFieldId), value); } }
    }
}
