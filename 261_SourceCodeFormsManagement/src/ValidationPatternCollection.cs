namespace SourceCode.Forms.Management
{
    using System;
    using SourceCode.Serialization;

    [System.Diagnostics.DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class ValidationPatternCollection : System.Collections.Generic.IEnumerable<ValidationPattern>
    {
        /// <summary>
        /// The explorer reference gives the collection its owner; it may be null, as when Read
        /// builds a standalone collection.
        /// </summary>
        internal ValidationPatternCollection(ValidationPatternExplorer explorer)
        {
            Explorer = explorer;
            Items = new InnerCollection();
        }
        internal ValidationPatternExplorer Explorer { get; set; }
        private InnerCollection Items { get; set; }

        /// <summary>
        /// Gets the number of item contained in the collection.
        /// </summary>
        public int Count { get { return Items.Count; } }

        /// <summary>
        /// Returns an item from the collection located at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to retrieve.</param>
        /// <returns>The <see cref="ValidationPattern"/> instance found at the specified index.</returns>
        public ValidationPattern this[Int32 index] { get { return Items[index]; } }
        /// <summary>
        /// Gets a <see cref="ValidationPattern"/> instance from the collection with the specified instance identifier.
        /// </summary>
        /// <param name="guid">The identifier to match. Value should not be null.</param>
        /// <returns>
        /// The <see cref="ValidationPattern"/> instance with the specified instance, <c>null</c> otherwise.
        /// </returns>
        /// <exception cref="ArgumentNullException">The specified guid is empty.</exception>
        public ValidationPattern this[Guid guid] { get { return Items[guid]; } }
        /// <summary>
        /// Gets a <see cref="ValidationPattern"/> instance from the collection with the specified name.
        /// </summary>
        /// <param name="name">The name to match. Value should not be null.</param>
        /// <returns>
        /// The <see cref="ValidationPattern"/> instance with the specified name, <c>null</c> otherwise.
        /// </returns>
        /// <exception cref="ArgumentNullException">The specified name is null or empty.</exception>
        public ValidationPattern this[String name] { get { return Items[name]; } }

        /// <summary>
        /// Items are keyed both by Guid and by Name, so adding an item whose identifier or name is
        /// already present is rejected by the inner keyed collection.
        /// </summary>
        internal void Add(ValidationPattern item)
        {
            ThrowHelper.CheckNull("item", item);

            Items.Add(item);
        }
        /// <summary>
        /// Determines whether this collection contains an instance with the specified value.
        /// </summary>
        /// <param name="name">The item to look for. Value should not be null.</param>
        /// <returns>
        /// true if item is found in the collection; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">The specified name is null or empty.</exception>
        public bool Contains(string name) { return Items.Contains(name); }
        internal void Remove(string name) { Items.Remove(name); }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="ValidationPatternCollection"/>.
        /// </summary>
        /// <returns>A <see cref="System.Collections.Generic.IEnumerator`1"/> for the <see cref="ValidationPatternCollection"/>.</returns>
        public System.Collections.Generic.IEnumerator<ValidationPattern> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Clears first so a load replaces rather than appends; entries follow their count in the
        /// same order Save wrote them.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Items.Clear();
            var count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                var item = new ValidationPattern();
                item.Load(ax);
                Items.Add(item);
            }
        }

        /// <summary>
        /// Writes the count before the items, which Load relies on to know how many to read.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(Count);
            foreach (ValidationPattern validationPattern in this)
            {
                validationPattern.Save(ax);
            }
        }

        /// <summary>
        /// Primary key is the identifier and secondary key is the name; both are taken from the
        /// item when it is added.
        /// </summary>
        internal class InnerCollection : DualKeyedCollection<Guid, string, ValidationPattern>
        {
            protected override Guid GetPrimaryKeyForItem(ValidationPattern item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Guid;
            }
            protected override string GetSecondaryKeyForItem(ValidationPattern item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }
    }
}
