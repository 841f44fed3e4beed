using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all download destination operations.
    /// </summary>
    public class DownloadK2FieldCollection : PersistableObjectCollectionBase<DocumentEventItem, DownloadK2FieldItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, used as the owner for every download item built here.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public DownloadK2FieldCollection(DocumentEventItem docEvent) : base(docEvent)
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
        /// <param name="field"></param>
        public void Add(Authoring.K2Field siteUrl,
            Authoring.K2Field docLibName,
            Authoring.K2Field docLibFolder,
            Authoring.K2Field docName,
            bool checkOut,
            Authoring.K2Field field)
        {
            // The document name comes before checkOut and the target field, matching the
            // DownloadK2FieldItem constructor.
            var item = new DownloadK2FieldItem(_docEventItem, siteUrl, docLibName, docLibFolder, docName, checkOut, field);
            base.Add(item);
        }

        /// <summary>
        /// Add in the DownloadK2FieldItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(DownloadK2FieldItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the DownloadK2FieldItem collection
        /// </summary>
        public new DownloadK2FieldItem this[int index]
        {
            get
            {
                // Valid positions run from 0 to Count - 1; with 1 item, only index 0 is accepted.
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
        /// Remove the DownloadK2FieldItem from the collection
        /// </summary>
        public override void Remove(DownloadK2FieldItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the DownloadK2FieldItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the DownloadK2FieldItem to be removed from the collection</param>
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
