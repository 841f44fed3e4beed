/*
 * Equality comparer that treats two TypeRef values as equal when Name, DisplayName and Namespace
 * all match, ignoring case. It hashes upper-cased copies so that equal values hash alike. Default
 * is a shared instance.
 */
using SourceCode.ComponentModel;
using System;
using System.Collections.Generic;

namespace SourceCode.Management.Controls
{
    public class TypeRefNameNamespaceComparer : IEqualityComparer<TypeRef>
    {
        public static TypeRefNameNamespaceComparer Default = new TypeRefNameNamespaceComparer();

        #region IEqualityComparer<TypeRef> Members

        public bool Equals(TypeRef x, TypeRef y)
        {
            // Ordinal case-insensitive comparison. Neither argument nor the three strings of x may
            // be null, or the call throws.
            return
                x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase)
                && x.DisplayName.Equals(y.DisplayName, StringComparison.OrdinalIgnoreCase)
                && x.Namespace.Equals(y.Namespace, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(TypeRef obj)
        {
            // Equal references must hash alike; the strings are case-folded before hashing.
            return AdvancedMath.CalculateHashCode(Fold(obj.Name), Fold(obj.DisplayName), Fold(obj.Namespace));
        }

        private static string Fold(string value)
        {
            // Null stays null, and other strings are upper-cased with invariant rules.
            return value == null ? null : value.ToUpperInvariant();
        }

        #endregion
    }
}
