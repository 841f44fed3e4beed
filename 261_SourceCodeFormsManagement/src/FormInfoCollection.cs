using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Represents a collection of <see cref="FormInfo"/> objects.
    /// </summary>
    [DebuggerDisplayAttribute("Count = {Count}")]
    [DebuggerTypeProxyAttribute(typeof(EnumerableDebuggerProxy))]
    public sealed class FormInfoCollection : IEnumerable<FormInfo>, IStateContainerCollection
    {
        #region Construction

        /// <summary>
        /// Load reads the manager through Explorer, so a collection that will be loaded needs a
        /// non-null explorer.
        /// </summary>
        internal FormInfoCollection(FormExplorer explorer)
        {
            this.Explorer = explorer;
            this.Items = new InnerCollection();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of forms in the <see cref="FormInfoCollection"/>.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Gets the <see cref="FormInfo"/> at the given index.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation not required")]
        public FormInfo this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Gets the form with the given guid.
        /// </summary>
        /// <param name="key"><see cref="Guid"/> of <see cref="FormInfo"/> to get.</param>
        /// <returns>The <see cref="FormInfo"/> with the given key.</returns>
        public FormInfo this[Guid key]
        {
            get { return this.Items[key]; }
        }

        /// <summary>
        /// Gets the form with the given name.
        /// </summary>
        /// <param name="key">Case-insensitive name of <see cref="FormInfo"/> to get.</param>
        /// <returns>The <see cref="FormInfo"/> with the given key.</returns>
        public FormInfo this[string key]
        {
            // Names are matched with StringComparer.OrdinalIgnoreCase, as set in InnerCollection.
            get { return this.Items[key]; }
        }

        #endregion

        #region Internal Properties

        internal FormExplorer Explorer { get; set; }

        #endregion

        #region Private Properties

        private InnerCollection Items { get; set; }

        #endregion

        #region Internal Methods

        internal void Add(FormInfo item)
        {
            ThrowHelper.CheckNull("item", item);
            this.Items.Add(item);
        }

        internal void AddRange(List<FormInfo> items)
        {
            ThrowHelper.CheckNull("items", items);
            this.Items.AddRange(items);
        }

        /// <summary>
        /// Checks whether the collection contains a form with the given guid.
        /// </summary>
        /// <param name="guid"><see cref="Guid"/> of the <see cref="FormInfo"/> to check for.</param>
        /// <returns>True if the given <see cref="Guid"/> exists in the collection, otherwise false.</returns>
        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        /// <summary>
        /// Checks whether the collection contains a form with the given name.
        /// </summary>
        /// <param name="name">Case-insensitive name of the <see cref="FormInfo"/> to check for.</param>
        /// <returns>True if the given name exists in the collection, otherwise false.</returns>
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
        /// Clears the existing items before reading, unlike GroupCollection.Load, which appends. A
        /// count of zero or less leaves the collection empty.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            this.Items.Clear();
            for (int i = ax.GetInt32(); i-- > 0; )
            {
                // Each form gets the explorer's manager, so its States and Theme can load lazily
                // after the archive is read.
                FormInfo form = new FormInfo(this.Explorer.Manager);
                form.Load(ax);
                this.Items.Add(form);
            }
        }

        /// <summary>
        /// Writes the count and then each full form, in the layout FormInfo.Load expects.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            ax.AddInt32(this.Items.Count);
            foreach (FormInfo form in this.Items)
            {
                form.Save(ax);
            }
        }

        #endregion

        #region IEnumerable<FormInfo> Members

		IEnumerator<FormInfo> IEnumerable<FormInfo>.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

        #endregion

        #region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

        #endregion

        #region IStateContainerCollection Members

        IStateContainer IStateContainerCollection.this[Guid guid]
        {
            get { return this[guid]; }
        }

        #endregion

        #region Private Class

        /// <summary>
        /// Items are keyed by Guid (default comparison) and by Name ignoring case, so "Order" and
        /// "ORDER" are the same secondary key.
        /// </summary>
        private class InnerCollection : DualKeyedCollection<Guid, string, FormInfo>
        {
            public InnerCollection() : base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase) { }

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

        #endregion
    }
}
