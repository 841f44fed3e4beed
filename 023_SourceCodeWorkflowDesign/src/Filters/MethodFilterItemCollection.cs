using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Filters
{
	/// <summary>
	/// A list of MethodFilterItem entries that disposes its items when it is disposed.
	/// </summary>
	public class MethodFilterItemCollection : PersistableObjectList<MethodFilterItem>
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodFilterItemCollection"/> class.
		/// </summary>
		public MethodFilterItemCollection()
		{ }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodFilterItemCollection"/> class.
        /// </summary>
        /// <param name="parent">The persistable container object.</param>
		public MethodFilterItemCollection(PersistableContainerObject parent)
            : base(parent)
		{ }

		protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Entries that are not MethodFilterItem, or are null, are skipped. The list is
                // cleared after the loop.
                for (int i = 0; i < InnerList.Count; i++)
                {
                    MethodFilterItem item = InnerList[i] as MethodFilterItem;
                    if (item != null)
                    {
                        item.Dispose();
                    }
                }

                InnerList.Clear();
            }
            base.Dispose(disposing);
        }

    }
}
