// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FieldChoice : FieldMultiChoice
    {
        public FieldChoice(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
