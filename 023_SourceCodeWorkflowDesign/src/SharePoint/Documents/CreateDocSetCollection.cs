/*
 * Holds the create-document-set entries of a DocumentEventItem as a persistable collection owned
 * by that item. The constructor keeps the owner so that the nine-field Add can build each
 * CreateDocSetItem with the same parent. The other members forward to the base collection and add
 * range checks on positional access. Name lookup is disabled, and Dispose drops the owner
 * reference before the base class disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    public class CreateDocSetCollection : PersistableObjectCollectionBase<DocumentEventItem, CreateDocSetItem>
    {
        DocumentEventItem _docEventItem;

        public CreateDocSetCollection(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            this._docEventItem = docEventItem;
        }

        /// <summary>
        /// Returning -1 makes every lookup by name report no match, so items can only be reached by
        /// position or by reference.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            return -1;
        }

        public override int Add(CreateDocSetItem item)
        {
            return base.Add(item);
        }

        public void Add(K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentType, K2Field contentTypeId, K2Field docSetName, K2Field docSetDescription, K2Field metaDataDetail, K2Field metaDataXmlField)
        {
            CreateDocSetItem item = new CreateDocSetItem(this._docEventItem, siteUrl, docLibName, docLibFolder, contentType, contentTypeId, docSetName, docSetDescription, metaDataDetail, metaDataXmlField);
            base.Add(item);
        }

        public new CreateDocSetItem this[int index]
        {
            get
            {
                // Valid indexes run from 0 to Count - 1; anything else, including -1 or Count
                // itself, throws a general Exception with this message.
                if (index > -1 && index < this.Count)
                    return ((CreateDocSetItem)base[index]);
                else
                    throw new Exception("Index was out of bounds");
            }
            set
            {
                if (index > -1 && index < this.Count)
                    base[index] = value;
                else
                    throw new Exception("Index was out of bounds");
            }
        }

        public override void Remove(CreateDocSetItem item)
        {
            base.Remove(item);
        }

        public override void RemoveAt(int index)
        {
            // Fetches the item at the checked position and removes it by reference through Remove.
            if (index > -1 && index < this.Count)
                base.Remove((CreateDocSetItem)base[index]);
            else
                throw new Exception("Index was out of bounds");
        }

        protected override void Dispose(bool disposing)
        {
            this._docEventItem = null;
            base.Dispose(disposing);
        }
    }
}
