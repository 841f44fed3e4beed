using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all deletion operations.
    /// </summary>
    public class DeletionCollection : PersistableObjectCollectionBase<DocumentEventItem, DeletionItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, used as the owner for every deletion item built here.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public DeletionCollection(DocumentEventItem docEvent) : base(docEvent)
        {
            _docEventItem = docEvent;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Items are not looked up by name; always returns -1
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override int GetItemIndexByName(string name)
        {
            // With -1 returned for every name, deletions can only be found by index or by
            // reference.
            return -1;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Add a new field in the collection
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="docLibName"></param>
        /// <param name="docLibFolder"></param>
        /// <param name="processField"></param>
        /// <param name="processFieldName"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="filename"></param>
        public void Add(Authoring.K2Field siteUrl,
            Authoring.K2Field docLibName,
            Authoring.K2Field docLibFolder,
            Authoring.K2Field filename,
            bool usePartOfProcessItems,
            Authoring.K2Field processField,
            string processFieldName)
        {
            // Filename comes fourth, after the folder, matching the DeletionItem constructor.
            var item = new DeletionItem(_docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName);
            base.Add(item);
        }

        /// <summary>
        /// Add in the DeletionItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(DeletionItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the DeletionItem collection
        /// </summary>
        public override DeletionItem this[int index]
        {
            get
            {
                // Valid positions run from 0 to Count - 1; on an empty collection every index
                // throws.
                if (index > -1 && index < base.Count)
                {
                    return base[index];
                }

                throw new Exception("Index was out of bounds");
            }
            set
            {
                // The setter replaces an existing position only; it never appends.
                if (index > -1 && index < base.Count)
                {
                    base[index] = value;
                }
                else
                {
                    throw new Exception("Index was out of bounds");
                }
            }
        }

        /// <summary>
        /// Remove the DeletionItem from the collection
        /// </summary>
        public override void Remove(DeletionItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the DeletionItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the DeletionItem to be removed from the collection</param>
        public override void RemoveAt(int index)
        {
            if (index > -1 && index < base.Count)
            {
                // Removal is by reference after a bounds-checked lookup, so out-of-range indexes
                // throw instead of doing nothing.
                base.Remove(base[index]);
            }
            else
            {
                throw new Exception("Index was out of bounds");
            }
        }

        /// <summary>
        /// Dispose method for the object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // After Dispose the owner is null, so later Add calls pass a null owner.
            _docEventItem = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
