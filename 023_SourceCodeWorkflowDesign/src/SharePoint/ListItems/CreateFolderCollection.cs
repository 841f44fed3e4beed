namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Used to encapsulate the CreateFolder action items.
	/// </summary>
	public class CreateFolderCollection : PersistableObjectCollectionBase<ListItemEventItem, CreateFolderItem>
	{
		/// <summary>
		/// The owning event item; every item made by the Add overload below is attached to it.
		/// </summary>
		private ListItemEventItem _listItemEventItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateFolderCollection"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		public CreateFolderCollection(ListItemEventItem listItemEventItem)
			: base(listItemEventItem)
		{
			_listItemEventItem = listItemEventItem;
		}

		/// <summary>
		/// Gets the index of the item by.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string name)
		{
			// Always -1, so a lookup by name never finds an item in this collection.
			return -1;
		}

		#region Members

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">The name of the list to check out the item from</param>
		/// <param name="listFolder">the folder to include to the list if any</param>
		/// <param name="folder">the name of the new folder</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field folder)
		{
			// The new item holds clones of the four fields, so later changes to the caller's
			// fields do not reach it.
			var folder1 = new CreateFolderItem(_listItemEventItem, siteUrl, listName, listFolder, folder);
			Add(folder1);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		public override int Add(CreateFolderItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Gets or sets an item of this array
		/// </summary>
		public CreateFolderItem this[int index]
		{
			get
			{
				// Valid indexes run from 0 to Count - 1; anything else, such as -1 on an empty
				// collection, throws a plain Exception rather than an ArgumentOutOfRangeException.
				if (index > -1 && index < Count)
					return base[index];
				else
					throw new System.Exception("Index was out of bounds");
			}
			set
			{
				if (index > -1 && index < Count)
					base[index] = value;
				else
					throw new System.Exception("Index was out of bounds");
			}
		}

		/// <summary>
		/// Remove an existing item from the collection
		/// </summary>
		/// <param name="item">Item to remove.</param>
		public override void Remove(CreateFolderItem item)
		{
			base.Remove(item);
		}

		/// <summary>
		/// Remove an existing item from the collection
		/// </summary>
		/// <param name="index">The index at which to remove item</param>
		public override void RemoveAt(int index)
		{
			// Removes by looking the item up at the index, so the base Remove decides which entry
			// goes.
			if (index > -1 && index < Count)
				base.Remove(base[index]);
			else
				throw new System.Exception("Index was out of bounds");
		}

		/// <summary>
		/// Dispose of this object instance.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> if <b>Dispose</b> was called directly; <b>false</b> otherwise.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Only the reference is dropped; the event item is not disposed here, since this
			// collection does not own it.
			_listItemEventItem = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
