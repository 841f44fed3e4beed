using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A node of the SharePoint item trees: the item it shows, its parent and its children.
    /// </summary>
    public class TreeItem : NotifyPropertyChangedBase
    {
        private TreeItemCollection _items;

        public TreeItem()
        {
            _items = new TreeItemCollection(this);
        }

        public TreeItem(SharePointInfo info) : this()
        {
            InfoItem = info;
        }

        public TreeItem(SharePointInfo info, TreeControlModel model) : this(info)
        {
            Model = model;
        }

        public SharePointInfo InfoItem { get; private set; }

        public string Name
        {
            get { return InfoItem?.Name; }
        }

        public TreeItem Parent { get; internal set; }

        public TreeControlModel Model { get; internal set; }

        /// <summary>
        /// A collection set whole (after an asynchronous load) takes this node as the parent of its items.
        /// </summary>
        public TreeItemCollection Items
        {
            get { return _items; }
            set
            {
                foreach (var item in value)
                    item.Parent = this;
                _items = value;
                NotifyPropertyChanged("Items");
            }
        }

        internal virtual void Expand()
        {
        }

        protected void ItemsFinishedLoading()
        {
            Model?.OnItemsLoaded(this);
        }

        /// <summary>
        /// All the nodes of type T below this one, depth first.
        /// </summary>
        public IEnumerable<T> GetAllItems<T>() where T : TreeItem
        {
            foreach (var item in Items.ToList())
            {
                if (item is T found)
                    yield return found;
                foreach (var child in item.GetAllItems<T>())
                    yield return child;
            }
        }
    }
}
