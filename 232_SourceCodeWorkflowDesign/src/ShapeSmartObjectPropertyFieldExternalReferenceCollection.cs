/*
 * A persistable list of SmartObject property field references whose parent is a method reference
 * item, searched by name.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	public class ShapeSmartObjectPropertyFieldExternalReferenceCollection : PersistableObjectCollectionBase<ShapeSmartObjectMethodExternalReferenceItem, ShapeSmartObjectPropertyFieldExternalReferenceItem>
	{
		public ShapeSmartObjectPropertyFieldExternalReferenceCollection(ShapeSmartObjectMethodExternalReferenceItem parent)
			: base(parent)
		{ }

		public override int Add(ShapeSmartObjectPropertyFieldExternalReferenceItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Case-insensitive linear search that returns the index of the first item whose Name
		/// matches, or -1.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (string.Compare(((ShapeSmartObjectPropertyFieldExternalReferenceItem)InnerList[i]).Name, name, true) == 0) return i;
			}
			return -1;
		}
	}
}
