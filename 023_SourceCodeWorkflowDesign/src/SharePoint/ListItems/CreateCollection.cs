namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Used to encapsulate the Create action items.
	/// </summary>
	public class CreateCollection : PersistableObjectCollectionBase<ListItemEventItem, CreateItem>
	{
		/// <summary>
		/// The owning event item, given to each CreateItem built by Add.
		/// </summary>
		private ListItemEventItem _listItemEventItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateCollection"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		public CreateCollection(ListItemEventItem listItemEventItem)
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
			// Any lookup by name throws.
			throw new System.Exception("The method or operation is not implemented.");
		}

		#region Members

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="itemTitle">the title of the item</param>
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">The name of the list to check out the item from</param>
		/// <param name="listFolder">the folder to include to the list if any</param>
		/// <param name="contentType">The content type of the list to get the item from</param>
		/// <param name="itemID">the itemid value</param>
		/// <param name="isPartOfProcess">userkey to add the new list item id to the item id field</param>
		/// <param name="processField">processField to add the new item from</param>
		/// <param name="processFieldName">string for process field to add the source</param>
		/// <param name="useXmlField">userKey the field that contains the processes metadata.</param>
		/// <param name="fileMetaData">the process field</param>
		/// <param name="mdXmlField">the activity data field to save the xml in</param>
		/// <param name="mdXMLFieldName">the string value of this field</param>
		public void Add(K2Field itemTitle, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool isPartOfProcess, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
		{
			// Unlike the Copy and Update collections, here the title comes first in the argument
			// list, before the site URL.
			var createItem = new CreateItem(_listItemEventItem, itemTitle, siteUrl, listName, listFolder, contentType, itemID, isPartOfProcess, processField, processFieldName, useXmlField, fileMetaData, mdXmlField, mdXMLFieldName);
			Add(createItem);
		}
		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		public int Add(CreateItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Gets or sets an item of this array
		/// </summary>
		public CreateItem this[int index]
		{
			get
			{
				// Valid indexes run from 0 to Count - 1; anything else throws a plain Exception.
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
		public void Remove(CreateItem item)
		{
			base.Remove(item);
		}

		/// <summary>
		/// Remove an existing item from the collection
		/// </summary>
		/// <param name="index">The index at which to remove item</param>
		public void RemoveAt(int index)
		{
			// An out-of-range index throws rather than removing nothing.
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
			// Only the reference is dropped; the owning event item is not disposed here, since
			// this collection does not own it.
			_listItemEventItem = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
