using System;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Names the node of a tree model that changed by its path.
    /// </summary>
    public class TreePathEventArgs : EventArgs
    {
        public TreePathEventArgs()
            : this(TreePath.Empty)
        {
        }

        public TreePathEventArgs(TreePath path)
        {
            Path = path ?? throw new ArgumentNullException("path");
        }

        public TreePath Path { get; private set; }
    }
}
