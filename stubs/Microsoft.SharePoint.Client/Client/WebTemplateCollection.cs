// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class WebTemplateCollection : ClientObjectCollection<WebTemplate>
    {
        public WebTemplateCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public WebTemplate GetByName(string name) => Method<WebTemplate>("GetByName", name);
    }
}
