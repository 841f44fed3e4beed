namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using SourceCode.Framework;

	public class SmartObjectGridViewServiceMethodCollection : PersistableObjectCollectionBase<SmartObjectGridViewMethod, SmartObjectGridViewServiceMethod>
	{
		internal SmartObjectGridViewServiceMethodCollection(SmartObjectGridViewMethod smartObjectGridViewMethod):
			base(smartObjectGridViewMethod)
		{
		}

		/// <summary>
		/// Names are unique, ignoring case. A null name skips the check.
		/// </summary>
		public override int Add(SmartObjectGridViewServiceMethod item)
		{
			if (item.Name != null && this.GetItemIndexByName(item.Name) > -1)
			{
				throw new DuplicateNameException(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorDuplicateNameExists);
			}

			return base.Add(item);
		}

		public override void Insert(int index, SmartObjectGridViewServiceMethod item)
		{
			if (item.Name != null && this.GetItemIndexByName(item.Name) > -1)
			{
				throw new DuplicateNameException(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorDuplicateNameExists);
			}

			base.Insert(index, item);
		}

		/// <summary>
		/// This function finds the index of an item in the collection using the unique identifier property that was set when the item was added.
		/// </summary>
		/// <param name="systemName">The name associated with the item to search for.</param>
		/// <returns>Integer value representing the position of the item in the collection.</returns>
		protected override int GetItemIndexByName(string systemName)
		{
			for (int i=0; i<this.InnerList.Count; i++)
			{
				if (String.Compare(((SmartObjectGridViewServiceMethod)this.InnerList[i]).Name, systemName, true) == 0)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
