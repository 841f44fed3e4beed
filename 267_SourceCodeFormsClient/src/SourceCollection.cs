/*
 * Holds the sources of one view, indexed by position or guid. It adds linear searches that match a
 * source by type and id, or by context type and context id. Load replaces the contents with a
 * count-prefixed list of Source records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Client
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class SourceCollection : IEnumerable<Source>
    {
        private View _view;
        private ClientObjectWithGuidCollection<Source> _items;

        private SourceCollection() { }

        internal SourceCollection(View view)
        {
            // The view is required because each Source created in Load needs it.
            if (view == null) throw new ArgumentNullException(SR.GetString("ErrorArgumentNull", "view"));
            _view = view;
            _items = new ClientObjectWithGuidCollection<Source>();
        }

        public int Count { get { return _items.Count; } }
        public Source this[int index] { get { return _items[index]; } }
        public Source this[Guid guid] { get { return _items[guid]; } }

        /// <summary>
        /// Returns the first match in stored order, or null. The id comparison is ordinal and
        /// ignores case, and a null id matches nothing.
        /// </summary>
        public Source GetBySource(ViewSourceType type, string id)
        {
            foreach (Source source in _items)
            {
                if (source.SourceType == type && source.SourceID.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return source;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares against ContextID, which falls back to SourceID. A source with no stored
        /// context id can therefore be found by its source id under the given context type.
        /// </summary>
        public Source GetByContext(ViewSourceContextType type, string id)
        {
            foreach (Source source in _items)
            {
                if (source.ContextType == type && source.ContextID.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return source;
                }
            }
            return null;
        }
        
        public IEnumerator<Source> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Clears first, then reads a count and that many Source records in order from the same
        /// archive.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                Source item = new Source(_view);
                item.Load(ax);
                _items.Add(item);
            }
        }
    }
}
