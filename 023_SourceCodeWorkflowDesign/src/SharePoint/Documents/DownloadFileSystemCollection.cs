using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all download destination operations.
    /// </summary>
    public class DownloadFileSystemCollection : PersistableObjectCollectionBase<DocumentEventItem, DownloadFileSystemItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, used as the owner for every file-system download item built here.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public DownloadFileSystemCollection(DocumentEventItem docEvent) : base(docEvent)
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
            // With -1 returned for every name, these items can only be found by index or by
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
        /// <param name="docName"></param>
        /// <param name="checkOut"></param>
        /// <param name="filename"></param>
        /// <param name="overwriteLocalFile"></param>
        /// <param name="path"></param>
        public void Add(Authoring.K2Field siteUrl,
            Authoring.K2Field docLibName,
            Authoring.K2Field docLibFolder,
            Authoring.K2Field docName,
            bool checkOut,
            Authoring.K2Field path,
            Authoring.K2Field filename,
            bool overwriteLocalFile)
        {
            // Path and local filename follow checkOut, and overwriteLocalFile comes last, matching
            // the DownloadFileSystemItem constructor.
            var item = new DownloadFileSystemItem(_docEventItem, siteUrl, docLibName, docLibFolder, docName, checkOut, path, filename, overwriteLocalFile);
            base.Add(item);
        }

        /// <summary>
        /// Add in the DownloadFileSystemItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(DownloadFileSystemItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the DownloadFileSystemItem collection
        /// </summary>
        public new DownloadFileSystemItem this[int index]
        {
            get
            {
                // Valid positions run from 0 to Count - 1; index -1 or Count throws.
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
        /// Remove the DownloadFileSystemItem from the collection
        /// </summary>
        public override void Remove(DownloadFileSystemItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the DownloadFileSystemItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the DownloadFileSystemItem to be removed from the collection</param>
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
            // After Dispose the owner is null, so later Add calls pass a null owner.
            _docEventItem = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
