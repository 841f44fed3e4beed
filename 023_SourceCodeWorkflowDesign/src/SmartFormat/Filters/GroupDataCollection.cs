/*
 * List of GroupData children. On an explicit dispose it disposes each non-null child, which
 * recurses through that child's own groups, then empties the list before the base dispose.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SmartFormat.Filters
{

	public class GroupDataCollection : PersistableObjectList<GroupData>
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupDataCollection"/> class.
		/// </summary>
		public GroupDataCollection()
		{ }

		public GroupDataCollection(PersistableContainerObject parent)
			: base(parent)
		{ }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (InnerList != null)
				{
					foreach (GroupData item in InnerList)
					{
						if (item != null) item.Dispose();
					}

					InnerList.Clear();
				}
			}
			base.Dispose(disposing);
		}
	}

}
