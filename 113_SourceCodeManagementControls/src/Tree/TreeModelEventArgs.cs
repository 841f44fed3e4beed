namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Names the children of one node of a tree model that were inserted, removed or changed, and
    /// where they stand among its children when that is known.
    /// </summary>
    public class TreeModelEventArgs : TreePathEventArgs
    {
        public TreeModelEventArgs(TreePath parent, object[] children)
            : this(parent, null, children)
        {
        }

        public TreeModelEventArgs(TreePath parent, int[] indices, object[] children)
            : base(parent)
        {
            Indices = indices ?? new int[0];
            Children = children ?? new object[0];
        }

        public object[] Children { get; private set; }

        public int[] Indices { get; private set; }
    }
}
