using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all move destination operations.
    /// </summary>
    public class MoveCollection : PersistableObjectCollectionBase<DocumentEventItem, MoveItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, used as the owner for every item built by the Add overloads
        /// below.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public MoveCollection(DocumentEventItem docEvent) : base(docEvent)
        {
            // The same owner goes to the base collection and to this field, which the Add
            // overloads read.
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
            // With -1 returned for every name, move operations can only be found by index or by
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
        /// <param name="overWrite"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="filename"></param>
        public void Add(Authoring.K2Field siteUrl,
            Authoring.K2Field docLibName,
            Authoring.K2Field docLibFolder,
            Authoring.K2Field filename,
            bool usePartOfProcessItems,
            Authoring.K2Field processField,
            string processFieldName,
            Authoring.K2Field targetUrl,
            Authoring.K2Field targetDocLib,
            Authoring.K2Field targetDocLibFolder,
            bool overWrite)
        {
            // Filename comes fourth, after the source folder, matching the MoveItem constructor
            // rather than the doc comment order.
            var item = new MoveItem(_docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName, targetUrl, targetDocLib, targetDocLibFolder, overWrite);
            base.Add(item);
        }

        /// <summary>
        /// Add a new field in the collection
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="docLibName"></param>
        /// <param name="docLibFolder"></param>
        /// <param name="processField"></param>
        /// <param name="processFieldName"></param>
        /// <param name="overWrite"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="preserveMetadata"></param>
        /// <param name="includeVersionHistory"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="filename"></param>
        public void Add(Authoring.K2Field siteUrl,
            Authoring.K2Field docLibName,
            Authoring.K2Field docLibFolder,
            Authoring.K2Field filename,
            bool usePartOfProcessItems,
            Authoring.K2Field processField,
            string processFieldName,
            Authoring.K2Field targetUrl,
            Authoring.K2Field targetDocLib,
            Authoring.K2Field targetDocLibFolder,
            bool overWrite,
            bool preserveMetadata,
            bool includeVersionHistory)
        {
            // This overload adds preserveMetadata and includeVersionHistory after overWrite.
            var item = new MoveItem(_docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName, targetUrl, targetDocLib, targetDocLibFolder, overWrite, preserveMetadata, includeVersionHistory);
            base.Add(item);
        }

        /// <summary>
        /// Add in the MoveItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(MoveItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the MoveItem collection
        /// </summary>
        public new MoveItem this[int index]
        {
            get
            {
                // Valid positions run from 0 to Count - 1; with 2 items, index 2 throws.
                if (index > -1 && index < base.Count)
                {
                    return base[index];
                }

                throw new Exception("Index was out of bounds");
            }
            set
            {
                // The setter replaces an existing position only; new items must go through Add.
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
        /// Remove the MoveItem from the collection
        /// </summary>
        public override void Remove(MoveItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the MoveItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the MoveItem to be removed from the collection</param>
        public override void RemoveAt(int index)
        {
            if (index > -1 && index < base.Count)
            {
                // Removal is by reference after a bounds-checked lookup.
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
            // After Dispose the owner is null, so items added later get a null owner.
            _docEventItem = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
