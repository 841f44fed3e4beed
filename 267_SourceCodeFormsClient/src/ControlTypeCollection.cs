/*
 * A collection of control types that can be read by position, guid or name, and that only Load
 * fills. It is the value kept per platform in ControlType's static cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Client
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlTypeCollection : IEnumerable<ControlType>
    {
        /// <summary>
        /// ClientObjectCollection supplies the guid and name lookups used by the indexers and
        /// Contains.
        /// </summary>
        private ClientObjectCollection<ControlType> _items;

        internal ControlTypeCollection()
        {
            _items = new ClientObjectCollection<ControlType>();
        }

        public int Count { get { return _items.Count; } }
        public ControlType this[int index] { get { return _items[index]; } }
        public ControlType this[Guid guid] { get { return _items[guid]; } }
        public ControlType this[string name] { get { return _items[name]; } }

        public bool Contains(string name)
        {
            return _items.Contains(name);
        }

        public bool Contains(Guid guid)
        {
            return _items.Contains(guid);
        }

        public IEnumerator<ControlType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Replaces the contents with a count-prefixed list of ControlType records. Each record is
        /// read in order from the same archive by ControlType.Load.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                ControlType item = new ControlType();
                item.Load(ax);
                _items.Add(item);
            }
        }
    }
}
