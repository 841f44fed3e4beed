// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Id and RoleTypeKind are read-only; Name, Description, Order and BasePermissions write back
    /// through SetProperty.
    /// </summary>
    public class RoleDefinition : ClientObject
    {
        public RoleDefinition(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int Id => GetProperty<int>(nameof(Id));
        public string Name { get { return GetProperty<string>(nameof(Name)); } set { SetProperty(nameof(Name), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public int Order { get { return GetProperty<int>(nameof(Order)); } set { SetProperty(nameof(Order), value); } }
        public BasePermissions BasePermissions { get { return GetProperty<BasePermissions>(nameof(BasePermissions)); } set { SetProperty(nameof(BasePermissions), value); } }
        public RoleType RoleTypeKind => GetProperty<RoleType>(nameof(RoleTypeKind));
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
    }
}
