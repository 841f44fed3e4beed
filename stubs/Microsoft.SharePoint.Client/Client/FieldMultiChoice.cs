// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FieldMultiChoice : Field
    {
        public FieldMultiChoice(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string[] Choices { get { return GetProperty<string[]>(nameof(Choices)); } set { SetProperty(nameof(Choices), value); } }
    }
}
