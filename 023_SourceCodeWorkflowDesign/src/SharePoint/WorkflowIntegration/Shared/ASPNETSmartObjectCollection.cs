 
using SourceCode.Framework;


namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// Specifies a collection of smart object sources.
	/// </summary>
	public class ASPNETSmartObjectCollection : PersistableObjectCollectionBase<PersistableContainerObject, ASPNETSmartObjectSource>
	{
		/// <summary>
		/// Initialize a new instance of the ASPNETSmartObjectCollection class.
		/// </summary>
		/// <param name="Parent">Parent object.</param>
		public ASPNETSmartObjectCollection(PersistableContainerObject Parent)
			: base(Parent)
		{ }

		/// <summary>
		/// Called by the ByName property to retrieve a smart object source by name.
		/// </summary>
		/// <param name="SourceName">The smart object source name.</param>
		/// <returns>The index of the item.</returns>
		protected override int GetItemIndexByName(string SourceName)
		{
			// This returns -1 for every name, so a lookup by name finds no source in this
			// collection.
			for (int i = 0; i < this.InnerList.Count; i++)
			{ }

			return -1;
		}
	}
}
