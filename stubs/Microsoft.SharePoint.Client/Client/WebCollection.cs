// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class WebCollection : ClientObjectCollection<Web>
    {
        public WebCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Web Add(WebCreationInformation parameters) => AddItem("Add", parameters);
    }
}
