// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class UserCustomAction : ClientObject
    {
        public UserCustomAction(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public string Location { get { return GetProperty<string>(nameof(Location)); } set { SetProperty(nameof(Location), value); } }
        public string Url { get { return GetProperty<string>(nameof(Url)); } set { SetProperty(nameof(Url), value); } }
        public int Sequence { get { return GetProperty<int>(nameof(Sequence)); } set { SetProperty(nameof(Sequence), value); } }
        public string CommandUIExtension { get { return GetProperty<string>(nameof(CommandUIExtension)); } set { SetProperty(nameof(CommandUIExtension), value); } }
        public string RegistrationId { get { return GetProperty<string>(nameof(RegistrationId)); } set { SetProperty(nameof(RegistrationId), value); } }
        public UserCustomActionRegistrationType RegistrationType { get { return GetProperty<UserCustomActionRegistrationType>(nameof(RegistrationType)); } set { SetProperty(nameof(RegistrationType), value); } }
        public BasePermissions Rights { get { return GetProperty<BasePermissions>(nameof(Rights)); } set { SetProperty(nameof(Rights), value); } }
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
    }
}
