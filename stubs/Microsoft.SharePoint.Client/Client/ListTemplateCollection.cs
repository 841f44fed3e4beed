// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ListTemplateCollection : ClientObjectCollection<ListTemplate>
    {
        public ListTemplateCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public ListTemplate GetByName(string name) => Method<ListTemplate>("GetByName", name);
    }
}
