// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class Field : ClientObject
    {
        public Field(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string InternalName => GetProperty<string>(nameof(InternalName));
        public string StaticName => GetProperty<string>(nameof(StaticName));
        public string TypeAsString => GetProperty<string>(nameof(TypeAsString));
        public FieldType FieldTypeKind => GetProperty<FieldType>(nameof(FieldTypeKind));
        public bool Hidden { get { return GetProperty<bool>(nameof(Hidden)); } set { SetProperty(nameof(Hidden), value); } }
        public bool ReadOnlyField { get { return GetProperty<bool>(nameof(ReadOnlyField)); } set { SetProperty(nameof(ReadOnlyField), value); } }
        public bool Required { get { return GetProperty<bool>(nameof(Required)); } set { SetProperty(nameof(Required), value); } }
        public bool EnforceUniqueValues { get { return GetProperty<bool>(nameof(EnforceUniqueValues)); } set { SetProperty(nameof(EnforceUniqueValues), value); } }
        public string DefaultValue { get { return GetProperty<string>(nameof(DefaultValue)); } set { SetProperty(nameof(DefaultValue), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public string SchemaXml => GetProperty<string>(nameof(SchemaXml));
        public string SchemaXmlWithResourceTokens => GetProperty<string>(nameof(SchemaXmlWithResourceTokens));
        /// <summary>
        /// JSLink is read-only in this stub, unlike SharePoint's client object model, where
        /// Field.JSLink can also be set and is then saved to the server by calling Update.
        /// </summary>
        public string JSLink => GetProperty<string>(nameof(JSLink));
        public string TypeDisplayName => GetProperty<string>(nameof(TypeDisplayName));
        public string TypeShortDescription => GetProperty<string>(nameof(TypeShortDescription));
        public bool CanBeDeleted => GetProperty<bool>(nameof(CanBeDeleted));
        public bool Filterable => GetProperty<bool>(nameof(Filterable));
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
        public string ValidationMessage { get { return GetProperty<string>(nameof(ValidationMessage)); } set { SetProperty(nameof(ValidationMessage), value); } }
        public string ValidationFormula { get { return GetProperty<string>(nameof(ValidationFormula)); } set { SetProperty(nameof(ValidationFormula), value); } }
        public bool Sortable => GetProperty<bool>(nameof(Sortable));
        public bool Sealed { get { return GetProperty<bool>(nameof(Sealed)); } set { SetProperty(nameof(Sealed), value); } }
        public string Scope => GetProperty<string>(nameof(Scope));
        public string Group { get { return GetProperty<string>(nameof(Group)); } set { SetProperty(nameof(Group), value); } }
        public bool FromBaseType => GetProperty<bool>(nameof(FromBaseType));
        public string EntityPropertyName => GetProperty<string>(nameof(EntityPropertyName));
    }
}
