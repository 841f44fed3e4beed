using System.Collections.Generic;
using System.Windows.Forms;

namespace SourceCode.Common
{
    /// <summary>
    /// Compares the texts of two <see cref="T:System.Windows.Forms.TreeNode"/> objects.
    /// </summary>
    internal class TreeNodeComparer : IComparer<TreeNode>
    {
        #region IComparer<TreeNode> Members

        /// <summary>
        /// Compares the texts of two TreeNode objects.
        /// </summary>
        /// <param name="x">First TreeNode to compare.</param>
        /// <param name="y">Second TreeNode to compare.</param>
        /// <returns>Less than zero if x is less than y. Zero if x equals y. Greater than zero if x is greater than y.</returns>
        public int Compare(TreeNode x, TreeNode y)
        {
            // Null nodes sort before any non-null node, so a list holding nulls can still be
            // sorted without an exception.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            // Culture-sensitive and case-sensitive, so node order follows the current UI culture
            // rather than ordinal code points.
            return string.Compare(x.Text, y.Text, System.StringComparison.CurrentCulture);
        }

        #endregion
    }
}
