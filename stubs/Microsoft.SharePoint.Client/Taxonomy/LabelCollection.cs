// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class LabelCollection : ClientObjectCollection<Label>
    {
        public LabelCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
