// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A server object: its loaded properties as the server answered them, its object-valued
    /// properties as child objects on paths below its own, and the actions its methods queue.
    /// </summary>
    public class ClientObject
    {
        private readonly Dictionary<string, JToken> _values = new Dictionary<string, JToken>(StringComparer.Ordinal);
        private readonly Dictionary<string, ClientObject> _children = new Dictionary<string, ClientObject>(StringComparer.Ordinal);

        public ClientObject(ClientRuntimeContext context, ObjectPath objectPath)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            Context = context;
            Path = objectPath;
        }

        public ClientRuntimeContext Context { get; }
        public ObjectPath Path { get; private set; }
        public object Tag { get; set; }
        public bool? ServerObjectIsNull { get; private set; }
        internal string ObjectIdentity { get; private set; }

        internal IDictionary<string, JToken> Values => _values;

        public bool IsPropertyAvailable(string propertyName)
        {
            return _values.ContainsKey(propertyName) || _children.ContainsKey(propertyName) && _children[propertyName].ServerObjectIsNull.HasValue;
        }

        public bool IsObjectPropertyInstantiated(string propertyName)
        {
            return _children.ContainsKey(propertyName);
        }

        /// <summary>Queues the same load again; nothing new is asked.</summary>
        public virtual void RefreshLoad()
        {
            Context.AddQuery(new ClientActionQuery(this, new ClientQueryInfo { SelectAll = true }));
        }

        protected internal T GetProperty<T>(string propertyName)
        {
            JToken value;
            if (!_values.TryGetValue(propertyName, out value))
                throw new PropertyOrFieldNotInitializedException();
            return (T)ClientJson.Convert(value, typeof(T));
        }

        protected internal void SetProperty(string propertyName, object value, bool send = true)
        {
            _values[propertyName] = value == null ? JValue.CreateNull() : value is ClientValue ? ((ClientValue)value).ToJson() : JToken.FromObject(value);
            if (send)
                Context.AddQuery(new ClientActionSetProperty(this, propertyName, value));
        }

        /// <summary>The object-valued property propertyName, on the path of that property.</summary>
        protected internal T GetChild<T>(string propertyName) where T : ClientObject
        {
            ClientObject child;
            if (!_children.TryGetValue(propertyName, out child))
                _children[propertyName] = child = Create(typeof(T), Context, new ObjectPathProperty(Context, Path, propertyName));
            return (T)child;
        }

        /// <summary>The object that the server method methodName returns.</summary>
        protected internal T Method<T>(string methodName, params object[] parameters) where T : ClientObject
        {
            return (T)Create(typeof(T), Context, new ObjectPathMethod(Context, Path, methodName, parameters));
        }

        /// <summary>Queues a call of the server method methodName.</summary>
        protected internal void Invoke(string methodName, params object[] parameters)
        {
            Context.AddQuery(new ClientActionInvokeMethod(this, methodName, parameters));
        }

        /// <summary>Queues a call of the server method methodName whose value comes in the answer.</summary>
        protected internal ClientResult<T> InvokeResult<T>(string methodName, params object[] parameters)
        {
            var action = new ClientActionInvokeMethod(this, methodName, parameters);
            var result = new ClientResult<T>();
            Context.AddQuery(action);
            Context.AddQueryIdAndResultObject(action.Id, result);
            return result;
        }

        /// <summary>Queues the server-side removal of the object.</summary>
        protected internal void DeleteObjectInternal()
        {
            Invoke("DeleteObject");
        }

        internal static ClientObject Create(Type type, ClientRuntimeContext context, ObjectPath path)
        {
            return (ClientObject)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context, path }, null);
        }

        /// <summary>Fills the object from its part of the answer.</summary>
        internal virtual void FromJson(JToken json, ClientQueryInfo query)
        {
            ServerObjectIsNull = json == null || json.Type == JTokenType.Null;
            var values = json as JObject;
            if (values == null)
                return;
            foreach (var property in values.Properties())
            {
                if (property.Name == "_ObjectIdentity_")
                {
                    ObjectIdentity = (string)property.Value;
                    continue;
                }
                if (property.Name.StartsWith("_", StringComparison.Ordinal) && property.Name.EndsWith("_", StringComparison.Ordinal))
                    continue;
                var member = GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (member != null && typeof(ClientObject).IsAssignableFrom(member.PropertyType) && member.GetIndexParameters().Length == 0)
                {
                    ClientQueryInfo childQuery = null;
                    if (query != null)
                        query.Properties.TryGetValue(property.Name, out childQuery);
                    ((ClientObject)member.GetValue(this)).FromJson(property.Value, childQuery);
                }
                else
                    _values[property.Name] = property.Value;
            }
        }

        /// <summary>Gives an item of a collection the path of the identity the server answered with.</summary>
        internal void SetIdentityPath(string identity)
        {
            if (!string.IsNullOrEmpty(identity))
                Path = new ObjectPathIdentity(Context, identity);
        }
    }
}
