#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The collection of forms in a client.</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class FormCollection : IEnumerable<Form>
	{
		#region Private Fields

		/// <summary>
		/// The backing collection supports lookup by index, by Guid and by name.
		/// </summary>
		private ClientObjectCollection<Form> _items;

		#endregion

		#region Internal Construction

		internal FormCollection()
		{
			_items = new ClientObjectCollection<Form>();
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Duplicate checks depend on ClientObjectCollection; callers can test Contains first.
		/// </summary>
		internal void Add(Form item) { _items.Add(item); }
		internal bool Contains(Guid guid) { return _items.Contains(guid); }

		#endregion

		#region Public Properties

		/// <summary>The number of items in the collection.</summary>
		public Int32 Count { get { return _items.Count; } }

		/// <summary>Access an item by its numeric index.</summary>
		/// <param name="index">The numeric index.</param>
		/// <returns>The item, or null if not found.</returns>
		public Form this[Int32 index] { get { return _items[index]; } }

		/// <summary>Access an item by its unique id.</summary>
		/// <param name="guid">The unique id of the item.</param>
		/// <returns>The item, or null if not found.</returns>
		public Form this[Guid guid] { get { return _items[guid]; } }

		/// <summary>Access an item by its name.</summary>
		/// <param name="name">The name of the item.</param>
		/// <returns>The item, or null if not found.</returns>
		public Form this[String name] { get { return _items[name]; } }

		#endregion

		#region IEnumerable<Item> Members

		/// <summary>The enumerator.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<Form> GetEnumerator() { return _items.GetEnumerator(); }

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Clears the forms, then reads an Int32 count and that many forms in order; every form
		/// gets the same platform.
		/// </summary>
		internal void Load(Serialization.ArchiveX ax, string platform)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_items.Clear();

			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				Form item = new Form(platform);
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
