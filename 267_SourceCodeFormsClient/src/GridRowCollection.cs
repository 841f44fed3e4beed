/*
 * Keeps the ordered rows of one grid layout in a list and rebuilds them from an archive. Load
 * reads a count and then that many row records. Each row reads its id and, behind a flag, its own
 * cells, so rows and their cells are read in one pass.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The collection of rows in a GridLayout model.</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class GridRowCollection : IEnumerable<GridRow>
	{
		#region Private Fields

		/// <summary>
		/// Passed to each row that Load creates. That row's cells reach the container through it.
		/// </summary>
		private GridLayout _parentLayout;
		private List<GridRow> _items;

		#endregion

		#region Private Construction
		private GridRowCollection() { }
		#endregion

		#region Internal Construction

		internal GridRowCollection(GridLayout parentLayout)
		{
			_parentLayout = parentLayout;
			_items = new List<GridRow>();
		}

		#endregion

		#region Public Properties

		/// <summary>The number of items in the collection.</summary>
		public Int32 Count { get { return _items.Count; } }

		/// <summary>Access an item by its numeric index.</summary>
		/// <param name="index">The numeric index.</param>
		/// <returns>The item.</returns>
		public GridRow this[Int32 index] { get { return _items[index]; } }

		#endregion

		#region IEnumerable<Item> Members

		/// <summary>The enumerator.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<GridRow> GetEnumerator() { return _items.GetEnumerator(); }

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		#region Internal Methods

		public void Add(GridRow row)
		{
			_items.Add(row);
		}

		internal void Remove(GridRow row)
		{
			// Removes the first entry that is this same row. A row that is not in the list is
			// ignored.
			_items.Remove(row);
		}

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Clearing first makes a repeated Load replace the rows rather than append to them. A
			// zero or negative count leaves the collection empty.
			_items.Clear();

			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				GridRow item = new GridRow(_parentLayout);
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
