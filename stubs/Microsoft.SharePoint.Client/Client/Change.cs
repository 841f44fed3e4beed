// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>One entry of the change log; its kind comes from the answer's object type.</summary>
    public class Change : ClientObject
    {
        public Change(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public ChangeToken ChangeToken => GetProperty<ChangeToken>(nameof(ChangeToken));
        public ChangeType ChangeType => GetProperty<ChangeType>(nameof(ChangeType));
        public DateTime Time => GetProperty<DateTime>(nameof(Time));
    }
}
