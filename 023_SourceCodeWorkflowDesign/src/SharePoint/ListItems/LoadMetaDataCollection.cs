namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Used to encapsulate the Load Metadata action items.
	/// </summary>
	public class LoadMetaDataCollection : PersistableObjectCollectionBase<ListItemEventItem, LoadMetaDataItem>
	{
		/// <summary>
		/// The owning event item, set once in the constructor and given to each new item.
		/// </summary>
		private ListItemEventItem _listItemEventItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadMetaDataCollection"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		public LoadMetaDataCollection(ListItemEventItem listItemEventItem)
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
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">name of the list to update</param>
		/// <param name="listFolder">name of the folder of the list to update if any.</param>
		/// <param name="contentType">name of the content type of the list to update</param>
		/// <param name="itemID">the itemid that do need to be updates</param>
		/// <param name="useXmlField">userKey the field that contains the processes metadata.</param>
		/// <param name="fileMetaData">the process field</param>
		/// <param name="mdXmlField">the activity data field to save the xml in</param>
		/// <param name="mdXMLFieldName">the string value of this field</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
		{
			// The item is built against the owning event item and then added through the typed
			// Add.
			var loadItem = new LoadMetaDataItem(_listItemEventItem, siteUrl, listName, listFolder, contentType, itemID, useXmlField, fileMetaData, mdXmlField, mdXMLFieldName);
			Add(loadItem);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		public int Add(LoadMetaDataItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Gets or sets an item of this array
		/// </summary>
		public LoadMetaDataItem this[int index]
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
		public void Remove(LoadMetaDataItem item)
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
			// Only the reference is cleared; the owner is not disposed here.
			_listItemEventItem = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
