// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ChangeGroup : Change
    {
        public ChangeGroup(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int GroupId => GetProperty<int>(nameof(GroupId));
    }
}
