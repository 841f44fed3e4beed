/*
 * Collection of ReturnPropertyItem entries owned by a SmartObjectEventItem, with case-insensitive
 * lookup by name and disposal of its items.
 */
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.SmartObjects
{
	internal sealed class ReturnPropertyCollection : PersistableObjectCollectionBase<SmartObjectEventItem, ReturnPropertyItem>
	{
		#region Constructors
		public ReturnPropertyCollection(SmartObjectEventItem parent) : base(parent) { }
		#endregion

		#region Overrides
		protected override int GetItemIndexByName(string name)
		{
			for (int idx = 0; idx < InnerList.Count; idx++)
			{
				// Linear scan with a case-insensitive compare; returns the first matching index,
				// or -1.
				if (string.Compare(((ReturnPropertyItem)InnerList[idx]).Name, name, true) == 0)
					return idx;
			}

			return -1;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && null != InnerList)
			{
				// Null entries are skipped; each item is disposed before the list is cleared.
				foreach (ReturnPropertyItem item in InnerList)
				{
					if (null != item)
						item.Dispose();
				}
				InnerList.Clear();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
