using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a collection of view instances.
	/// </summary>
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ViewInstanceCollection : IEnumerable<ViewInstance>
	{
		/// <summary>
		/// Items are keyed by guid, which is the guid of the area item. There is no Load method, so
		/// items enter only through Add.
		/// </summary>
		ClientObjectWithGuidCollection<ViewInstance> _items;

		internal ViewInstanceCollection()
		{
			_items = new ClientObjectWithGuidCollection<ViewInstance>();
		}

		internal void Add(ViewInstance item)
		{
			_items.Add(item);
		}

		internal bool Contains(Guid guid)
		{
			return _items.Contains(guid);
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Gets the item at the given index.
		/// </summary>
		public ViewInstance this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Gets the item associated with given GUID.
		/// </summary>
		public ViewInstance this[Guid guid]
		{
			get { return _items[guid]; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<ViewInstance> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
