/*
 * Holds the property reference items that belong to a K2Object parent and finds an item by its
 * Name, ignoring case.
 */
namespace SourceCode.Workflow.Design.Shapes.View.Collections
{
	using System;

	using SourceCode.Framework.Design;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Shapes.View.DataItems;

	/// <summary>
	///		Stores a collection of ShapeItemReferencePropertyReference objects.
	/// </summary>
	public class ShapeItemReferencePropertyReferences : PersistableObjectCollectionBase<K2Object, ShapeItemReferencePropertyReference>
	{
		#region Constructors

		/// <summary>
		///		Constructor
		/// </summary>
		/// <param name="parent">The parent object which references the Type</param>
		public ShapeItemReferencePropertyReferences (K2Object parent) : base(parent)
		{
		}

		#endregion

		#region Methods

		public override int Add(ShapeItemReferencePropertyReference item)
		{
			return base.Add (item);
		}

		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				// String.Compare with ignoreCase true returns 0 when the names match apart from
				// case. The index of the first match is returned, and -1 when none matches.
				if (String.Compare(((ShapeItemReferencePropertyReference)InnerList[i]).Name, name, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion
	}
}
