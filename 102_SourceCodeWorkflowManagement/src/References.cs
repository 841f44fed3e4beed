/*
 * List of Reference objects that is saved to and loaded from an ArchiveX as a count followed by
 * each reference's own record.
 */
using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using System.Collections;

namespace SourceCode.Workflow.Management
{
	public class References : IEnumerable
	{
		private List<Reference> _items;

		internal References()
		{
			_items = new List<Reference>();
		}

		/// <summary>
		/// Appends to existing items, so loading the same archive data twice doubles the list.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			int cnt = ax.GetInt32();
			for (int i = 0; i < cnt; i++)
			{
				Reference item = new Reference();
				item.Load(ax);
				this.Add(item);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ax.AddInt32(_items.Count);
			foreach (Reference item in _items)
			{
				item.Save(ax);
			}
			ax.Update();
		}

		internal void Add(Reference reference)
		{
			_items.Add(reference);
		}

        internal void Remove(int index)
        {
            // Valid indexes run from 0 to Count-1. Anything else throws a plain Exception carrying
            // the error_IndexOutOfRange resource text, not ArgumentOutOfRangeException.
            if (index < 0 || index >= _items.Count)
            {
                throw new Exception(ManagementClientResources.error_IndexOutOfRange);
            }
            _items.RemoveAt(index);
        }

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
