/*
 * Holds a one-to-one mapping from Guid to Guid behind the IDictionary interface by forwarding
 * every member to a private Dictionary. It also carries a separate internal set of Guids named
 * Merged, which none of the forwarded members read or change.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Design.Merging
{
    public class MergeContext : IDictionary<Guid, Guid>
    {
        #region Implementation of ICollection<KeyValuePair<Guid,Guid>>

        public void Add(KeyValuePair<Guid, Guid> item)
        {
            _context.Add(item);
        }

        public void Clear()
        {
            _context.Clear();
        }

        public bool Contains(KeyValuePair<Guid, Guid> item)
        {
            return _context.Contains(item);
        }

        public void CopyTo(KeyValuePair<Guid, Guid>[] array, int arrayIndex)
        {
            _context.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<Guid, Guid> item)
        {
            return _context.Remove(item);
        }

        public int Count => _context.Count;

        /// <summary>
        /// Reads IsReadOnly from the inner Dictionary through ICollection, which reports false.
        /// </summary>
        public bool IsReadOnly => _context.IsReadOnly;

        #endregion

        #region Implementation of IEnumerable<KeyValuePair<Guid,Guid>>

        public IEnumerator<KeyValuePair<Guid, Guid>> GetEnumerator()
        {
            return _context.GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Non-generic enumeration hands back the same enumerator as the generic GetEnumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Implementation of IDictionary<Guid,Guid>

        public bool ContainsKey(Guid key)
        {
            return _context.ContainsKey(key);
        }

        public void Add(Guid key, Guid value)
        {
            // Throws ArgumentException if the key already exists; the indexer setter overwrites
            // instead.
            _context.Add(key, value);
        }

        public bool Remove(Guid key)
        {
            return _context.Remove(key);
        }

        public bool TryGetValue(Guid key, out Guid value)
        {
            return _context.TryGetValue(key, out value);
        }

        public Guid this[Guid key]
        {
            // Throws KeyNotFoundException for a missing key; TryGetValue avoids that.
            get => _context[key];
            set => _context[key] = value;
        }

        public ICollection<Guid> Keys => _context.Keys;

        public ICollection<Guid> Values => _context.Values;

        #endregion

        private readonly IDictionary<Guid, Guid> _context = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Lives apart from _context, so Clear leaves it untouched and Count and enumeration ignore
        /// it.
        /// </summary>
        internal HashSet<Guid> Merged = new HashSet<Guid>();
    }
}
