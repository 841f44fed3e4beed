// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only Title is writable; PrincipalType comes from the Utilities namespace.
    /// </summary>
    public class Principal : ClientObject
    {
        public Principal(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int Id => GetProperty<int>(nameof(Id));
        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string LoginName => GetProperty<string>(nameof(LoginName));
        public Utilities.PrincipalType PrincipalType => GetProperty<Utilities.PrincipalType>(nameof(PrincipalType));
    }
}
