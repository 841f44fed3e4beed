using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
    /// <summary>
    /// A collection of deletion items.
    /// </summary>
    public class DeletionCollection : PersistableObjectCollectionBase<ListItemEventItem, DeletionItem>
    {
        private ListItemEventItem _listItemEventItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeletionCollection"/> class.
        /// </summary>
        public DeletionCollection(ListItemEventItem listItemEventItem) : base(listItemEventItem)
        {
            // Kept so Add(...) can hand the owning event item to each new DeletionItem; cleared
            // again in Dispose.
            _listItemEventItem = listItemEventItem;
        }

        /// <summary>
        /// Override method the retrieves that index of an item for a support method that was otherwise not implemented for this collection.
        /// </summary>
        /// <param name="name">The property name to find.</param>
        /// <returns></returns>
        protected override int GetItemIndexByName(string name)
        {
            // Name lookup is not supported for deletion items, so any base-class path that
            // resolves an item by name throws here.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Adds a new Deletion item to the collection with the specified details.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site url containing the event.</param>
        /// <param name="listName">The list that triggers the event.</param>
        /// <param name="listFolder">The folder in the list that triggers the event.</param>
        /// <param name="itemID">The list item ID</param>
        /// <param name="usePartOfProcessItems">Toggle identifying if an item that belongs to K2 item are to be filtered</param>
        /// <param name="processField">The K2 Process item (InfoPath field)</param>
        /// <param name="processFieldName">The SharePoint field name linking to the K2 world</param>
        public void Add(K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName)
        {
            // The new item is built against the owning event item given to this collection's
            // constructor.
            var deletionItem = new DeletionItem(_listItemEventItem, siteUrl, listName, listFolder, itemID, usePartOfProcessItems, processField, processFieldName);
            Add(deletionItem);
        }

        /// <summary>
        /// Adds the specified Deletion item to the collection.
        /// </summary>
        public new int Add(DeletionItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Gets/Sets the deletion item at the specified index.
        /// </summary>
        public new DeletionItem this[int index]
        {
            get
            {
                // Only 0 to Count - 1 is accepted; anything else throws a plain Exception rather
                // than ArgumentOutOfRangeException.
                if (index > -1 && index < Count)
                    return base[index];
                throw new Exception("Index was out of bounds");
            }
            set
            {
                if (index > -1 && index < Count)
                    base[index] = value;
                else
                    throw new Exception("Index was out of bounds");
            }
        }
        /// <summary>
        /// Removes the specified item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public new void Remove(DeletionItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index location of the item to remove.</param>
        public new void RemoveAt(int index)
        {
            // Removal goes through Remove(item) on the item at that index, so the same bounds rule
            // as the indexer applies first.
            if (index > -1 && index < Count)
                base.Remove(base[index]);
            else
                throw new Exception("Index was out of bounds");
        }
        #region Disposable
        protected override void Dispose(bool disposing)
        {
            // Only the reference to the owner is dropped here; the owner is not disposed by this
            // collection.
            _listItemEventItem = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
