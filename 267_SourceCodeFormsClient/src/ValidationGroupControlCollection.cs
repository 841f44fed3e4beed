/*
 * Holds the controls of one validation group, indexed by position or guid. Load replaces the
 * contents with a count-prefixed list of records, creating each item with the owning group.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace SourceCode.Forms.Client
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ValidationGroupControlCollection : IEnumerable<ValidationGroupControl>
    {
        private ValidationGroup _validationGroup;
        private ClientObjectWithGuidCollection<ValidationGroupControl> _items;

        private ValidationGroupControlCollection() { }

        /// <summary>
        /// The eventObject parameter is stored as the owning validation group and passed to each
        /// item that Load creates.
        /// </summary>
        internal ValidationGroupControlCollection(ValidationGroup eventObject)
        {
            _validationGroup = eventObject;
            _items = new ClientObjectWithGuidCollection<ValidationGroupControl>();
        }

        public int Count { get { return _items.Count; } }
        public ValidationGroupControl this[int index] { get { return _items[index]; } }
        public ValidationGroupControl this[Guid guid] { get { return _items[guid]; } }

        public IEnumerator<ValidationGroupControl> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            // Clearing first makes a reload replace the items rather than append to them.
            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                // Each item gets the group before its Load reads its record from the shared
                // archive.
                ValidationGroupControl item = new ValidationGroupControl(_validationGroup);
                item.Load(ax);
                _items.Add(item);
            }
        }
    }
}
