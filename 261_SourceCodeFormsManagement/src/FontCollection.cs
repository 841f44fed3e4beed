namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of <see cref="Font"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class FontCollection : IEnumerable<Font>
    {
        /// <summary>
        /// The explorer may be null, as Font.Read shows for fonts read from the database.
        /// </summary>
        internal FontCollection(FontExplorer explorer)
        {
            this.Explorer = explorer;
            this.Items = new InnerCollection();
        }

        private InnerCollection Items { get; set; }

        internal FontExplorer Explorer { get; set; }

        /// <summary>
        /// Gets the number of fonts in the current collection.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Returns the font at the specified zero-based index.
        /// </summary>
        /// <param name="index">The index of the font to return.</param>
        /// <returns>The <see cref="Font"/> at the specified index, or Null if it could not be found.</returns>
        public Font this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Returns the font with the specified name.
        /// </summary>
        /// <param name="name">The name of the font to return.</param>
        /// <returns>The <see cref="Font"/> with the specified name.</returns>
        public Font this[string name]
        {
            // Lookup uses the default string comparer, so it is case-sensitive, and a name that is
            // not present throws KeyNotFoundException.
            get { return this.Items[name]; }
        }

        internal void Add(Font item)
        {
            ThrowHelper.CheckNull("item", item);

            // A second font with a name already present throws ArgumentException.
            this.Items.Add(item);
        }

        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        internal void Remove(string name)
        {
            this.Items.Remove(name);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="Font"/> items.
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the form items.</returns>
        public IEnumerator<Font> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Replaces the current contents. The format is an Int32 count followed by that many font
        /// records.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                Font item = new Font();
                item.Load(ax);
                this.Items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The count must come first to match Load.
            ax.AddInt32(this.Count);
            foreach (Font item in this)
            {
                item.Save(ax);
            }
        }
        /// <summary>
        /// A font whose Name is null is still stored and can be reached by index, but it can never
        /// be found by name.
        /// </summary>
        public class InnerCollection : KeyedCollection<string, Font>
        {
            protected override string GetKeyForItem(Font item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Name;
            }
        }
    }
}
