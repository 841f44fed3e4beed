using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a collection of views.
	/// </summary>
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ViewCollection : IEnumerable<View>
	{
		ClientObjectCollection<View> _items;

		internal ViewCollection()
		{
			_items = new ClientObjectCollection<View>();
		}

		internal void Add(View item)
		{
			_items.Add(item);
		}

		internal void AddRange(IEnumerable<View> items)
		{
			if (items == null)
				return;

			foreach (var x in items)
			{
				_items.Add(x);
			}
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
		public View this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Gets the item associated with given GUID.
		/// </summary>
		public View this[Guid guid]
		{
			get { return _items[guid]; }
		}

		/// <summary>
		/// Gets the item associated with given name.
		/// </summary>
		public View this[string name]
		{
			get { return _items[name]; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<View> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Existing items are cleared first. Each view receives the platform and is read in
		/// sequence, so one malformed view breaks the rest of the stream.
		/// </summary>
		internal void Load(ArchiveX ax, string platform)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_items.Clear();
			int count = ax.GetInt32();

			for (int i = 0; i < count; i++)
			{
				var view = new View(platform);
				view.Load(ax);
				_items.Add(view);
			}
		}
	}
}
