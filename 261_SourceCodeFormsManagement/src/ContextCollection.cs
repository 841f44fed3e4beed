namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    using SourceCode.Serialization;

    /// <summary>
    /// Holds the contexts of one call, in the order they were added.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ContextCollection : IEnumerable<Context>
    {
        private readonly List<Context> _items = new List<Context>();

        public int Count
        {
            get { return _items.Count; }
        }

        public Context this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(Context item)
        {
            ThrowHelper.CheckNull(nameof(item), item);
            _items.Add(item);
        }

        public void AddRange(IEnumerable<Context> items)
        {
            ThrowHelper.CheckNull(nameof(items), items);
            foreach (Context item in items)
                this.Add(item);
        }

        public void AddRange(ContextType contextType, IEnumerable<Guid> guids)
        {
            ThrowHelper.CheckNull(nameof(guids), guids);
            foreach (Guid guid in guids)
                _items.Add(new Context(contextType, guid));
        }

        /// <summary>
        /// A count, then each context, the layout Save writes; the collection is cleared first.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            _items.Clear();
            for (int i = ax.GetInt32(); i > 0; i--)
            {
                Context context = new Context();
                context.Load(ax);
                _items.Add(context);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            ax.AddInt32(_items.Count);
            foreach (Context context in _items)
                context.Save(ax);
        }

        public IEnumerator<Context> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
