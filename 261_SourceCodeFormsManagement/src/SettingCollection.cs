/*
 * Holds the settings for one setting type and context guid; reads and writes go through
 * FormsManager's GetUserSetting and SetUserSetting. The item map is created on demand. Reading an
 * unknown name through the string indexer creates an empty Setting and adds it. Load fills the
 * collection from an archive and also replaces the type and context passed to the constructor.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using SourceCode.Serialization;

    /// <summary>
    /// Defines a settings object.
    /// </summary>
    public sealed class SettingCollection : IEnumerable<Setting>
    {
        #region Fields

        private FormsManager _manager;

        /// <summary>
        /// Null until a name lookup, enumeration or Load runs.
        /// </summary>
        private SettingCollectionInternal _items;

        private string _userFQN;
        private SettingType _type;
        private Guid _context;

        #endregion Fields

        #region Construction

        internal SettingCollection(FormsManager manager, SettingType type, Guid context)
        {
            _manager = manager;
            _type = type;
            _context = context;
        }

        #endregion Construction

        #region Properties (Public)

        public Setting this[int index]
        {
            get
            {
                if (_items == null)
                {
                    return null;
                }

                // Returns null only while no item map exists; once it does, an out-of-range index
                // throws.
                return _items[index];
            }
        }

        /// <summary>
        /// Never returns null. On an empty collection, this["x"] adds a Setting whose Value is
        /// null, makes Count 1, and makes no call to the manager.
        /// </summary>
        public Setting this[string name]
        {
            get
            {
                ThrowHelper.CheckNull("name", name);

                if (_items == null)
                {
                    _items = new SettingCollectionInternal();
                }

                if (_items.Contains(name))
                {
                    return _items[name];
                }

                Setting result = new Setting(this, name);
                _items.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Unlike the name indexer, this check never adds an entry.
        /// </summary>
        public bool ContainsKey(string key)
        {
            if ((_items != null) && _items.Contains(key))
            {
                return true;
            }

            return false;
        }

        public int Count
        {
            get
            {
                if (_items == null)
                {
                    return 0;
                }

                return _items.Count;
            }
        }

        #endregion Properties (Public)

        #region Methods

        internal string GetSetting(string name)
        {
            return _manager.GetUserSetting(_type, _context, name);
        }

        internal void SetSetting(string name, string value)
        {
            _manager.SetUserSetting(_type, _context, name, value);

            // Dropping the entry means the next lookup of this name creates a fresh Setting with a
            // null value and does not query the manager.
            if (value == null)
            {
                _items.Remove(name);
            }
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            if (_items == null)
            {
                _items = new SettingCollectionInternal();
            }
            else
            {
                _items.Clear();
            }
            
            _userFQN = ax.GetString();
            // The type and context from the archive overwrite the constructor's values, so later
            // GetSetting and SetSetting calls use the archived ones.
            _type = (SettingType)ax.GetInt32();
            _context = ax.GetGuid();

            // The count is followed by that many name/value records, each read by Setting.Load.
            int count = ax.GetInt32();
            while (count-- > 0)
            {
                Setting setting = new Setting(this);
                setting.Load(ax);

                _items.Add(setting);
            }
        }

        public IEnumerator<Setting> GetEnumerator()
        {
            if (_items == null)
            {
                // Creates an empty map so that enumerating an unused collection yields nothing
                // instead of failing.
                _items = new SettingCollectionInternal();
            }

            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Methods

        private class SettingCollectionInternal : KeyedCollection<string, Setting>
        {
            /// <summary>
            /// The invariant-culture comparer is case-sensitive, so "Theme" and "theme" are
            /// separate settings. A lookup dictionary is built only once the count passes 7; below
            /// that, lookups scan the list.
            /// </summary>
            public SettingCollectionInternal()
                : base(StringComparer.InvariantCulture, 7)
            {
            }

            protected override string GetKeyForItem(Setting item)
            {
                return item.Name;
            }
        }
    }
}
