// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class Label : ClientObject
    {
        public Label(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Value { get { return GetProperty<string>(nameof(Value)); } set { SetProperty(nameof(Value), value); } }
        public bool IsDefaultForLanguage => GetProperty<bool>(nameof(IsDefaultForLanguage));
        public int Language => GetProperty<int>(nameof(Language));
    }
}
