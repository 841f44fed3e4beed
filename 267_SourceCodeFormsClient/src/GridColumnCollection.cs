/*
 * Keeps the ordered columns of one grid layout in a list and rebuilds them from an archive. Load
 * reads a count and then that many column records, creating each column with the owning layout
 * before it reads its own id. Add and Remove change the list afterwards.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The collection of columns in a GridLayout model.</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class GridColumnCollection : IEnumerable<GridColumn>
	{
		#region Private Fields

		/// <summary>
		/// Handed to each column that Load creates, so that column can reach the layout's container
		/// when it links its control.
		/// </summary>
		private GridLayout _parentLayout;
		private List<GridColumn> _items;

		#endregion

		#region Private Construction
		private GridColumnCollection() { }
		#endregion

		#region Internal Construction

		internal GridColumnCollection(GridLayout parentLayout)
		{
			_parentLayout = parentLayout;
			_items = new List<GridColumn>();
		}

		#endregion

		#region Public Properties

		/// <summary>The number of items in the collection.</summary>
		public Int32 Count { get { return _items.Count; } }

		/// <summary>Access an item by its numeric index.</summary>
		/// <param name="index">The numeric index.</param>
		/// <returns>The item.</returns>
		public GridColumn this[Int32 index] { get { return _items[index]; } }

		#endregion

		#region IEnumerable<Item> Members

		/// <summary>The enumerator.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<GridColumn> GetEnumerator() { return _items.GetEnumerator(); }

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		#region Internal Methods

		public void Add(GridColumn column)
		{
			_items.Add(column);
		}

		internal void Remove(GridColumn column)
		{
			// Removes the first entry that is this same instance. A column that is not in the list
			// is ignored without error.
			_items.Remove(column);
		}

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Clearing first makes a second Load replace the columns instead of appending to them.
			// A zero or negative count leaves the collection empty.
			_items.Clear();

			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				GridColumn item = new GridColumn(_parentLayout);
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
