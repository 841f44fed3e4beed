#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The section collection.</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class SectionCollection : IEnumerable<Section>
	{
		#region Private Fields

		private SectionLayout _parentLayout;
		private List<Section> _items;

		#endregion

		#region Private Construction
		private SectionCollection() { }
		#endregion

		#region Internal Construction

		internal SectionCollection(SectionLayout parentLayout)
		{
			_parentLayout = parentLayout;
			_items = new List<Section>();
		}

		#endregion

		#region Public Properties

		/// <summary>The number of items in the collection.</summary>
		public Int32 Count { get { return _items.Count; } }

		/// <summary>Access an item by its numeric index.</summary>
		/// <param name="index">The numeric index.</param>
		/// <returns>The item.</returns>
		public Section this[Int32 index] { get { return _items[index]; } }

		/// <summary>Access an item by its type.</summary>
		/// <param name="type">The type of the item.</param>
		/// <returns>The item or null if not found.</returns>
		public Section this[SectionType type] { get { return GetItemByType(type); } }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Returns the first section of the given type, or null; later duplicates of that type
		/// cannot be reached this way.
		/// </summary>
		internal Section GetItemByType(SectionType sectionType)
		{
			int index = GetItemIndexByType(sectionType);
			return index != -1 ? _items[index] : null;
		}

		private int GetItemIndexByType(SectionType sectionType)
		{
			// A linear scan, which suits the few sections a layout holds.
			for (int i = 0; i < _items.Count; i++)
				if (_items[i].SectionType == sectionType)
					return i;
			return -1;
		}

		#endregion

		#region IEnumerable<Item> Members

		/// <summary>The enumerator.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<Section> GetEnumerator() { return _items.GetEnumerator(); }

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Replaces the list: an Int32 count, then that many sections, read in order.
		/// </summary>
		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_items.Clear();

			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				// Each section is bound to this layout before loading, because Section.Load reads
				// the layout's Container.
				Section item = new Section(_parentLayout);
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
