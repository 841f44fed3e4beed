using System;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Base of the tree view models: creates the node for each SharePoint item and tells when a node's children
    /// have loaded.
    /// </summary>
    public abstract class TreeControlModel : NotifyPropertyChangedBase
    {
        public event EventHandler ItemsLoaded;

        public TreeItem CreateTreeItem(SharePointInfo info)
        {
            var item = OnCreateTreeItem(info);
            if (item != null)
                item.Model = this;
            return item;
        }

        internal virtual TreeItem OnCreateTreeItem(SharePointInfo info)
        {
            return new TreeItem(info);
        }

        internal void OnItemsLoaded(TreeItem item)
        {
            ItemsLoaded?.Invoke(item, EventArgs.Empty);
        }
    }
}
