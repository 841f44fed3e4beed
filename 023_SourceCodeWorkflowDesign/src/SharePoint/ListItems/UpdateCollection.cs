namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Used to encapsulate the Update action items.
	/// </summary>
	public class UpdateCollection : PersistableObjectCollectionBase<ListItemEventItem, UpdateItem>
	{
		/// <summary>
		/// The owning event item, given to each UpdateItem built by the Add overloads.
		/// </summary>
		private ListItemEventItem _listItemEventItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateCollection"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		public UpdateCollection(ListItemEventItem listItemEventItem)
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
		/// <param name="usePartOfProcessItems">false will use processfield, true will use process instance</param>
		/// <param name="processField">the processfield</param>
		/// <param name="processFieldName">the process field name</param>
		/// <param name="useXmlField">userKey the field that contains the processes metadata.</param>
		/// <param name="fileMetaData">the process field</param>
		/// <param name="mdXmlField">the activity data field to save the xml in</param>
		/// <param name="mdXMLFieldName">the string value of this field</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
		{
			// Shorter overload: passes false for preserveMetadata, so the item does not keep the
			// file's metadata or version history.
			var updateItem = new UpdateItem(_listItemEventItem, siteUrl, listName, listFolder, contentType, itemID, usePartOfProcessItems, processField, processFieldName, useXmlField, fileMetaData, mdXmlField, mdXMLFieldName, false);
			Add(updateItem);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">name of the list to update</param>
		/// <param name="listFolder">name of the folder of the list to update if any.</param>
		/// <param name="contentType">name of the content type of the list to update</param>
		/// <param name="itemID">the itemid that do need to be updates</param>
		/// <param name="usePartOfProcessItems">false will use processfield, true will use process instance</param>
		/// <param name="processField">the processfield</param>
		/// <param name="processFieldName">the process field name</param>
		/// <param name="useXmlField">userKey the field that contains the processes metadata.</param>
		/// <param name="fileMetaData">the process field</param>
		/// <param name="mdXmlField">the activity data field to save the xml in</param>
		/// <param name="mdXMLFieldName">the string value of this field</param>
		/// <param name="preserveMetadata">if true it will preserve the metadata of the file, along with version history.</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName, bool preserveMetadata)
		{
			// The overload that lets the caller choose preserveMetadata; the other Add overload
			// always passes false.
			var updateItem = new UpdateItem(_listItemEventItem, siteUrl, listName, listFolder, contentType, itemID, usePartOfProcessItems, processField, processFieldName, useXmlField, fileMetaData, mdXmlField, mdXMLFieldName, preserveMetadata);
			Add(updateItem);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		public int Add(UpdateItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Gets or sets an item of this array
		/// </summary>
		public UpdateItem this[int index]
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
		public void Remove(UpdateItem item)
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
			// Only the reference is dropped; the owning item is not disposed.
			_listItemEventItem = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
