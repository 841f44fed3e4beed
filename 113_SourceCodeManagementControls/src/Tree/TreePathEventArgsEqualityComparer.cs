using System.Collections.Generic;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Two notifications are the same when they name the same path.
    /// </summary>
    public sealed class TreePathEventArgsEqualityComparer : IEqualityComparer<TreePathEventArgs>
    {
        public static readonly TreePathEventArgsEqualityComparer Default = new TreePathEventArgsEqualityComparer();

        public bool Equals(TreePathEventArgs x, TreePathEventArgs y)
        {
            if (ReferenceEquals(x, y))
                return true;
            return x != null && y != null && x.Path.SameAs(y.Path);
        }

        public int GetHashCode(TreePathEventArgs obj)
        {
            object last = obj.Path.LastNode;
            return obj.Path.FullPath.Length ^ (last == null ? 0 : last.GetHashCode());
        }
    }
}
