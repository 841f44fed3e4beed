using System.Xml.Linq;

namespace SourceCode.Workflow.ItemReferences.Base
{
	/// <summary>
	/// One item of an item reference: the child elements of its item element and its id.
	/// </summary>
	public class ItemReferenceItem
	{
		public ItemReferenceItem(XElement[] elements, ItemReference parent)
		{
			Elements = elements;
			Parent = parent;
		}

		public XElement[] Elements { get; private set; }

		public ItemReference Parent { get; private set; }

		public int ID { get; set; }
	}
}
