namespace SourceCode.SmartObjects.Services.SharePoint
{
    /// <summary>
    /// Names the app operations read and write: attributes of a field's schema, fields of the user
    /// information and tracking lists, and keys of the list description they return.
    /// </summary>
    internal static class KnownConsts
    {
        internal const string BaseType = nameof(BaseType);
        internal const string ContentTypeId = nameof(ContentTypeId);
        internal const string Default = nameof(Default);
        internal const string EMail = nameof(EMail);
        internal const string FormsGenerationSupported = nameof(FormsGenerationSupported);
        internal const string Id = nameof(Id);
        internal const string Inputs = nameof(Inputs);
        internal const string K2URL = nameof(K2URL);
        internal const string List = nameof(List);
        internal const string Name = nameof(Name);
        internal const string Self = nameof(Self);
        internal const string SFRuntimeURL = nameof(SFRuntimeURL);
        internal const string SiteCollURL = nameof(SiteCollURL);
        internal const string Supported = nameof(Supported);
        internal const string Title = nameof(Title);
    }
}
