// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj): a
// number field, answered as SP.FieldNumber in a field collection.
namespace Microsoft.SharePoint.Client
{
    public class FieldNumber : Field
    {
        public FieldNumber(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public double MinimumValue { get { return GetProperty<double>(nameof(MinimumValue)); } set { SetProperty(nameof(MinimumValue), value); } }
        public double MaximumValue { get { return GetProperty<double>(nameof(MaximumValue)); } set { SetProperty(nameof(MaximumValue), value); } }
    }
}
