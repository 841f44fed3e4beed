/*
 * Keys control type methods by Guid so parameter rows can find their method. Save writes them as a
 * count followed by each method's Save output.
 */
using System;
using System.Collections.ObjectModel;
using Serialization = SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class ControlTypeMethodCollection : KeyedCollection<Guid, ControlTypeMethod>
	{
		internal ControlTypeMethodCollection() { }

		protected override Guid GetKeyForItem(ControlTypeMethod item)
		{
			return item.Guid;
		}

		internal void Save(Serialization.ArchiveX ax)
		{
			if(ax == null)
			{
				throw new ArgumentNullException("ax");
			}
			ax.AddInt32(this.Count);
			foreach(ControlTypeMethod controlTypeMethod in this.Items)
			{
				controlTypeMethod.Save(ax);
			}
		}
	}
}
