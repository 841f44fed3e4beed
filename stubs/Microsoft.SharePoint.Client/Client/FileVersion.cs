// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Read-only: every member reads by name, CreatedBy via GetChild, all others via GetProperty.
    /// </summary>
    public class FileVersion : ClientObject
    {
        public FileVersion(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int ID => GetProperty<int>(nameof(ID));
        public string VersionLabel => GetProperty<string>(nameof(VersionLabel));
        public bool IsCurrentVersion => GetProperty<bool>(nameof(IsCurrentVersion));
        public DateTime Created => GetProperty<DateTime>(nameof(Created));
        public string CheckInComment => GetProperty<string>(nameof(CheckInComment));
        public string Url => GetProperty<string>(nameof(Url));
        public User CreatedBy => GetChild<User>(nameof(CreatedBy));
    }
}
