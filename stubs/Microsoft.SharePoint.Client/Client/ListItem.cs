// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// FieldValues is built lazily from loaded values, minus keys that match a ListItem property
    /// name case-sensitively. FromJson clears it for rebuilding, and the indexer setter updates it
    /// and invokes SetFieldValue.
    /// </summary>
    public class ListItem : SecurableObject
    {
        public ListItem(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        private Dictionary<string, object> _fieldValues;
        public int Id => GetProperty<int>(nameof(Id));
        public string DisplayName => GetProperty<string>(nameof(DisplayName));
        public BasePermissions EffectiveBasePermissions => GetProperty<BasePermissions>(nameof(EffectiveBasePermissions));
        public FileSystemObjectType FileSystemObjectType => GetProperty<FileSystemObjectType>(nameof(FileSystemObjectType));
        public ContentType ContentType => GetChild<ContentType>(nameof(ContentType));
        public List ParentList => GetChild<List>(nameof(ParentList));
        public File File => GetChild<File>(nameof(File));
        public Folder Folder => GetChild<Folder>(nameof(Folder));
        public AttachmentCollection AttachmentFiles => GetChild<AttachmentCollection>(nameof(AttachmentFiles));
        public FieldStringValues FieldValuesAsText => GetChild<FieldStringValues>(nameof(FieldValuesAsText));
        public FieldStringValues FieldValuesForEdit => GetChild<FieldStringValues>(nameof(FieldValuesForEdit));
        public Dictionary<string, object> FieldValues => _fieldValues ?? (_fieldValues = FieldValuesOf(this));
        public object this[string fieldName] { get { return FieldValues[fieldName]; } set { FieldValues[fieldName] = value; Invoke("SetFieldValue", fieldName, value); } }
        internal static Dictionary<string, object> FieldValuesOf(ClientObject item) => item.Values.Where(v => !typeof(ListItem).GetProperties().Any(p => p.Name == v.Key)).ToDictionary(v => v.Key, v => ClientJson.ToObject(v.Value));
        public ClientResult<Guid> Recycle() => InvokeResult<Guid>("Recycle");
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
        internal override void FromJson(Newtonsoft.Json.Linq.JToken json, ClientQueryInfo query) { base.FromJson(json, query); _fieldValues = null; }
    }
}
