namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Used to encapsulate the Copy action items.
	/// </summary>
	public class CopyCollection : PersistableObjectCollectionBase<ListItemEventItem, CopyItem>
	{
		/// <summary>
		/// The owning event item, passed to every CopyItem built by the Add overloads.
		/// </summary>
		private ListItemEventItem _listItemEventItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyCollection"/> class.
		/// </summary>
		public CopyCollection(ListItemEventItem listItemEventItem)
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
			// Any lookup by name in this collection throws.
			throw new System.Exception("The method or operation is not implemented.");
		}

		#region Members

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">The name of the list to search for the item</param>
		/// <param name="listFolder">the folder to include to the list if any</param>
		/// <param name="itemID">the itemid value</param>
		/// <param name="usePartOfProcessItems">false will use field, true will use process instance</param>
		/// <param name="processField">name of the process field to get the item id from</param>
		/// <param name="processFieldName">the string name value of the process field selected</param>
		/// <param name="targetSiteURL">site URL to get the target list from</param>
		/// <param name="targetListName">The name of the target list to copy the item to</param>
		/// <param name="targetListFolder">the folder to include to the target list if any</param>
		/// <param name="targetIsPartOfProcess">false will bring in new item data from SharePoint, true will use field</param>
		/// <param name="targetProcessField">the process field for the new item on SharePoint</param>
		/// <param name="targetProcessFieldName">the string name value of the target process field</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetSiteURL, K2Field targetListName, K2Field targetListFolder, bool targetIsPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
		{
			// Overload without the preserve-metadata and version-history options; those are left
			// to the CopyItem constructor that takes no values for them.
			var copyItem = new CopyItem(_listItemEventItem, siteUrl, listName, listFolder, itemID, usePartOfProcessItems, processField, processFieldName, targetSiteURL, targetListName, targetListFolder, targetIsPartOfProcess, targetProcessField, targetProcessFieldName);
			Add(copyItem);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="siteUrl">site URL to get the list from</param>
		/// <param name="listName">The name of the list to search for the item</param>
		/// <param name="listFolder">the folder to include to the list if any</param>
		/// <param name="itemID">the itemid value</param>
		/// <param name="usePartOfProcessItems">false will use field, true will use process instance</param>
		/// <param name="processField">name of the process field to get the item id from</param>
		/// <param name="processFieldName">the string name value of the process field selected</param>
		/// <param name="targetSiteURL">site URL to get the target list from</param>
		/// <param name="targetListName">The name of the target list to copy the item to</param>
		/// <param name="targetListFolder">the folder to include to the target list if any</param>
		/// <param name="preserveMetadata">whether the metadata of the item is preserved</param>
		/// <param name="includeVersionHistory">whether the version history of the item is included</param>
		/// <param name="targetIsPartOfProcess">false will bring in new item data from SharePoint, true will use field</param>
		/// <param name="targetProcessField">the process field for the new item on SharePoint</param>
		/// <param name="targetProcessFieldName">the string name value of the target process field</param>
		public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetSiteURL, K2Field targetListName, K2Field targetListFolder, bool preserveMetadata, bool includeVersionHistory, bool targetIsPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
		{
			// Same as the overload above, but also passes whether metadata is preserved and
			// whether version history is included.
			var copyItem = new CopyItem(_listItemEventItem, siteUrl, listName, listFolder, itemID, usePartOfProcessItems, processField, processFieldName, targetSiteURL, targetListName, targetListFolder, preserveMetadata, includeVersionHistory, targetIsPartOfProcess, targetProcessField, targetProcessFieldName);
			Add(copyItem);
		}

		/// <summary>
		/// Add a new item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		public int Add(CopyItem item)
		{
			return base.Add(item);
		}

		/// <summary>
		/// Gets or sets an item of this array
		/// </summary>
		public CopyItem this[int index]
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
		public void Remove(CopyItem item)
		{
			base.Remove(item);
		}

		/// <summary>
		/// Remove an existing item from the collection
		/// </summary>
		/// <param name="index">The index at which to remove item</param>
		public void RemoveAt(int index)
		{
			// An index outside the range throws instead of being ignored.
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
			// The reference is dropped without disposing the event item, because this collection
			// does not own it.
			_listItemEventItem = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
