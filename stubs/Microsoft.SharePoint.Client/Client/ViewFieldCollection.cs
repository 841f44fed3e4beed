// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The internal names of the fields of a view, which come as its items.</summary>
    public class ViewFieldCollection : ClientObject, IEnumerable<string>
    {
        /// <summary>
        /// Unlike SharePoint's ViewFieldCollection, this stub has no Add, Remove, RemoveAll or
        /// MoveFieldTo, so fields can only be read.
        /// </summary>
        private List<string> _fieldNames;

        public ViewFieldCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string SchemaXml => GetProperty<string>(nameof(SchemaXml));

        internal override void FromJson(JToken json, ClientQueryInfo query)
        {
            base.FromJson(json, query);
            var items = json is JObject ? json["_Child_Items_"] as JArray : null;
            if (items != null)
                _fieldNames = items.Select(item => (string)item).ToList();
        }

        public IEnumerator<string> GetEnumerator()
        {
            if (_fieldNames == null)
                throw new CollectionNotInitializedException();
            return _fieldNames.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
