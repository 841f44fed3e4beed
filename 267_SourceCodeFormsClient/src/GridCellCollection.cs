#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The collection of cells of a grid row.</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class GridCellCollection : IEnumerable<GridCell>
	{
		#region Private Fields

		private GridRow _row;
		private List<GridCell> _items;

		#endregion

		#region Private Construction
		/// <summary>
		/// Blocks construction without an owning row, which every loaded cell needs.
		/// </summary>
		private GridCellCollection() { }
		#endregion

		#region Internal Construction

		internal GridCellCollection(GridRow row)
		{
			_row = row;
			_items = new List<GridCell>();
		}

		#endregion

		#region Public Properties

		/// <summary>The number of items in the collection.</summary>
		public Int32 Count { get { return _items.Count; } }

		/// <summary>Access an item by its numeric index.</summary>
		/// <param name="index">The numeric index.</param>
		/// <returns>The item.</returns>
		public GridCell this[Int32 index] { get { return _items[index]; } }

		#endregion

		#region IEnumerable<Item> Members

		/// <summary>The enumerator.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<GridCell> GetEnumerator() { return _items.GetEnumerator(); }

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		#region Public Methods

		/// <summary>
		/// Inserts a cell at the specified position. 
		/// </summary>
		/// <param name="index">The position to insert at.</param>
		/// <param name="cell">The cell to insert.</param>
		public void InsertAt(int index, GridCell cell)
		{
			_items.Insert(index, cell);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Replaces all cells: reads a count, then that many cells in order; a count of zero or
		/// less leaves the collection empty.
		/// </summary>
		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_items.Clear();

			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				// Each cell is bound to this collection's row before loading, because
				// GridCell.Load reads the row's parent layout.
				GridCell item = new GridCell(_row);
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
