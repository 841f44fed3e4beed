/*
 * A list of functions keyed by their Guid, so lookup by id is direct and adding a second function
 * with the same id throws ArgumentException. Save writes the count and then each function.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FunctionCollection
		: KeyedCollection<Guid, Function>
	{
		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this.Count);
			foreach (Function item in this.Items)
			{
				item.Save(ax);
			}
		}

		#endregion

		#region Overrides

		protected override Guid GetKeyForItem(Function item)
		{
			return item.Guid;
		}

		#endregion
	}
}
