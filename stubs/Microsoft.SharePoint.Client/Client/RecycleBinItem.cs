// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// All data is read-only; Restore and DeleteObject are the only actions and return nothing.
    /// </summary>
    public class RecycleBinItem : ClientObject
    {
        public RecycleBinItem(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title => GetProperty<string>(nameof(Title));
        public string LeafName => GetProperty<string>(nameof(LeafName));
        public DateTime DeletedDate => GetProperty<DateTime>(nameof(DeletedDate));
        public User Author => GetChild<User>(nameof(Author));
        public User DeletedBy => GetChild<User>(nameof(DeletedBy));
        public RecycleBinItemType ItemType => GetProperty<RecycleBinItemType>(nameof(ItemType));
        public void DeleteObject() => DeleteObjectInternal();
        public void Restore() => Invoke("Restore");
    }
}
