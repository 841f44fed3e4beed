// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class AppInstance : ClientObject
    {
        public AppInstance(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title => GetProperty<string>(nameof(Title));
        public AppInstanceStatus Status => GetProperty<AppInstanceStatus>(nameof(Status));
        public ClientResult<Guid> Uninstall() => InvokeResult<Guid>("Uninstall");
    }
}
