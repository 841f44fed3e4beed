/*
 * Extension that finds and selects a tree item by name in a SelectableTreeListView. It searches
 * depth first through the item containers, matching TreeItem names without regard to case. The
 * first match is selected and its container is returned. To reach nested items, it expands each
 * container that has children, so the searched branches stay expanded. The result is null when the
 * name is null or nothing matches.
 */
#region using

using SourceCode.Management.CustomControls;
using System;
using System.Linq;
using System.Windows.Controls;

#endregion using

namespace SourceCode.Management.Controls
{
    public static class SelectableTreeListViewExtension
    {
        #region Extensionmethodes
        public static TreeViewItem SelectItem(this SelectableTreeListView tree, string name)
        {
            // A null name matches nothing and returns null without touching the tree.
            if (name == null) return null;
            var node = GetCollectionItem(tree.ItemContainerGenerator, name);
            return node;
        }
        #endregion

        #region Helpermethodes
        private static TreeViewItem GetCollectionItem(ItemContainerGenerator generator, string name)
        {
            TreeViewItem node = null;
            // Only items of type TreeItem are examined; items of other types at this level are
            // skipped.
            foreach (var item in generator.Items.OfType<TreeItem>())
            {
                var itemContainer = (TreeViewItem)generator.ContainerFromItem(item);
                if (TrySelectItem(itemContainer, item, name))
                {
                    node = itemContainer;
                    break;
                }
                if (itemContainer?.Items.Count > 0)
                {
                    // Expanding and forcing layout synchronously on the container's thread makes
                    // WPF generate the child containers before the recursive search reads them.
                    // Without this, ContainerFromItem would return null for the children.
                    itemContainer.Dispatcher.Invoke((Action)(() =>
                    {
                        itemContainer.IsExpanded = true;
                        itemContainer.UpdateLayout();
                    }));
                    // Searches the children before moving on to the next sibling, and stops at the
                    // first match found below.
                    node = GetCollectionItem(itemContainer.ItemContainerGenerator, name);
                    if (node != null)
                    {
                        break;
                    }
                }
            }
            return node;
        }

        private static bool TrySelectItem(TreeViewItem itemContainer, TreeItem item, string name)
        {
            var selected = false;
            // A null container has nothing to select yet, so the item is skipped.
            if (itemContainer != null && item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                itemContainer.Dispatcher.Invoke((Action)(() => itemContainer.IsSelected = true));
                selected = true;
            }
            return selected;
        }
        #endregion
    }
}
