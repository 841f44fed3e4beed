// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// WelcomePage is the only writable property; Recycle returns its Guid as a ClientResult, and
    /// DeleteObject goes through DeleteObjectInternal.
    /// </summary>
    public class Folder : ClientObject
    {
        public Folder(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Name => GetProperty<string>(nameof(Name));
        public string ServerRelativeUrl => GetProperty<string>(nameof(ServerRelativeUrl));
        public int ItemCount => GetProperty<int>(nameof(ItemCount));
        public string WelcomePage { get { return GetProperty<string>(nameof(WelcomePage)); } set { SetProperty(nameof(WelcomePage), value); } }
        public IList<ContentTypeId> ContentTypeOrder => GetProperty<IList<ContentTypeId>>(nameof(ContentTypeOrder));
        public FileCollection Files => GetChild<FileCollection>(nameof(Files));
        public FolderCollection Folders => GetChild<FolderCollection>(nameof(Folders));
        public ListItem ListItemAllFields => GetChild<ListItem>(nameof(ListItemAllFields));
        public ClientResult<Guid> Recycle() => InvokeResult<Guid>("Recycle");
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
    }
}
