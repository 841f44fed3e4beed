/*
 * Ordered list of OutcomeItems owned by an ExecutableItem. Add rejects a name already present,
 * comparing case-insensitively. Dispose disposes each item and empties the list.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Outcome.Base
{
	public class OutcomeCollection : SourceCode.Framework.PersistableObjectCollectionBase<ExecutableItem, OutcomeItem >
	{
		#region Constructors
		public OutcomeCollection(ExecutableItem parent) : base(parent)
		{}
		#endregion

		#region Collection Overrides

		/// <summary>
		/// Check for duplicates before adding item to the collection. 
		/// </summary>
		public override int Add(OutcomeItem item)
		{
			// Items with a null name skip the check. For example, adding "Approve" when "approve"
			// is present throws DuplicateNameException.
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
			{
				throw new DuplicateNameException("[SourceCode.Workflow.Design.Outcome.OutcomeItem] Duplicated");
			}
			return base.Add(item);
		}

		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				// The third argument makes the comparison ignore case; the first match's index is
				// returned.
				if (string.Compare(((OutcomeItem)InnerList[i]).Name, name, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && base.InnerList != null)
			{
				// Items are disposed only on explicit disposal, then the list is cleared so no
				// disposed item stays reachable.
				foreach (OutcomeItem oi in base.InnerList)
				{
					if (oi != null)
					{
						oi.Dispose();
					}
				}
				base.InnerList.Clear();
			}
			base.Dispose(disposing);
		}
		#endregion
	}

	
}
