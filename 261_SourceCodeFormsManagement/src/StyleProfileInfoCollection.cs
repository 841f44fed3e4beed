namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of <see cref="StyleProfileInfo"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class StyleProfileInfoCollection : IEnumerable<StyleProfileInfo>
    {
        /// <summary>
        /// Load reads Explorer.Manager, so Explorer must be set before Load is called.
        /// </summary>
        internal StyleProfileInfoCollection(StyleProfileExplorer explorer)
        {
            this.Explorer = explorer;
            this.Items = new InnerCollection();
        }

        internal StyleProfileExplorer Explorer { get; set; }

        private InnerCollection Items { get; set; }

        /// <summary>
        /// Gets the number of style profile items in the current collection.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Returns the style profile item at the specified zero-based index.
        /// </summary>
        /// <param name="index">The index of the style profile to return.</param>
        /// <returns>The <see cref="StyleProfileInfo"/> at the specified index, or Null if it could not be found.</returns>
        public StyleProfileInfo this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Returns the style profile item with the specified GUID.
        /// </summary>
        /// <param name="key">The GUID of the style profile to return.</param>
        /// <returns>The <see cref="StyleProfileInfo"/> with the specified GUID.</returns>
        public StyleProfileInfo this[Guid key]
        {
            get { return this.Items[key]; }
        }

        /// <summary>
        /// Returns the style profile item with the specific name.
        /// </summary>
        /// <param name="key">The name of the style profile to return.</param>
        /// <returns>The <see cref="StyleProfileInfo"/> with the specified name.</returns>
        public StyleProfileInfo this[string key]
        {
            // Names are compared with OrdinalIgnoreCase, so "Default" and "DEFAULT" find the same
            // profile.
            get { return this.Items[key]; }
        }

        internal void Add(StyleProfileInfo item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        internal void AddRange(List<StyleProfileInfo> items)
        {
            ThrowHelper.CheckNull("items", items);

            this.Items.AddRange(items);
        }

        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        internal void Remove(Guid guid)
        {
            this.Items.Remove(guid);
        }

        internal void Remove(string name)
        {
            this.Items.Remove(name);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="StyleProfileInfo"/> items.
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the style profile items.</returns>
        IEnumerator<StyleProfileInfo> IEnumerable<StyleProfileInfo>.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Replaces the current contents. The format is an Int32 count followed by that many
        /// profile records.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                // Throws NullReferenceException when Explorer is null.
                StyleProfileInfo item = new StyleProfileInfo(this.Explorer.Manager);
                item.Load(ax);
                this.Items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The count must come first to match Load.
            ax.AddInt32(this.Items.Count);
            foreach (StyleProfileInfo item in this.Items)
            {
                item.Save(ax);
            }
        }

        #region Private Classes

        private class InnerCollection : DualKeyedCollection<Guid, string, StyleProfileInfo>
        {
            /// <summary>
            /// GUIDs use default equality. Names ignore case, so two profiles whose names differ
            /// only in case share a key.
            /// </summary>
            public InnerCollection()
                : base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase)
            {
            }

            protected override Guid GetPrimaryKeyForItem(StyleProfileInfo item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Guid;
            }

            protected override string GetSecondaryKeyForItem(StyleProfileInfo item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }
        #endregion
    }
}
