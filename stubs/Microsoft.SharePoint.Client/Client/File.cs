// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.IO;

namespace Microsoft.SharePoint.Client
{
    public class File : ClientObject
    {
        public File(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Name => GetProperty<string>(nameof(Name));
        public string ServerRelativeUrl => GetProperty<string>(nameof(ServerRelativeUrl));
        public string CheckInComment => GetProperty<string>(nameof(CheckInComment));
        public User Author => GetChild<User>(nameof(Author));
        public ListItem ListItemAllFields => GetChild<ListItem>(nameof(ListItemAllFields));
        public FileVersionCollection Versions => GetChild<FileVersionCollection>(nameof(Versions));
        public WebParts.LimitedWebPartManager GetLimitedWebPartManager(WebParts.PersonalizationScope scope) => Method<WebParts.LimitedWebPartManager>("GetLimitedWebPartManager", scope);
        public ClientResult<Guid> Recycle() => InvokeResult<Guid>("Recycle");
        public void DeleteObject() => DeleteObjectInternal();
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl) => FileInformation.Open(context, serverRelativeUrl);
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists) => FileInformation.Save(context, serverRelativeUrl, stream, overwriteIfExists);
    }
}
