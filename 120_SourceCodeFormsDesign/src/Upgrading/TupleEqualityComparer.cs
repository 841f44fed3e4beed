/*
 * An equality comparer for two-item tuples. Two nulls are equal, and a null against a non-null is
 * unequal; otherwise Item1 and then Item2 are compared with their default comparers.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// Compares pairs item by item with each item type's default comparer.
    /// </summary>
    internal sealed class TupleEqualityComparer<T1, T2> : IEqualityComparer<Tuple<T1, T2>>
    {
        public bool Equals(Tuple<T1, T2> x, Tuple<T1, T2> y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return EqualityComparer<T1>.Default.Equals(x.Item1, y.Item1) && EqualityComparer<T2>.Default.Equals(x.Item2, y.Item2);
        }

        public int GetHashCode(Tuple<T1, T2> obj)
        {
            // Null hashes to 0; otherwise the Tuple's own hash, built from both items, is used.
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
