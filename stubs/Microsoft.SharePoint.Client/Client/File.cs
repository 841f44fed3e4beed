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
        public DateTime TimeCreated => GetProperty<DateTime>(nameof(TimeCreated));
        public string CheckInComment => GetProperty<string>(nameof(CheckInComment));
        public bool Exists => GetProperty<bool>(nameof(Exists));
        public CheckOutType CheckOutType => GetProperty<CheckOutType>(nameof(CheckOutType));
        public User CheckedOutByUser => GetChild<User>(nameof(CheckedOutByUser));
        public User Author => GetChild<User>(nameof(Author));
        public ListItem ListItemAllFields => GetChild<ListItem>(nameof(ListItemAllFields));
        public FileVersionCollection Versions => GetChild<FileVersionCollection>(nameof(Versions));
        public WebParts.LimitedWebPartManager GetLimitedWebPartManager(WebParts.PersonalizationScope scope) => Method<WebParts.LimitedWebPartManager>("GetLimitedWebPartManager", scope);
        public ClientResult<Stream> OpenBinaryStream() => InvokeResult<Stream>("OpenBinaryStream");
        public void CheckIn(string comment, CheckinType checkInType) => Invoke("CheckIn", comment, checkInType);
        public void CopyTo(string strNewUrl, bool bOverWrite) => Invoke("CopyTo", strNewUrl, bOverWrite);
        public void MoveTo(string newUrl, MoveOperations flags) => Invoke("MoveTo", newUrl, flags);
        public void CheckOut() => Invoke("CheckOut");
        public void UndoCheckOut() => Invoke("UndoCheckOut");
        public void Publish(string comment) => Invoke("Publish", comment);
        public void UnPublish(string comment) => Invoke("UnPublish", comment);
        public ClientResult<Guid> Recycle() => InvokeResult<Guid>("Recycle");
        public void DeleteObject() => DeleteObjectInternal();
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl) => FileInformation.Open(context, serverRelativeUrl);
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists) => FileInformation.Save(context, serverRelativeUrl, stream, overwriteIfExists);
    }
}
