/*
 * Data source for the tree, addressed by TreePath. It answers questions about children, leaves and
 * expanded state, and raises change, insert, remove and structure events.
 */
using System;
using System.Collections;

namespace SourceCode.Management.Controls.Tree
{
    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);
        bool IsLeaf(TreePath treePath);

        bool IsExpanded(TreePath treePath);

        event EventHandler<TreeModelEventArgs> NodesChanged;
        event EventHandler<TreeModelEventArgs> NodesInserted;
        event EventHandler<TreeModelEventArgs> NodesRemoved;
        event EventHandler<TreePathEventArgs> StructureChanged;
    }
}
