// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        public ContentTypeCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public ContentType GetById(string contentTypeId) => Method<ContentType>("GetById", contentTypeId);
        public ContentType Add(ContentTypeCreationInformation parameters) => AddItem("Add", parameters);
        public ContentType AddExistingContentType(ContentType contentType) => AddItem("AddExistingContentType", contentType);
    }
}
