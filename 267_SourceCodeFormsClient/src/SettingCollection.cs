using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Collections;
using System.Collections.ObjectModel;
using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of setting
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class SettingCollection : IEnumerable<Setting>
    {
        #region KeyedCollection
        
        /// <summary>
        /// A keyed collection of settings for internal use in the setting collection.
        /// </summary>
        private class SettingCollectionInternal : KeyedCollection<String, Setting>
        {
            /// <summary>
            /// Initializes a new instance of the SettingCollection.SettingCollectionInternal class
            /// </summary>
            public SettingCollectionInternal() :
                base(StringComparer.InvariantCulture, 7)
            {
            }

            /// <summary>
            /// Return the setting name.
            /// </summary>
            protected override string GetKeyForItem(Setting item)
            {
                // The name is the key, so a setting's name must not change while it is in the
                // collection, and two settings with the same name cannot both be added.
                return item.Name;
            }
        }

        #endregion
        #region Declarations

        /// <summary>
        /// Created lazily; null means nothing has been read or requested yet, and the members below
        /// treat it as empty.
        /// </summary>
        private SettingCollectionInternal _items;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SettingCollection class.
        /// </summary>
        internal SettingCollection(SettingType type, Guid context)
        {
            // Type and context are the key the forms client uses to fetch and store this
            // collection's settings.
            SettingType = type;
            Context = context;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets a value indicating if the setting collection has been loaded.
        /// </summary>
        public bool Loaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the FQN of the user the settings belong to.
        /// </summary>
        internal string UserFQN
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the setting type for the setting collection.
        /// </summary>
        internal SettingType SettingType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the setting context for the setting collection.
        /// </summary>
        internal Guid Context
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a specific setting from the collection by index.
        /// </summary>
        public Setting this[int index]
        {
            get
            {
                if (_items == null)
                    return null;
                // Out-of-range indexes throw from the keyed collection; only the never-created
                // case returns null.
                return _items[index];
            }
        }

        /// <summary>
        /// Gets a specific setting from the collection by name. If no settings if found, a new is created(not persisted).
        /// </summary>
        public Setting this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                // The name indexer never returns null for a non-null name: unknown names yield a
                // new setting that is added here but is stored only if a later Save writes it.
                if (_items == null)
                    _items = new SettingCollectionInternal();

                if (_items.Contains(name))
                    return _items[name];

                // The new setting is owned by this collection and takes the place of any later
                // lookup by the same name.
                var setting = new Setting(this, name);
                _items.Add(setting);
                return setting;
            }
        }

        /// <summary>
        /// Gets the number of setting items.
        /// </summary>
        public int Count
        {
            get
            {
                if (_items == null)
                    return 0;
                return _items.Count;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Loads user settings for this collection from a specific client.
        /// </summary>
        /// <param name="client">Client</param>
        public void Load(FormsClient client)
        {
            // The client may return this same instance, for example when it hands back an already
            // loaded collection; copying from it would clear the source first, so the copy is
            // skipped in that case.
            SettingCollection settings = client.GetUserSettings(SettingType, Context);

            if (this != settings)
            {
                // Previous entries are dropped, not merged, so any unsaved local changes are lost
                // on reload.
                if (_items != null)
                    _items.Clear();
                else _items = new SettingCollectionInternal();

                // Each setting is copied with this collection as its owner rather than shared with
                // the client's collection.
                foreach (Setting setting in settings)
                    _items.Add(new Setting(this, setting.Name) { Value = setting.Value });
            }
            // The user is taken from the returned collection even when no copy happened.
            UserFQN = settings.UserFQN;
            Loaded = true;
        }

        /// <summary>
        /// Stores user settings for this collection by using a specific client.
        /// </summary>
        /// <param name="client">Client</param>
        public void Save(FormsClient client)
        {
            // Only modified settings are sent, one call each; an unchanged collection makes no
            // client calls.
            foreach (var setting in this)
            {
                if (setting.Modified)
                    client.SetUserSetting(SettingType, Context, setting.Name, setting.Value);
            }
        }

        #endregion
        #region Internal Medhods

        /// <summary>
        /// Load user settings for the setting collection owner from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Reloading replaces all settings held before.
            if (_items == null)
                _items = new SettingCollectionInternal();
            else _items.Clear();

            // The read order must match the writer: user, type, context, count, then each setting.
            UserFQN = ax.GetString();
            SettingType = (SettingType)ax.GetInt32();
            Context = ax.GetGuid();
            int count = ax.GetInt32();
            // A zero or negative count leaves the collection empty but still marks it loaded.
            while (count-- > 0)
            {
                Setting setting = new Setting(this);
                setting.Load(ax);
                _items.Add(setting);
            }

            Loaded = true;
        }

        /// <summary>
        /// Stores user settings for the setting collection owner to a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Save(ArchiveX ax)
        {
            // Only the count and the settings are written, not the user, type or context that the
            // stream Load reads first, so this output is not the same layout Load expects.
            ax.AddInt32(Count);
            foreach (Setting setting in this)
                setting.Save(ax);
        }

        #endregion
        #region IEnumerable<Setting> implementation

        /// <summary>
        /// Returns a strong-typed Setting.
        /// </summary>
        public IEnumerator<Setting> GetEnumerator()
        {
            // Enumerating creates the inner collection, so Save and enumeration work on a
            // never-loaded instance.
            if (_items == null)
                _items = new SettingCollectionInternal();
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns a Setting.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
