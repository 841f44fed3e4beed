// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class AttachmentCollection : ClientObjectCollection<Attachment>
    {
        public AttachmentCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Attachment GetByFileName(string fileName) => Method<Attachment>("GetByFileName", fileName);
        public Attachment Add(AttachmentCreationInformation attachmentCreationInfo) => AddItem("Add", attachmentCreationInfo);
    }
}
