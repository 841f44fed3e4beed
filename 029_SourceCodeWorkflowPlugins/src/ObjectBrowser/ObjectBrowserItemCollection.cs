using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Child items of an ObjectBrowser node. Every add, remove and clear is announced, so the
    /// owning container and the tree follow the collection. Items added get Parent as parent.
    /// </summary>
    public class ObjectBrowserItemCollection : Collection<ObjectBrowserItem>
    {
        public event EventHandler<ItemAddEventArgs> OnItemAdding;
        public event EventHandler<ItemAddEventArgs> OnItemAdded;
        public event EventHandler<ItemRemoveEventArgs> OnItemRemoving;
        public event EventHandler<ItemRemoveEventArgs> OnItemRemoved;
        public event EventHandler<EventArgs> OnClear;

        /// <summary>
        /// The item that owns this collection; null for a list of search results.
        /// </summary>
        public ObjectBrowserItem Parent { get; set; }

        /// <summary>
        /// Adds the item; with sorted true it goes in at its place by text, as GetInsertionIndex
        /// gives it.
        /// </summary>
        public void Add(ObjectBrowserItem item, bool sorted)
        {
            if (sorted) Insert(GetInsertionIndex(this, item), item);
            else Add(item);
        }

        /// <summary>
        /// The index before the first item of the list whose text sorts after the item's text
        /// (case ignored), so items of equal text keep the order they came in.
        /// </summary>
        public static int GetInsertionIndex(IList items, ObjectBrowserItem item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ObjectBrowserItem other = items[i] as ObjectBrowserItem;
                if (other != null && string.Compare(other.Text, item.Text, StringComparison.OrdinalIgnoreCase) > 0) return i;
            }
            return items.Count;
        }

        protected override void InsertItem(int index, ObjectBrowserItem item)
        {
            // Appending is reported with index -1.
            ItemAddEventArgs e = new ItemAddEventArgs(item, index == Count ? -1 : index);
            if (OnItemAdding != null) OnItemAdding(this, e);
            if (item != null && Parent != null) item.Parent = Parent;
            base.InsertItem(index, item);
            if (OnItemAdded != null) OnItemAdded(this, e);
        }

        protected override void RemoveItem(int index)
        {
            ItemRemoveEventArgs e = new ItemRemoveEventArgs(this[index]);
            if (OnItemRemoving != null) OnItemRemoving(this, e);
            base.RemoveItem(index);
            if (OnItemRemoved != null) OnItemRemoved(this, e);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (OnClear != null) OnClear(this, EventArgs.Empty);
        }
    }
}
