/*
 * Describes one kind of control as loaded from an archive. This covers identity, category, flags,
 * group, a properties string, default styles, the names of client-side methods, events, methods
 * and implementations. A static cache, keyed by platform name and guarded by one lock, maps each
 * platform to its ControlTypeCollection. EnsureCache fills the entry for a client's platform. The
 * two Get overloads read it and throw InvalidOperationException while the entry is missing.
 * Control and FlowLayout resolve their types through Get, so EnsureCache must have run for their
 * platform first.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Client.Caching;
using SourceCode.Forms.Client.Styling;

namespace SourceCode.Forms.Client
{
    public sealed class ControlType : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        /// <summary>
        /// Every read and write of the cache takes this lock.
        /// </summary>
        private static object _sync = new object();
        /// <summary>
        /// Uses the default string comparer, so platform names are matched case-sensitively.
        /// </summary>
        private static Dictionary<string, ControlTypeCollection> _cache = new Dictionary<string, ControlTypeCollection>();

        private Guid _guid;
        private ControlTypeCategory _category;
        private ControlTypeFlags _flags;
        private string _name;
        private string _displayName;
        private string _group;
        private string _properties;

        private StyleCollection _styles;

        /// <summary>
        /// These strings are only stored and exposed; nothing in this type invokes the methods they
        /// name.
        /// </summary>
        private string _executeMethod;
        private string _getValueMethod;
        private string _getDefaultValueMethod;
        private string _getItemsMethod;
        private string _setValueMethod;
        private string _setItemsMethod;
        private string _settingItemsMethod;
        private string _getPropertyMethod;
        private string _setPropertyMethod;
        private string _setRulesMethod;
        private string _validationMethod;

        private List<string> _events;

        private ControlTypeMethodCollection _methods;
        private ControlTypeImplementationCollection _implementations;

        internal ControlType() { }

        /// <summary>
        /// Get the unique Id for this control type.
        /// </summary>
        public Guid Guid { get { return _guid; } }
        public ControlTypeCategory Category { get { return _category; } }
        public ControlTypeFlags Flags { get { return _flags; } }
        public string Name { get { return _name; } }
        public string DisplayName { get { return _displayName; } }

        /// <summary>
        /// Get the full name for the control type. If the control type has
        /// multiple implementations the full name of one of the implementations is returned.
        /// </summary>
        public string FullName
        {
            // Returns the full name of the first implementation, or null when there is none.
            // Reading Implementations creates an empty collection if none was loaded.
            get
            {
                if (Implementations.Count == 0) return null;
                return Implementations[0].FullName;
            }
        }

        public string Group { get { return _group; } }
        public string Properties { get { return _properties; } }
        public StyleCollection Styles
        {
            get
            {
                if (_styles == null)
                {
                    _styles = new StyleCollection();
                }
                return _styles;
            }
        }
        public string ExecuteMethod { get { return _executeMethod; } }
        public string GetValueMethod { get { return _getValueMethod; } }
        public string GetDefaultValueMethod { get { return _getDefaultValueMethod; } }
        public string GetItemsMethod { get { return _getItemsMethod; } }
        public string SetValueMethod { get { return _setValueMethod; } }
        public string SetItemsMethod { get { return _setItemsMethod; } }
        public string SettingItemsMethod { get { return _settingItemsMethod; } }
        public string GetPropertyMethod { get { return _getPropertyMethod; } }
        public string SetPropertyMethod { get { return _setPropertyMethod; } }
        public string SetRulesMethod { get { return _setRulesMethod; } }
        public string ValidationMethod { get { return _validationMethod; } }
        public string SaveStateMethod { get; private set; }
        public string LoadStateMethod { get; private set; }

        public IEnumerable<string> Events
        {
            // Created empty on first read when the archive held no events.
            get
            {
                if (_events == null) _events = new List<string>();
                return _events;
            }
        }

        public ControlTypeMethodCollection Methods
        {
            get
            {
                // The collection is given this type as its owner.
                if (_methods == null) _methods = new ControlTypeMethodCollection(this);
                return _methods;
            }
        }
        internal ControlTypeImplementationCollection Implementations
        {
            get
            {
                if (_implementations == null) _implementations = new ControlTypeImplementationCollection();
                return _implementations;
            }
        }

        /// <summary>
        /// The read order must match the archive exactly: guid, category and flags as Int32, four
        /// strings, the flagged styles, thirteen method-name strings, then flagged events, methods
        /// and implementations. A false flag leaves the field null, and the lazy getters later
        /// supply an empty collection.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _guid = ax.GetGuid();
            _category = (ControlTypeCategory)ax.GetInt32();
            _flags = (ControlTypeFlags)ax.GetInt32();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _group = ax.GetString();
            _properties = ax.GetString();

            bool hasStyles = ax.GetBool();
            if (hasStyles)
            {
                _styles = new StyleCollection();
                _styles.Load(ax);
            }
            else
            {
                _styles = null;
            }

            _executeMethod = ax.GetString();
            _getValueMethod = ax.GetString();
            _getDefaultValueMethod = ax.GetString();
            _getItemsMethod = ax.GetString();
            _setValueMethod = ax.GetString();
            _setItemsMethod = ax.GetString();
            _settingItemsMethod = ax.GetString();
            _getPropertyMethod = ax.GetString();
            _setPropertyMethod = ax.GetString();
            _setRulesMethod = ax.GetString();
            _validationMethod = ax.GetString();
            SaveStateMethod = ax.GetString();
            LoadStateMethod = ax.GetString();

            bool hasEvents = ax.GetBool();
            if (hasEvents)
            {
                _events = new List<string>();
                int count = ax.GetInt32();
                // Reads exactly count strings: with a count of 2 the body runs while count is 2
                // and 1, and a count of 0 or less reads nothing.
                while (count-- > 0)
                {
                    _events.Add(ax.GetString());
                }
            }
            else
            {
                _events = null;
            }

            bool hasMethods = ax.GetBool();
            if (hasMethods)
            {
                _methods = new ControlTypeMethodCollection(this);
                _methods.Load(ax);
            }
            else
            {
                _methods = null;
            }

            bool hasImplementations = ax.GetBool();
            if (hasImplementations)
            {
                _implementations = new ControlTypeImplementationCollection();
                _implementations.Load(ax);
            }
            else
            {
                _implementations = null;
            }
        }

        /// <summary>
        /// Prefers the collection from the Caching layer's Cache and asks the client only when that
        /// gives null. If both give null, nothing is stored and Get for this platform keeps
        /// throwing.
        /// </summary>
        internal static void EnsureCache(FormsClient client)
        {
            ControlTypeCollection types = Cache.GetControlTypes(client.Platform);
            if (types == null)
            {
                types = client.GetControlTypes();
            }

            ControlTypeCollection local = null;
            // The existing entry is read under the lock; the write below takes the lock again
            // separately.
            lock (_sync)
            {
                _cache.TryGetValue(client.Platform, out local);
            }
            // Casting to object makes this a reference comparison, so the entry is rewritten only
            // when a different collection instance was obtained.
            if (types != null && (object)local != (object)types)
            {
                local = types;
                lock (_sync)
                {
                    _cache[client.Platform] = local;
                }
            }
        }

        /// <summary>
        /// Arguments are checked through ThrowHelper before the lookup. The collection is taken
        /// under the lock, and the search runs outside it.
        /// </summary>
        internal static ControlType Get(Guid guid, string platform)
        {
            ThrowHelper.CheckEmpty("guid", guid);
            ThrowHelper.CheckNullOrEmpty("platform", platform);

            ControlTypeCollection items = null;
            lock (_sync)
            {
                if (_cache != null) _cache.TryGetValue(platform, out items);
            }

            // A missing platform entry means EnsureCache never stored a collection for it.
            if (items == null)
            {
                throw new InvalidOperationException(SR.GetString("ErrorCacheNotInitialized", "ControlTypes"));
            }

            // Checking Contains first makes an unknown guid give null rather than whatever the
            // indexer does.
            if (items.Contains(guid))
            {
                return items[guid];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up by name in the platform's collection. It follows the same rules as the guid
        /// overload: it throws when the platform is not cached and returns null for an unknown
        /// name.
        /// </summary>
        internal static ControlType Get(string name, string platform)
        {
            ThrowHelper.CheckNullOrEmpty("name", platform);
            ThrowHelper.CheckNullOrEmpty("platform", platform);

            ControlTypeCollection items = null;
            lock (_sync)
            {
                if (_cache != null) _cache.TryGetValue(platform, out items);
            }

            if (items == null)
            {
                throw new InvalidOperationException(SR.GetString("ErrorCacheNotInitialized", "ControlTypes"));
            }

            if (items.Contains(name))
            {
                return items[name];
            }
            else
            {
                return null;
            }
        }
    }
}
