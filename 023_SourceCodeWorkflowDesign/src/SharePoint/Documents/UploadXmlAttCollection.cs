using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// The collection object for all upload destination operations.
    /// </summary>
    public class UploadXmlAttCollection : PersistableObjectCollectionBase<DocumentEventItem, UploadXmlAttItem>
    {
        #region Private Variables
        /// <summary>
        /// The owning event item, used as the owner for every attachment upload item built here.
        /// </summary>
        private DocumentEventItem _docEventItem;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor setting the current object key for use in various locations
        /// </summary>
        public UploadXmlAttCollection(DocumentEventItem docEvent) : base(docEvent)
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
        /// Builds an attachment upload item; several adjacent bool arguments share a type, so a
        /// swapped order would still compile.
        /// </summary>
        public void Add(Authoring.K2Field siteUrl, Authoring.K2Field docLibName, Authoring.K2Field docLibFolder, Authoring.K2Field contentTypeName, Authoring.K2Field docName, bool overwriteFile, bool processPart, Authoring.K2Field processField, string processFieldName, Authoring.K2Field attachmentField, bool ipAttachment, bool isPictureAttachment, bool isIPSetAttInlineFuncFieldPart, Authoring.K2Field nlField, bool useXmlField, Authoring.K2Field fileMetaData, Authoring.K2Field mdXmlField, string mdXMLFieldName)
        {
            var item = new UploadXmlAttItem(_docEventItem, siteUrl, docLibName, docLibFolder, contentTypeName, docName, overwriteFile, processPart, processField, processFieldName, attachmentField, ipAttachment, isPictureAttachment, isIPSetAttInlineFuncFieldPart, nlField, useXmlField, fileMetaData, mdXmlField, mdXMLFieldName);
            base.Add(item);
        }

        /// <summary>
        /// Add in the UploadXmlAttItem specified
        /// </summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public override int Add(UploadXmlAttItem item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Indexer for the UploadXmlAttItem collection
        /// </summary>
        public new UploadXmlAttItem this[int index]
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
        /// Remove the UploadXmlAttItem from the collection
        /// </summary>
        public override void Remove(UploadXmlAttItem item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Remove the UploadXmlAttItem at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the UploadXmlAttItem to be removed from the collection</param>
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
