/*
 * Records the last expanded tree node as a path of child indices, and separately holds a selected
 * plugin.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public class UIState
    {
        private List<int> _expandedNodes;
        private int _selectedNodeIndex;

        private SourceCode.Workflow.Plugins.ObjectBrowser.IObjectBrowserPlugin _selectedPlugin;

        public UIState()
        {
            _selectedNodeIndex = -1;
            _selectedPlugin = null;     
            
            _expandedNodes = new List<int>();
        }

        public void ExpandedNode(TreeViewItem node)
        {
            // Only the latest expansion is kept, because the path is rebuilt from scratch on each
            // call. Example: a node at index 2 inside an item at index 0 of a top-level item gives
            // [2, 0, -1], innermost first.
            _expandedNodes.Clear();
            AddExpandedNodes(node);
        }

        private void AddExpandedNodes(TreeViewItem node)
        {
            _expandedNodes.Add(GetIndex(node));

            // The recursion climbs while the logical parent is a TreeViewItem, so it stops at the
            // top-level item.
            if (node.Parent is TreeViewItem)
            {
                AddExpandedNodes(node.Parent as TreeViewItem);
            }
        }

        private int GetIndex(TreeViewItem node)
        {
            if (node.Parent is TreeViewItem)
            {
                TreeViewItem parent = node.Parent as TreeViewItem;
                for (int i = 0; i < parent.Items.Count; i++)
                {
                    if ((parent.Items[i] as TreeViewItem).Equals(node))
                    {
                        return i;
                    }
                }
            }
            // A node whose parent is not a TreeViewItem, such as a top-level item, gets -1.
            return -1;
        }

        public SourceCode.Workflow.Plugins.ObjectBrowser.IObjectBrowserPlugin SelectedPlugin
        {
            get { return _selectedPlugin; }
            set { _selectedPlugin = value; }
        }

        public List<int> ExpandedNodes
        {
            get { return _expandedNodes; }
        }
    }
}
