// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj): a
// currency field, answered as SP.FieldCurrency in a field collection.
namespace Microsoft.SharePoint.Client
{
    public class FieldCurrency : FieldNumber
    {
        public FieldCurrency(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int CurrencyLocaleId { get { return GetProperty<int>(nameof(CurrencyLocaleId)); } set { SetProperty(nameof(CurrencyLocaleId), value); } }
    }
}
