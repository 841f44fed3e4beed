// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ContentType : ClientObject
    {
        public ContentType(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public ContentTypeId Id => GetProperty<ContentTypeId>(nameof(Id));
        public string StringId => GetProperty<string>(nameof(StringId));
        public string Group { get { return GetProperty<string>(nameof(Group)); } set { SetProperty(nameof(Group), value); } }
        public string DisplayFormTemplateName => GetProperty<string>(nameof(DisplayFormTemplateName));
        public string EditFormTemplateName => GetProperty<string>(nameof(EditFormTemplateName));
        public string NewFormTemplateName => GetProperty<string>(nameof(NewFormTemplateName));
        public string Name { get { return GetProperty<string>(nameof(Name)); } set { SetProperty(nameof(Name), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public bool Hidden { get { return GetProperty<bool>(nameof(Hidden)); } set { SetProperty(nameof(Hidden), value); } }
        public bool ReadOnly { get { return GetProperty<bool>(nameof(ReadOnly)); } set { SetProperty(nameof(ReadOnly), value); } }
        public string NewFormUrl { get { return GetProperty<string>(nameof(NewFormUrl)); } set { SetProperty(nameof(NewFormUrl), value); } }
        public string EditFormUrl { get { return GetProperty<string>(nameof(EditFormUrl)); } set { SetProperty(nameof(EditFormUrl), value); } }
        public string DisplayFormUrl { get { return GetProperty<string>(nameof(DisplayFormUrl)); } set { SetProperty(nameof(DisplayFormUrl), value); } }
        public string MobileNewFormUrl { get { return GetProperty<string>(nameof(MobileNewFormUrl)); } set { SetProperty(nameof(MobileNewFormUrl), value); } }
        public string MobileEditFormUrl { get { return GetProperty<string>(nameof(MobileEditFormUrl)); } set { SetProperty(nameof(MobileEditFormUrl), value); } }
        public string MobileDisplayFormUrl { get { return GetProperty<string>(nameof(MobileDisplayFormUrl)); } set { SetProperty(nameof(MobileDisplayFormUrl), value); } }
        public FieldCollection Fields => GetChild<FieldCollection>(nameof(Fields));
        public ContentType Parent => GetChild<ContentType>(nameof(Parent));
        public string SchemaXml => GetProperty<string>(nameof(SchemaXml));
        public void Update(bool updateChildren) => Invoke("Update", updateChildren);
        public void DeleteObject() => DeleteObjectInternal();
        public bool Sealed { get { return GetProperty<bool>(nameof(Sealed)); } set { SetProperty(nameof(Sealed), value); } }
    }
}
