/*
 * Stores control types keyed by their Guid, so adding two with the same Guid throws. Save writes
 * the count followed by each type's own Save output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Serialization = SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class ControlTypeCollection : KeyedCollection<Guid, ControlType>
	{
		internal ControlTypeCollection() { }

		internal ControlTypeCollection(IEnumerable<ControlType> enumerable)
		{
			foreach(var cti in enumerable)
			{
				this.Add(cti);
			}
		}

		internal void Save(Serialization.ArchiveX ax)
		{
			if(ax == null)
			{
				throw new ArgumentNullException("ax");
			}
			ax.AddInt32(this.Count);
			foreach(ControlType controlType in this.Items)
			{
				controlType.Save(ax);
			}
		}

		protected override Guid GetKeyForItem(ControlType item)
		{
			return item.Guid;
		}
	}
}
