// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class FieldCollection : ClientObjectCollection<Field>
    {
        public FieldCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Field GetByInternalNameOrTitle(string strName) => Method<Field>("GetByInternalNameOrTitle", strName);
        public Field GetById(Guid id) => Method<Field>("GetById", id);
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options) => AddItem("AddFieldAsXml", schemaXml, addToDefaultView, options);
    }
}
