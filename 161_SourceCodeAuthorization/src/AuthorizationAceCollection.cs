/*
 * Ordered list of ACEs that only this assembly can create, since the constructor is internal. Add,
 * the indexer, Count and enumeration all forward to a private List, so items keep their insertion
 * order and neither nulls nor duplicates are filtered out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;

namespace SourceCode.Authorization
{
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public class AuthorizationAceCollection : IEnumerable<IAuthorizationAce>
	{
		private List<IAuthorizationAce> _items = new List<IAuthorizationAce>();

		internal AuthorizationAceCollection()
		{
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public IAuthorizationAce this[int index]
		{
			get { return _items[index]; }
		}

		public void Add(IAuthorizationAce item)
		{
			_items.Add(item);
		}

		public IEnumerator<IAuthorizationAce> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
