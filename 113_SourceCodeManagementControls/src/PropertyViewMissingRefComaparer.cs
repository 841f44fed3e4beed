/*
 * Treats two missing-reference nodes as equal when their underlying items share a name and a
 * namespace, ignoring case, so hash sets and distinct queries keep one node per referenced item.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Takes two missing-reference nodes as the same when their references name the same item.
    /// </summary>
    internal class PropertyViewMissingRefComaparer : IEqualityComparer<MemberRefNode>
    {
        public static readonly PropertyViewMissingRefComaparer Default = new PropertyViewMissingRefComaparer();

        public bool Equals(MemberRefNode x, MemberRefNode y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            // An item that is not an ITypedItem has a null namespace, so two such items with the
            // same name match.
            return StringComparer.OrdinalIgnoreCase.Equals(x.UnderlyingItem.Name, y.UnderlyingItem.Name)
                && StringComparer.OrdinalIgnoreCase.Equals(NamespaceOf(x), NamespaceOf(y));
        }

        public int GetHashCode(MemberRefNode obj)
        {
            // Only the name is hashed, so nodes that are equal always hash alike; a null name
            // hashes as empty.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.UnderlyingItem.Name ?? string.Empty);
        }

        private static string NamespaceOf(MemberRefNode node)
        {
            var item = node.UnderlyingItem as ITypedItem;
            return item == null ? null : item.Namespace;
        }
    }
}
