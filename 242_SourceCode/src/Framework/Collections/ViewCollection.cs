using System;

namespace SourceCode.Framework.Collections
{
	/// <summary>
	/// The views of an object, looked up by name without regard to case.
	/// </summary>
	public class ViewCollection<TItem> : PersistableObjectCollectionBase<PersistableContainerObject, TItem>
		where TItem : View
	{
		public ViewCollection(PersistableContainerObject parent)
			: base(parent)
		{
		}

		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (string.Compare(((TItem)InnerList[i]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}
	}
}
