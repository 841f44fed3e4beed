using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Interfaces;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core
{
    public class ComponentController : IComponentController, IDisposable
    {
        private string _environment = "Development";
        private string _host = "standAlone";

        /// <summary>
        /// Cached dictionary to store references that have been resolved from a json string
        /// </summary>
        private Dictionary<string, object> _resolvedReferenceCache;

        /// <summary>
        /// Cache hashset to store json references that the ComponentController knows won't resolve so that itll
        /// stop trying (which is slow)
        /// </summary>
        private HashSet<Tuple<string, Type>> _notFoundReferenceCache;

        /// <summary>
        /// The root that the reference caches currently belong to
        /// </summary>
        private object _cacheRoot;

        /// <summary>
        /// A dictionary of all loaded assemblies to prevent multiple loads
        /// </summary>
        public Dictionary<string, Assembly> LoadedAssemblyNames { get; private set; } = new Dictionary<string, Assembly>();

        /// <summary>
        /// Component data object
        /// </summary>
        private Component _object;

        /// <summary>
        /// Component data dictionary
        /// </summary>
        private Dictionary<string, object> _sessionVariables = new Dictionary<string, object>();

        /// <summary>
        /// Lookup dictionary
        /// </summary>
        public Dictionary<string, DeploymentLookup> LookupDictionary { get; private set; }

        /// <summary>
        /// Service Provider
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// The environment for the controller
        /// </summary>
        public string Environment { get => _environment; set => _environment = value; }

        /// <summary>
        /// The host for the controller
        /// </summary>
        public string Host { get => _host; set => _host = value; }

        /// <summary>
        /// Object data
        /// </summary>
        public Component ComponentObject { get => _object; set => _object = value; }

        public Dictionary<string, object> SessionVariables => _sessionVariables;

        private bool _isUnitTesting;
        public bool IsUnitTesting { get => _isUnitTesting; set => _isUnitTesting = value; }

        public ComponentController(IServiceProvider provider)
            : this()
        {
            ServiceProvider = provider;
        }

        public ComponentController()
        {
            var assembly = Assembly.GetAssembly(typeof(ComponentController));
            var resourceStream = assembly.GetManifestResourceStream("SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.DeploymentLookup.json");
            var reader = new StreamReader(resourceStream);
            var jsonString = reader.ReadToEnd();
            LookupDictionary = JsonConvert.DeserializeObject<Dictionary<string, DeploymentLookup>>(jsonString);
            _resolvedReferenceCache = new Dictionary<string, object>();
            _notFoundReferenceCache = new HashSet<Tuple<string, Type>>();
        }

        /// <summary>
        /// Create new model 
        /// </summary>
        public T CreateModel<T>() where T : Component, new()
        {
            var objectType = typeof(T);
            ComponentObject = (Component)Activator.CreateInstance(objectType);
            return (T)ComponentObject;
        }

        /// <summary>
        /// Get/Set session variable
        /// Will create and return if no existing otherwise just return existing
        /// </summary>
        public T SessionVariable<T>(string name) where T : new()
        {
            if (!SessionVariables.ContainsKey(name))
            {
                // A missing variable is created with T's default constructor and kept, so later
                // calls return the same instance. Asking for an existing name with a different T
                // throws on the cast.
                SessionVariables.Add(name, new T());
            }
            return (T)SessionVariables[name];
        }

        public T SessionVariable<T>(string name, T value) where T : new()
        {
            if (!SessionVariables.ContainsKey(name))
            {
                SessionVariables.Add(name, value);
            }
            else
            {
                SessionVariables[name] = value;
            }
            return (T)SessionVariables[name];
        }

        /// <summary>
        /// Get exporter for this model
        /// </summary>
        public T GetExporter<T>(Component component, params object[] args)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // A component whose id has no lookup entry gives default(T) rather than an error.
            var lookupInfo = LookupDictionary.ContainsKey(component.componentId.ToString(CultureInfo.CurrentCulture)) ? LookupDictionary[component.componentId.ToString(CultureInfo.CurrentCulture)] : null;
            if (lookupInfo != null)
            {
                return CreateHandlerInstance<T>(lookupInfo, args);
            }
            return default(T);
        }

        /// <summary>
        /// Get importer for this model
        /// </summary>
        public T GetImporter<T>(object persistableObject, params object[] args)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }
            // The runtime type name of the object is matched against each entry's AuthoringTypes.
            // If several entries list it, the first in dictionary order wins.
            var lookupInfo = (from a in LookupDictionary
                              where a.Value.AuthoringTypes.Contains(persistableObject.GetType().ToString())
                              select a.Value).FirstOrDefault();
            // An entry that has no DeploymentClass gives default(T), because CreateHandlerInstance
            // would have no type name to load.
            if ((lookupInfo != null) && (string.IsNullOrWhiteSpace(lookupInfo.DeploymentClass) == false))
            {
                return CreateHandlerInstance<T>(lookupInfo, args);
            }
            return default(T);
        }

        /// <summary>
        /// Class instantiation
        /// </summary>
        private T CreateHandlerInstance<T>(DeploymentLookup lookupInfo, params object[] args)
        {
            if (lookupInfo != null)
            {
                // The assembly name is everything after the first comma of the assembly-qualified
                // DeploymentClass, e.g. "Ns.Exporter, My.Assembly" gives " My.Assembly". With no
                // comma, IndexOf returns -1 and the whole string is used as the assembly name.
                AssemblyName assemName = new AssemblyName(lookupInfo.DeploymentClass.Substring(lookupInfo.DeploymentClass.IndexOf(",", StringComparison.CurrentCultureIgnoreCase) + 1));
                Assembly assembly = null;
                if (!LoadedAssemblyNames.ContainsKey(assemName.FullName))
                {
                    assembly = Assembly.Load(assemName);
                    LoadedAssemblyNames.Add(assemName.FullName, assembly);
                }
                else
                {
                    assembly = LoadedAssemblyNames[assemName.FullName];
                }
                // The instance comes from Type.GetType on the full qualified name, not from the
                // cached assembly, so the cache only decides whether Assembly.Load runs again.
                // args must match a constructor of the handler type.
                return (T)Activator.CreateInstance(Type.GetType(lookupInfo.DeploymentClass), args);
            }
            return default(T);
        }

        /// <summary>
        /// Object references are json paths and are resolved based on the json object structure
        /// </summary>
        public T ResolveReference<T>(string reference) where T : class
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }
            // This is the root of the ObjectModel. The base object model has a reference to the current component (page, node, etc) that this method resides in. 
            var root = ComponentObject;
            // ComponentObject must be set first through CreateModel or LoadFromJson, or the root
            // null check throws.
            return ResolveReference<T>(reference, root);
        }

        private T ResolveReference<T>(string reference, object root) where T : class
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            // this is a bit of a performance jump. We could do some caching here so that we dont have to do a full json query if we ask for the same reference multiple times.
            // this Hash is of the key, since the key person is in charge of calling the method to get the correct types. (the value)
            if (!ReferenceEquals(root, _cacheRoot))
            {
                _resolvedReferenceCache.Clear();
                _notFoundReferenceCache.Clear();
                _cacheRoot = root;
            }
            var cacheKey = Tuple.Create(reference, typeof(T));
            // Misses are keyed by reference and requested type, so a path that failed for one T is
            // still tried for another T.
            if (_notFoundReferenceCache.Contains(cacheKey))
            {
                // we've already tried to find this reference and we're not going to be able to, so just quit wasting our time
                return default(T);
            }
            object result = null;
            // Hits are keyed by reference text, and both caches are cleared whenever the root
            // changes. A hit cached under one T that is not a T comes back as
            // null from the "as" cast.
            if (!_resolvedReferenceCache.TryGetValue(reference, out result))
            {
                if (root != null)
                {
                    // The path is split on dots, so "root.Pages.Items" becomes the queue root,
                    // Pages, Items. A dot inside a bracketed clause also splits, so clause values
                    // cannot contain dots.
                    result = FindFromPath<T>(root, new Queue<string>(reference.Split('.')));
                }
                // put it in the cache so we dont het here again
                if (result != null)
                {
                    _resolvedReferenceCache.Add(reference, result);
                }
                else
                {
                    _notFoundReferenceCache.Add(cacheKey);
                }
            }
            return result as T;
        }
        
        public T ResolveReferenceWithObject<T>(string reference, object root) where T : class
        {
            return ResolveReference<T>(reference, root);
        }

        private T FindFromPath<T>(object context, Queue<string> path) where T : class
        {
            // Get the first se of the item
            var item = path.Dequeue();
            // Empty segments and the literal "root" are skipped, which means a leading "root." or
            // a doubled dot still resolves. A path made only of such segments returns null.
            if (string.IsNullOrEmpty(item) || (item == "root"))
            {
                // get next item if not empty
                if (path.Count > 0)
                {
                    return FindFromPath<T>(context, path);
                }
            }
            else
            {
                // check to see if the item has brackets
                var results = new Regex(@"(.[^\[]+)[\[](.+)[\]]", RegexOptions.IgnoreCase | RegexOptions.ECMAScript).Matches(item);
                // if no matches, then currentitme regular object
                if ((results == null) || (results.Count == 0))
                {
                    return GetSimpleObjectReference<T>(context, path, item);
                }
                else if ((results.Count == 1) && (results[0].Groups.Count == 3))
                {
                    var name = results[0].Groups[1].Value;
                    var value = results[0].Groups[2].Value;
                    // GetProperty returns null for an unknown name, and GetValue is then called on
                    // null, so a bad name before a bracket throws instead of returning null.
                    var property = context.GetType().GetProperty(name);
                    var currentitem = property.GetValue(context);
                    if (currentitem != null)
                    {
                        // The bracket contents must parse as a JSON object, since ParseJSON casts
                        // the parsed token to JObject.
                        var clauses = (JObject)ParseJSON(value);
                        if (currentitem is System.Collections.IList)
                        {
                            return GetListReference<T>(clauses, currentitem, path);
                        }
                        else if (currentitem.GetType().IsClass)
                        {
                            return GetClassReference<T>(clauses, currentitem, path);
                        }
                    }
                }
            }
            return default(T);
        }

        private T GetSimpleObjectReference<T>(object context, Queue<string> path, string itemName) where T : class
        {
            var property = context.GetType().GetProperty(itemName);
            if (property != null)
            {
                var currentitem = property.GetValue(context);
                if (currentitem != null)
                {
                    if (path.Count > 0)
                    {
                        if (currentitem.GetType().IsClass)
                        {
                            return FindFromPath<T>(currentitem, path);
                        }
                    }
                    else
                    {
                        // This is the last segment, so the property value is cast directly to T
                        // and throws if it is not a T, unlike the "as" casts used at the other end
                        // points.
                        return (T)currentitem;
                    }
                }
            }
            return default(T);
        }

        private T GetClassReference<T>(JObject clauses, object item, Queue<string> path) where T : class
        {
            var result = true;
            foreach (var criterion in clauses.Properties())
            {
                // Every clause name must be a property of the item, or GetProperty returns null
                // and GetValue throws.
                dynamic propert = item.GetType().GetProperty(criterion.Name).GetValue(item);
                // The JSON clause value is converted to the property's runtime type before
                // comparing, as in GetListReference; a null property matches no clause.
                if (propert == null || propert != Convert.ChangeType(criterion.Value, propert.GetType()))
                {
                    result = false;
                    break;
                }
            }

            if (result)
            {
                if (path.Count > 0)
                {
                    return FindFromPath<T>(item, path);
                }
                else
                {
                    return item as T;
                }
            }
            return default(T);
        }

        private T GetListReference<T>(JObject clauses, object item, Queue<string> path) where T : class
        {
            var list = new List<object>();
            foreach (var member in (item as System.Collections.IList))
            {
                var result = true;
                foreach (var criterion in clauses.Properties())
                {
                    var property = member.GetType().GetProperty(criterion.Name);
                    dynamic val = property.GetValue(member);
                    // The JSON clause value is converted to the property's runtime type before
                    // comparing, so {"id":"3"} can match an int property of 3. A null property
                    // value throws on GetType.
                    if (val != Convert.ChangeType(criterion.Value, val.GetType()))
                    {
                        result = false;
                        break;
                    }
                }
                if (result == true)
                {
                    list.Add(member);
                }
            }

            // Only one matching member is a success. Zero or several matches give null, so clauses
            // must pick out a single list entry.
            if (list.Count() == 1)
            {
                if (path.Count > 0)
                {
                    return FindFromPath<T>(list.First(), path);
                }
                else
                {
                    return list.First() as T;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Create object from json text
        /// </summary>
        public T LoadFromJson<T>(string json) where T : Component, new()
        {
            var objectType = typeof(T);
            // T must have a constructor taking (controller, parent, token). The parent is passed
            // as null for the top-level component.
            var objectInstance = (T)Activator.CreateInstance(objectType, this, null, ParseJSON(json));
            // Loading replaces ComponentObject, which is the root that the one-argument
            // ResolveReference uses next. Cached references from an earlier root are cleared on the next resolve.
            ComponentObject = (Component)objectInstance;
            return (T)ComponentObject;
        }

        /// <summary>
        /// Get the component id for a tokened object
        /// </summary>
        public int GetComponentId(JToken item, Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (item == null)
                return 0;

            int id = 0;
            // An explicit componentId in a JSON object wins. Otherwise the id comes from a
            // ComponentAttribute on the type's interfaces.
            if (((item.Type == JTokenType.Object) && (((dynamic)item).componentId != null)))
            {
                id = (int)((dynamic)item).componentId;
            }
            else
            {
                // Get component id from ComponentAttribute list loop Reverse because what we really need is the top (0) item
                foreach (var objectInterface in type.GetInterfaces().Reverse())
                {
                    var attribute = (ComponentAttribute)objectInterface.GetCustomAttribute(typeof(ComponentAttribute));
                    if (attribute != null)
                    {
                        id = attribute.ComponentId;
                        ((JObject)item).Add("componentId", new JValue((long)id));
                        break;
                    }
                }
            }
            // Returns 0 when the item is null or no interface carries the attribute.
            return id;
        }

        public T GetObject<T>(object parent, JToken tokenObject) where T : new()
        {
            return GetObject<T>(parent, tokenObject, 0);
        }

        public T GetObject<T>(object parent, JToken tokenObject, int componentId) where T : new()
        {
            // Switch off element "componentId" to see which concreate object to create
            if (componentId <= 0)
            {
                componentId = GetComponentId(tokenObject, typeof(T));
            }

            // Lookup type in deployment lookup
            var objectInstance = default(T);
            // Lookup keys are the id as text, e.g. 12 gives "12".
            var lookupInfo = LookupDictionary.ContainsKey(componentId.ToString(CultureInfo.CurrentCulture)) ? LookupDictionary[componentId.ToString(CultureInfo.CurrentCulture)] : null;
            if (lookupInfo != null)
            {
                Assembly assembly = null;
                AssemblyName assemName = new AssemblyName(lookupInfo.ObjectModelClass.Substring(lookupInfo.ObjectModelClass.IndexOf(",", StringComparison.CurrentCultureIgnoreCase) + 1));
                if (!LoadedAssemblyNames.ContainsKey(assemName.FullName))
                {
                    // The cache key is the full assembly name, so names that differ only in
                    // spacing or version are loaded and cached separately.
                    assembly = Assembly.Load(assemName.FullName);
                    LoadedAssemblyNames.Add(assemName.FullName, assembly);
                }
                else
                {
                    assembly = LoadedAssemblyNames[assemName.FullName];
                }
                objectInstance = (T)Activator.CreateInstance(Type.GetType(lookupInfo.ObjectModelClass), this, parent, tokenObject);
            }
            else
            {
                // If it is a plain JSON data setup a dictionary of object and return that object
                if ((typeof(T) == typeof(object)) && (tokenObject is JObject))
                {
                    var parentDict = new VariantDictionaryCollection<string, object>();
                    foreach (var token in tokenObject.Children())
                    {
                        // Each child is converted with the controller itself as parent, not the
                        // parent passed in.
                        parentDict.Add(((dynamic)token).Name, GetObject<object>(this, token.First));
                    }
                    objectInstance = (T)(object)parentDict;
                }
                else if ((typeof(T) == typeof(object)) && (tokenObject is JValue))
                {
                    objectInstance = (T)((JValue)tokenObject).Value;
                }
                else
                {
                    objectInstance = (T)Activator.CreateInstance(typeof(T), this, parent, tokenObject);
                }
            }
            return objectInstance;
        }

        /// <summary>
        /// Create a list object from JSON
        /// </summary>
        public VariantListCollection<T> CreateVariantList<T>(object parent, JArray items) where T : class, new()
        {
            var result = new VariantListCollection<T>();
            if ((items != null) && (items.Count > 0))
            {
                foreach (var item in items)
                {
                    // Items are built as object and not as T, so the actual types come from each
                    // item's componentId.
                    result.Add(GetObject<object>(parent, item));
                }
            }
            return result;
        }

        /// <summary>
        /// Create dictionary from JSON
        /// </summary>
        public VariantDictionaryCollection<TKey, TValue> CreateVariantDictionary<TKey, TValue>(object parent, JObject item) where TValue : class, new()
        {
            var result = new VariantDictionaryCollection<TKey, TValue>();
            if ((item != null) && (item.Children().Count() > 0))
            {
                foreach (var child in item.Children())
                {
                    var token = (JProperty)child;
                    // A JSON null is stored as the string from ToString and is not turned into an
                    // object.
                    if (token.Value.Type == JTokenType.Null)
                    {
                        result.Add(((dynamic)token).Name, token.Value.ToString());
                    }
                    else
                    {
                        result.Add(((dynamic)token).Name, GetObject<object>(parent, token.Value));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parses Json string into a JObject
        /// </summary>
        public static object ParseJSON(string jsonString)
        {
            object o;
            using (var sr = new StringReader(jsonString))
            using (var reader = new JsonTextReader(sr))
            {
                // The depth limit stops deeply nested input before it reaches the recursive model
                // builders.
                reader.MaxDepth = 256;
                // The cast means only a JSON object is accepted at the top level. An array or
                // scalar throws InvalidCastException.
                o = (JObject)JToken.ReadFrom(reader);
            }
            return o;
        }

        #region IDisposable Support

        private bool disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose of the service provider if needed
                    if (ServiceProvider is IDisposable)
                    {
                        ((IDisposable)ServiceProvider).Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
