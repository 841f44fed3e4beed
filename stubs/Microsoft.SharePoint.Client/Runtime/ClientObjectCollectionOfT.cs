// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A server collection: its items come in the answer to a load as _Child_Items_. LINQ on it
    /// (Where, Include, ...) builds a query that LoadQuery sends and that runs on the loaded items.
    /// </summary>
    public class ClientObjectCollection<T> : ClientObjectCollection, IQueryable<T> where T : ClientObject
    {
        private List<T> _items;

        public ClientObjectCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public override bool AreItemsAvailable => _items != null;

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        internal List<T> Items
        {
            get
            {
                if (_items == null)
                    throw new CollectionNotInitializedException();
                return _items;
            }
        }

        /// <summary>An item added on the client, as by Add methods, on the path of that method.</summary>
        protected internal T AddItem(string methodName, params object[] parameters)
        {
            var item = Method<T>(methodName, parameters);
            Context.AddQuery(new ClientActionInstantiateObjectPath(Context, item.Path));
            if (_items != null)
                _items.Add(item);
            return item;
        }

        internal override void FromJson(JToken json, ClientQueryInfo query)
        {
            base.FromJson(json, query);
            var children = json is JObject ? json["_Child_Items_"] as JArray : json as JArray;
            if (children == null)
                return;
            var items = new List<T>();
            var itemQuery = query == null ? null : query.ChildItems;
            foreach (var child in children)
            {
                // An item answered as a derived type (_ObjectType_ "SP.ChangeUser" in a collection
                // of changes) is made as that type.
                var itemType = typeof(T).Assembly.GetType(typeof(T).Namespace + "." + ((string)child["_ObjectType_"] ?? string.Empty).Split('.').Last());
                var item = (T)Create(itemType != null && typeof(T).IsAssignableFrom(itemType) ? itemType : typeof(T), Context, Path);
                item.SetIdentityPath((string)child["_ObjectIdentity_"]);
                item.FromJson(child, itemQuery);
                items.Add(item);
            }
            IEnumerable<T> result = items;
            if (itemQuery != null)
            {
                foreach (var filter in itemQuery.Filters.Cast<Func<T, bool>>())
                    result = result.Where(filter);
                if (itemQuery.Take.HasValue)
                    result = result.Take(itemQuery.Take.Value);
            }
            _items = result.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        protected override IEnumerator GetEnumeratorCore()
        {
            return GetEnumerator();
        }

        Type IQueryable.ElementType => typeof(T);

        Expression IQueryable.Expression => Expression.Constant(this);

        IQueryProvider IQueryable.Provider => new ClientQueryProvider();
    }
}
