// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The field values of an item as text, by field internal name.</summary>
    public class FieldStringValues : ClientObject
    {
        public FieldStringValues(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Dictionary<string, object> FieldValues => ListItem.FieldValuesOf(this);
        public string this[string fieldName] => (string)ClientJson.Convert(Values[fieldName], typeof(string));
    }
}
