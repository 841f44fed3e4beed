using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a collection of validation patterns.
	/// </summary>
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ValidationPatternCollection : IEnumerable<ValidationPattern>
	{
		ClientObjectCollection<ValidationPattern> _items;

		internal ValidationPatternCollection()
		{
			_items = new ClientObjectCollection<ValidationPattern>();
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
		public ValidationPattern this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Gets the item associated with given GUID.
		/// </summary>
		public ValidationPattern this[Guid guid]
		{
			get { return _items[guid]; }
		}

		/// <summary>
		/// Gets the item matching given name.
		/// </summary>
		public ValidationPattern this[string name]
		{
			get { return _items[name]; }
		}

		/// <summary>
		/// Checks whether the collection includes the given item (by name).
		/// </summary>
		public bool Contains(string name)
		{
			return _items.Contains(name);
		}

		/// <summary>
		/// Checks whether the collection includes the given item (by GUID).
		/// </summary>
		public bool Contains(Guid guid)
		{
			return _items.Contains(guid);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<ValidationPattern> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Loading replaces any previous contents. The stream holds an item count followed by
			// that many patterns, each read in the field order of ValidationPattern.Load.
			_items.Clear();
			int count = ax.GetInt32();

			for (int i = 0; i < count; i++)
			{
				var item = new ValidationPattern();
				item.Load(ax);
				_items.Add(item);
			}
		}
	}
}
