/*
 * Keeps the AddressItems of a mail container. Name lookup always reports not found. Clone copies
 * every item into a new collection under a parent chosen by the caller.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Mail
{
	/// <summary>
	/// A collection of AddressItems
	/// </summary>
	public class AddressItemCollection : PersistableObjectCollectionBase<PersistableContainerObject, AddressItem>
	{
		#region Construtors
		public AddressItemCollection(PersistableContainerObject Parent) : base(Parent)
		{}
		#endregion
		#region Collection Overrides
		protected override int GetItemIndexByName(string Name)
		{
			// Address items are never located by name; every lookup returns -1.
			return -1;
		}

		public AddressItemCollection Clone(PersistableContainerObject parent)
		{
			AddressItemCollection rc = new AddressItemCollection(parent);
			foreach (AddressItem mai in this)
			{
				// Each item is cloned, so the copy shares no AddressItem instances with the
				// source.
				rc.Add(mai.Clone<AddressItem>());
			}
			return rc;
		}
		#endregion
	}
}
