/*
 * Wraps a private Dictionary<Guid, Guid> and forwards every IDictionary and ICollection member to
 * it unchanged, so lookups, enumeration and counting behave as for a plain dictionary. It also
 * carries a separate internal set of Guids, Merged, which none of the dictionary members read or
 * change.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Design.Merging
{
	public class MergeContext : IDictionary<Guid, Guid>
	{
		/// <summary>
		/// Backing store for all dictionary members; readonly, so the instance behind the wrapper
		/// never changes.
		/// </summary>
		private readonly IDictionary<Guid, Guid> _context = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Kept apart from _context: Count, Contains and enumeration ignore it.
		/// </summary>
		internal HashSet<Guid> Merged = new HashSet<Guid>();

		#region IDictionary Members
		#region ICollection<KeyValuePair<Guid,Guid>> Members

		public void Add(KeyValuePair<Guid, Guid> item)
		{
			_context.Add(item);
		}

		/// <summary>
		/// Empties only the Guid-to-Guid pairs; the Merged set keeps its entries.
		/// </summary>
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

		public int Count
		{
			get { return _context.Count; }
		}

		public bool IsReadOnly
		{
			// The backing store is a Dictionary, so this reports false and the mutating members
			// work.
			get { return _context.IsReadOnly; }
		}

		#endregion

		#region IEnumerable<KeyValuePair<Guid,Guid>> Members

		public IEnumerator<KeyValuePair<Guid, Guid>> GetEnumerator()
		{
			return _context.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDictionary<Guid,Guid> Members

		public bool ContainsKey(Guid key)
		{
			return _context.ContainsKey(key);
		}

		/// <summary>
		/// Throws on a key already present, while the indexer setter overwrites it instead.
		/// </summary>
		public void Add(Guid key, Guid value)
		{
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
			// A missing key throws here; TryGetValue is the non-throwing lookup.
			get { return _context[key]; }
			set { _context[key] = value; }
		}

		public ICollection<Guid> Keys
		{
			get { return _context.Keys; }
		}

		public ICollection<Guid> Values
		{
			get { return _context.Values; }
		}

		#endregion
		#endregion
	}
}
