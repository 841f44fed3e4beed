namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    using SourceCode.Forms.Management.Filters;
    using SourceCode.Serialization;

    /// <summary>
    /// A collection of forms.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FormInfoCollection : IEnumerable<FormInfo>, IStateContainerCollection
    {
        #region Construction

        /// <summary>
        /// The explorer supplies the manager for forms created by Load, so it must be set before
        /// Load is called.
        /// </summary>
        internal FormInfoCollection(FormExplorer explorer)
        {
            Explorer = explorer;

            Items = new InnerCollection();
        }

        #endregion Construction

        #region Properties (Public)

        /// <summary>
        /// Gets the amount of items within the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <returns>The element at the specified index.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <i>index</i> is less than 0.
        /// -or-
        /// <i>index</i> is equal to or greater than <see cref="Count"/>.
        /// </exception>
        public FormInfo this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        /// <summary>
        /// Gets the element with the specified guid from the collection.
        /// </summary>
        /// <param name="key">The guid of the item to get.</param>
        /// <returns>
        /// The <see cref="object"/> with the specified key. If <i>key</i> is not found, a null reference is returned.
        /// </returns>
        public FormInfo this[Guid key]
        {
            get
            {
                return Items[key];
            }
        }

        /// <summary>
        /// Gets the element with the specified name from the collection.
        /// </summary>
        /// <param name="key">The name of the item to get.</param>
        /// <returns>
        /// The <see cref="object"/> with the specified key. If <i>key</i> is not found, a null reference is returned.
        /// </returns>
        public FormInfo this[string key]
        {
            get
            {
                return Items[key];
            }
        }

        #endregion Properties (Public)

        #region Properties (Private)

        private InnerCollection Items
        {
            get;
            set;
        }

        internal FormExplorer Explorer
        {
            get;
            set;
        }

        #endregion Properties (Private)

        #region Methods

        /// <summary>
        /// The underlying keyed collection indexes each item by guid and by name.
        /// </summary>
        internal void Add(FormInfo item)
        {
            ThrowHelper.CheckNull("item", item);

            Items.Add(item);
        }

        internal void AddRange(List<FormInfo> items)
        {
            ThrowHelper.CheckNull("items", items);

            Items.AddRange(items);
        }

        /// <summary>
        /// Determines whether the collection contains an element with the specified guid.
        /// </summary>
        /// <param name="guid">The guid of the item to locate in the collection. The value can be a null reference.</param>
        /// <returns>
        ///   <b>true</b> if the collection contains an element with the specified guid; otherwise <b>false</b>.
        /// </returns>
        public bool Contains(Guid guid)
        {
            return Items.Contains(guid);
        }
        
        /// <summary>
        /// Determines whether the collection contains an element with the specified name.
        /// </summary>
        /// <param name="name">The name of the item to locate in the collection. The value can be a null reference.</param>
        /// <returns>
        ///   <b>true</b> if the collection contains an element with the specified name; otherwise <b>false</b>.
        /// </returns>
        public bool Contains(string name)
        {
            return Items.Contains(name);
        }

        internal void Remove(Guid guid)
        {
            Items.Remove(guid);
        }

        internal void Remove(string name)
        {
            Items.Remove(name);
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Items.Clear();

            int count = ax.GetInt32();

            for (int i = 0; i < count; i++)
            {
                // Throws if no explorer was supplied, since the manager is taken from it.
                FormInfo item = new FormInfo(Explorer.Manager);
                item.Load(ax);

                Items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The count prefix tells Load how many forms to read back.
            ax.AddInt32(Items.Count);

            foreach (FormInfo item in Items)
            {
                item.Save(ax);
            }
        }

        IEnumerator<FormInfo> IEnumerable<FormInfo>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IStateContainer IStateContainerCollection.this[Guid guid]
        {
            get
            {
                return this[guid];
            }
        }

        #endregion Methods

        private class InnerCollection : DualKeyedCollection<Guid, string, FormInfo>
        {
            /// <summary>
            /// Names are matched ignoring case with ordinal rules; guids use default equality.
            /// </summary>
            public InnerCollection()
                : base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase)
            {
            }

            protected override Guid GetPrimaryKeyForItem(FormInfo item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Guid;
            }

            protected override string GetSecondaryKeyForItem(FormInfo item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Name;
            }
        }
    }
}
