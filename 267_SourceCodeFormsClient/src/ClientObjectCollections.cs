/*
 * Two list-backed collections keep items in insertion order and add a dictionary index, keyed by
 * Guid in one and by name in the other, once the count reaches a threshold. Until then every keyed
 * lookup, Contains and Remove scans the list; afterwards they go through the dictionary, so Add,
 * Remove and Clear update both stores together. Positional indexing, enumeration and CopyTo read
 * only the list. In the name collection only the first item with a given non-empty name is
 * indexed, and null or empty names are never indexed.
 */
namespace SourceCode.Forms.Client
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Diagnostics;

	[DebuggerTypeProxy(typeof(ClientObjectWithGuidCollectionDebuggerProxy<>))]
	[DebuggerDisplay("Count = {Count}")]
	internal class ClientObjectWithGuidCollection<T> : ICollection<T> where T : IClientObjectWithGuid
	{
		private List<T> _items;
		/// <summary>
		/// Stays null until Add brings the count to _threshold; once created it is never set back
		/// to null, not even by Clear.
		/// </summary>
		private Dictionary<Guid, T> _guidLookup;
		private int _threshold;

		#region Constructors

		internal ClientObjectWithGuidCollection()
		{
			_threshold = 10;
			_items = new List<T>();
		}

		internal ClientObjectWithGuidCollection(IEnumerable<T> list)
		{
			_items = new List<T>(list);
		}

		#endregion

		#region ICollection<T> Members

		public T this[int index]
		{
			get { return _items[index]; }
		}

		public T this[Guid guid]
		{
			get
			{
				// Both paths return default(T) for a Guid that is not present rather than
				// throwing.
				if (_guidLookup != null)
				{
					T result = default(T);
					_guidLookup.TryGetValue(guid, out result);
					return result;
				}
				int index = GetItemIndex(guid);
				if (index != -1) return _items[index];
				return default(T);
			}
		}

		public void Add(T item)
		{
			if (item == null) throw new ArgumentNullException("item");
			_items.Add(item);
			if (_guidLookup != null) _guidLookup.Add(item.Guid, item);
			// The item just added is already in the list, so building the index here covers it
			// too: with a threshold of 10, the tenth Add indexes all ten items, and each later Add
			// updates the index through the branch above.
			if (_items.Count >= _threshold && _guidLookup == null)
			{
				_guidLookup = new Dictionary<Guid, T>(_items.Capacity);
				foreach (T outObj in _items) { _guidLookup.Add(outObj.Guid, outObj); }
			}
		}

		public void AddRange(IEnumerable<T> items)
		{
			if (items == null) throw new ArgumentNullException("items");
			foreach (T outObj in items) { Add(outObj); }
		}

		public void Clear()
		{
			_items.Clear();
			// The emptied index is kept, so after Clear the collection goes on using dictionary
			// lookups and maintaining the index on each Add.
			if (_guidLookup != null) _guidLookup.Clear();
		}

		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public bool Contains(Guid guid)
		{
			if (_guidLookup != null) return _guidLookup.ContainsKey(guid);
			return GetItemIndex(guid) != -1;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool Remove(T item)
		{
			if (_guidLookup != null) _guidLookup.Remove(item.Guid);
			return _items.Remove(item);
		}

		public bool Remove(Guid guid)
		{
			T outObj = default(T);
			if (_guidLookup != null)
			{
				if (!_guidLookup.TryGetValue(guid, out outObj)) return false;
			}
			else
			{
				int index = GetItemIndex(guid);
				if (index == -1) return false;
				outObj = _items[index];
			}
			// Delegates to Remove(T) so that the list and the index are updated in one place.
			return this.Remove(outObj);
		}

		/// <summary>
		/// Linear scan that returns the first position whose Guid matches, or -1.
		/// </summary>
		private int GetItemIndex(Guid guid)
		{
			int count = _items.Count;
			for (int i = 0; i < count; i++)
			{
				if (_items[i].Guid.Equals(guid)) return i;
			}
			return -1;
		}

		#endregion

		#region ICollection<T> Members

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		void ICollection<T>.CopyTo(T[] array, int index)
		{
			_items.CopyTo(array, index);
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}

	[DebuggerTypeProxy(typeof(ClientObjectWithNameCollectionDebuggerProxy<>))]
	[DebuggerDisplay("Count = {Count}")]
	internal class ClientObjectWithNameCollection<T> : ICollection<T> where T : IClientObjectWithName
	{
		private List<T> _items;
		/// <summary>
		/// Its comparer matches _stringComparison, so dictionary lookups and the linear scan agree
		/// on which names are equal.
		/// </summary>
		private Dictionary<string, T> _nameLookup;
		private int _threshold;
		private StringComparison _stringComparison;

		#region Constructors

		internal ClientObjectWithNameCollection()
		{
			_stringComparison = StringComparison.OrdinalIgnoreCase;
			_threshold = 10;
			_items = new List<T>();
		}

		internal ClientObjectWithNameCollection(IEnumerable<T> list)
		{
			_items = new List<T>(list);
		}

		#endregion

		#region ICollection<T> Members

		public T this[int index]
		{
			get { return _items[index]; }
		}

		public T this[string name]
		{
			get
			{
				if (_nameLookup != null && !String.IsNullOrEmpty(name))
				{
					T result = default(T);
					// Once the dictionary exists, a non-empty name is looked up with the
					// dictionary's comparer, which follows _stringComparison.
					_nameLookup.TryGetValue(name, out result);
					return result;
				}
				int index = GetItemIndex(name);
				if (index != -1) return _items[index];
				return default(T);
			}
		}

		public void Add(T item)
		{
			if (item == null) throw new ArgumentNullException("item");
			_items.Add(item);
			// A name already in the index keeps pointing at its earlier item, and an empty name
			// stays out of the index; both still go into the list.
			if (_nameLookup != null && !String.IsNullOrEmpty(item.Name) && !_nameLookup.ContainsKey(item.Name)) _nameLookup.Add(item.Name, item);
			if (_items.Count >= _threshold && _nameLookup == null)
			{
				// OrdinalIgnoreCase maps to StringComparer.OrdinalIgnoreCase, and any other
				// _stringComparison value maps to the case-sensitive
				// StringComparer.CurrentCulture.
				_nameLookup = new Dictionary<string, T>(_items.Capacity, _stringComparison == StringComparison.OrdinalIgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.CurrentCulture);
				foreach (T outObj in _items) { if (!String.IsNullOrEmpty(outObj.Name) && !_nameLookup.ContainsKey(outObj.Name)) _nameLookup.Add(outObj.Name, outObj); }
			}
		}

		public void AddRange(IEnumerable<T> items)
		{
			if (items == null) throw new ArgumentNullException("items");
			foreach (T outObj in items) { Add(outObj); }
		}

		public void Clear()
		{
			_items.Clear();
			if (_nameLookup != null) _nameLookup.Clear();
		}

		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public bool Contains(string name)
		{
			if (_nameLookup != null && !String.IsNullOrEmpty(name)) return _nameLookup.ContainsKey(name);
			return GetItemIndex(name) != -1;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool Remove(T item)
		{
			bool removed = _items.Remove(item);
			// If this name was indexed, the entry is rebuilt from the first remaining list item
			// with the same name, so the index keeps pointing at the earliest match. With
			// case-insensitive names, if A "x" and then B "X" are added, the index maps "x" to A;
			// removing A drops that entry, the scan finds B, and B is re-added.
			if (_nameLookup != null && !String.IsNullOrEmpty(item.Name) && _nameLookup.Remove(item.Name))
			{
				int index = GetItemIndex(item.Name);
				if (index != -1) _nameLookup.Add(item.Name, _items[index]);
			}
			return removed;
		}

		public bool Remove(string name)
		{
			T outObj = default(T);
			if (_nameLookup != null && !String.IsNullOrEmpty(name))
			{
				if (!_nameLookup.TryGetValue(name, out outObj)) return false;
			}
			else
			{
				int index = GetItemIndex(name);
				if (index == -1) return false;
				outObj = _items[index];
			}
			return this.Remove(outObj);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison")]
		private int GetItemIndex(string name)
		{
			int count = _items.Count;
			// A null or empty name matches the first item whose own name is null or empty; keyed
			// lookups find such items only this way, because they are never indexed.
			if (String.IsNullOrEmpty(name))
			{
				for (int i = 0; i < count; i++)
				{
					if (String.IsNullOrEmpty(_items[i].Name)) return i;
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					if (String.IsNullOrEmpty(_items[i].Name)) continue;
					if (name.Equals(_items[i].Name, _stringComparison)) return i;
				}
			}
			return -1;
		}

		#endregion

		#region ICollection<T> Members

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		void ICollection<T>.CopyTo(T[] array, int index)
		{
			_items.CopyTo(array, index);
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
