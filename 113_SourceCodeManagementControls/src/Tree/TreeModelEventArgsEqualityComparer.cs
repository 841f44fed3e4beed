using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Two notifications are the same when they name the same path and the same children.
    /// </summary>
    public sealed class TreeModelEventArgsEqualityComparer : IEqualityComparer<TreeModelEventArgs>
    {
        public static readonly TreeModelEventArgsEqualityComparer Default = new TreeModelEventArgsEqualityComparer();

        public bool Equals(TreeModelEventArgs x, TreeModelEventArgs y)
        {
            if (ReferenceEquals(x, y))
                return true;
            return x != null && y != null && x.Path.SameAs(y.Path) && x.Children.SequenceEqual(y.Children);
        }

        public int GetHashCode(TreeModelEventArgs obj)
        {
            return TreePathEventArgsEqualityComparer.Default.GetHashCode(obj) ^ obj.Children.Length;
        }
    }
}
