/*
 * Keeps the create-folder entries of a DocumentEventItem in a persistable collection owned by that
 * item. The stored owner lets the four-field Add construct each CreateFolderItem with the same
 * parent. Indexed get, set and RemoveAt accept only 0 to Count - 1 and throw a general Exception
 * otherwise. Name lookup never finds a match, and Dispose clears the owner before the base
 * disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    public class CreateFolderCollection : PersistableObjectCollectionBase<DocumentEventItem, CreateFolderItem>
    {
        DocumentEventItem _docEventItem;

        public CreateFolderCollection(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            this._docEventItem = docEventItem;
        }

        protected override int GetItemIndexByName(string name)
        {
            // No item is ever found by name; callers must use a position or the item itself.
            return -1;
        }

        public void Add(K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field folder)
        {
            CreateFolderItem item = new CreateFolderItem(this._docEventItem, siteUrl, docLibName, docLibFolder, folder);
            base.Add(item);
        }

        public override int Add(CreateFolderItem item)
        {
            return base.Add(item);
        }

        public new CreateFolderItem this[int index]
        {
            get
            {
                if (index > -1 && index < this.Count)
                    return ((CreateFolderItem)base[index]);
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

        public override void Remove(CreateFolderItem item)
        {
            base.Remove(item);
        }

        public override void RemoveAt(int index)
        {
            // Fetches the item at the checked position and removes it by reference through Remove.
            if (index > -1 && index < this.Count)
                base.Remove((CreateFolderItem)base[index]);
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
