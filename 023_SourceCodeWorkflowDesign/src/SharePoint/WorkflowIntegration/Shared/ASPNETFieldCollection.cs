using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// Specifies a collection of CALRELIO fields.
	/// </summary>
	public class ASPNETFieldCollection : PersistableObjectCollectionBase<PersistableContainerObject, K2Field>
	{
		/// <summary>
		/// Initialize a new instance of the ASPNETFieldCollection class.
		/// </summary>
		/// <param name="Parent">Parent element.</param>
		public ASPNETFieldCollection(PersistableContainerObject Parent)
			: base(Parent)
		{ }

		/// <summary>
		/// Called by the ByName property to retrieve a smart object source by name.
		/// </summary>
		/// <param name="SourceName">The smart object source name.</param>
		/// <returns>The index of the item.</returns>
		protected override int GetItemIndexByName(string SourceName)
		{
			// This returns -1 for every name, so a lookup by name finds no field in this
			// collection.
			for (int i = 0; i < this.InnerList.Count; i++)
			{ }

			return -1;
		}
	}
}
