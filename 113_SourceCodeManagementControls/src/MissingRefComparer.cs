using System;
using System.Collections.Generic;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Orders missing-reference nodes by the name of the item they refer to.
    /// </summary>
    internal class MissingRefComparer : IComparer<MemberRefNode>
    {
        public static readonly MissingRefComparer Default = new MissingRefComparer();

        public int Compare(MemberRefNode x, MemberRefNode y)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(x == null ? null : x.UnderlyingItem.Name, y == null ? null : y.UnderlyingItem.Name);
        }
    }
}
