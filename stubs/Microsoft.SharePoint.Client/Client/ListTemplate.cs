// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Read-only: every property comes from GetProperty by its own name, with no setters or
    /// methods.
    /// </summary>
    public class ListTemplate : ClientObject
    {
        public ListTemplate(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Name => GetProperty<string>(nameof(Name));
        public string Description => GetProperty<string>(nameof(Description));
        public string InternalName => GetProperty<string>(nameof(InternalName));
        public string ImageUrl => GetProperty<string>(nameof(ImageUrl));
        public BaseType BaseType => GetProperty<BaseType>(nameof(BaseType));
        public Guid FeatureId => GetProperty<Guid>(nameof(FeatureId));
        public int ListTemplateTypeKind => GetProperty<int>(nameof(ListTemplateTypeKind));
        public bool AllowsFolderCreation => GetProperty<bool>(nameof(AllowsFolderCreation));
        public bool Hidden => GetProperty<bool>(nameof(Hidden));
        public bool IsCustomTemplate => GetProperty<bool>(nameof(IsCustomTemplate));
        public bool OnQuickLaunch => GetProperty<bool>(nameof(OnQuickLaunch));
        public bool Unique => GetProperty<bool>(nameof(Unique));
    }
}
