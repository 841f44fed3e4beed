using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all copy destination operations.
    /// </summary>
    public class CopyCollection : PersistableObjectCollectionBase<DocumentEventItem, CopyItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, kept so that every item built by the Add overloads below is
        /// created against the same event.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public CopyCollection(DocumentEventItem docEvent) : base(docEvent)
        {
            // The same owner is passed to the base collection and kept here; the Add overloads
            // read this field, so it must be set before any of them run.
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
            // With -1 returned for every name, no item can be found by name, so callers must
            // locate copy operations by index or by reference.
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
        /// <param name="targetProcessField"></param>
        /// <param name="targetProcessFieldName"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="targetPartOfProcess"></param>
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
            bool targetPartOfProcess,
            Authoring.K2Field targetProcessField,
            string targetProcessFieldName)
        {
            // Argument order differs from the parameter list in the doc comment: filename comes
            // fourth, after the source folder, matching the CopyItem constructor.
            var item = new CopyItem(_docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName, targetUrl, targetDocLib, targetDocLibFolder, overWrite, targetPartOfProcess, targetProcessField, targetProcessFieldName);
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
        /// <param name="targetProcessField"></param>
        /// <param name="targetProcessFieldName"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="includeVersionHistory"></param>
        /// <param name="preserveMetadata"></param>
        /// <param name="targetPartOfProcess"></param>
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
            bool includeVersionHistory,
            bool targetPartOfProcess,
            Authoring.K2Field targetProcessField,
            string targetProcessFieldName)
        {
            // This overload also carries preserveMetadata and includeVersionHistory, placed
            // between overWrite and targetPartOfProcess.
            var item = new CopyItem(_docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName, targetUrl, targetDocLib, targetDocLibFolder, overWrite, preserveMetadata, includeVersionHistory, targetPartOfProcess, targetProcessField, targetProcessFieldName);
            base.Add(item);
        }

        /// <summary>
        /// Add in the CopyItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(CopyItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the CopyItem collection
        /// </summary>
        public override CopyItem this[int index]
        {
            get
            {
                // Valid positions run from 0 to Count - 1; with 3 items, index 3 or -1 ends in the
                // throw below, and on an empty collection every index does.
                if (index > -1 && index < base.Count)
                {
                    return base[index];
                }

                // A plain Exception is thrown instead of ArgumentOutOfRangeException, so callers
                // catching the specific type will not see it.
                throw new Exception("Index was out of bounds");
            }
            set
            {
                // The setter only replaces an existing position; it never grows the list, so new
                // items must go through Add.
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
        /// Remove the CopyItem from the collection
        /// </summary>
        public override void Remove(CopyItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the CopyItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the CopyItem to be removed from the collection</param>
        public override void RemoveAt(int index)
        {
            // The item is looked up by position and then removed by reference, so the same bounds
            // rule as the indexer applies.
            if (index > -1 && index < base.Count)
            {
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
            // The owner reference is dropped before the base cleanup runs; any Add call after
            // Dispose passes a null owner to the new item.
            _docEventItem = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
