using System;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Names the node of a tree view that was expanded or collapsed.
    /// </summary>
    public class TreeViewAdvEventArgs : EventArgs
    {
        public TreeViewAdvEventArgs(TreeNodeAdv node)
        {
            Node = node;
        }

        public TreeNodeAdv Node { get; private set; }
    }
}
