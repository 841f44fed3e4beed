/*
 * A serializable, ordered list of class ACEs whose contents can be written to and restored from an
 * ArchiveX. Save writes the item count followed by each item's fields. Load clears the list, reads
 * that count and rebuilds that many items, so the two methods must stay symmetric, and Load only
 * works on data that Save produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Authorization
{
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public class AuthorizationClassAceCollection : IEnumerable<IAuthorizationClassAce>
	{
		private List<IAuthorizationClassAce> _items = new List<IAuthorizationClassAce>();

		internal AuthorizationClassAceCollection()
		{
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public IAuthorizationClassAce this[int index]
		{
			get { return _items[index]; }
		}

		public void Add(IAuthorizationClassAce item)
		{
			_items.Add(item);
		}

		public IEnumerator<IAuthorizationClassAce> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
			{
				throw new ArgumentNullException("ax");
			}

			ax.AddInt32(_items.Count);

			// The cast requires every item to be an AuthorizationClassAce; any other
			// IAuthorizationClassAce added through Add makes this loop throw InvalidCastException.
			foreach (AuthorizationClassAce item in _items)
			{
				item.Save(ax);
			}
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
			{
				throw new ArgumentNullException("ax");
			}

			// Clearing first makes Load replace the contents rather than append to them; a stored
			// count of 0 leaves the list empty.
			_items.Clear();
			int count = ax.GetInt32();

			for (int i = 0; i < count; i++)
			{
				var item = new AuthorizationClassAce();
				item.Load(ax);
				_items.Add(item);
			}
		}
	}
}
