// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ChangeUser : Change
    {
        public ChangeUser(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int UserId => GetProperty<int>(nameof(UserId));
    }
}
