/*
 * Compares items by their references. A RefBase and an IReferableItem that yields an equal
 * reference therefore count as the same key in hashed collections.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Visitors
{
    internal sealed class RefEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Single shared instance, and the private constructor leaves it as the only one.
        /// </summary>
        public static readonly RefEqualityComparer<T> Default = new RefEqualityComparer<T>();

        private RefEqualityComparer()
        {

        }

        public bool Equals(T x, T y)
        {
            RefBase leftItem = x as RefBase;
            RefBase rightItem = y as RefBase;

            if (leftItem == null && x is IReferableItem)
            {
                leftItem = ((IReferableItem)x).GetReference();
            }

            if (rightItem == null && y is IReferableItem)
            {
                rightItem = ((IReferableItem)y).GetReference();
            }

            if (leftItem == null && rightItem == null)
            {
                // Two items with no reference, including two nulls or two unrelated objects, are
                // treated as equal.
                return true;
            }
            else
            {
                if (leftItem == null || rightItem == null)
                {
                    return false;
                }
                else
                {
                    return leftItem.Equals(rightItem);
                }
            }
        }

        public int GetHashCode(T obj)
        {
            RefBase item = obj as RefBase;
            if (item == null && obj is IReferableItem)
            {
                item = ((IReferableItem)obj).GetReference();
            }

            if (item == null)
            {
                // Items without a reference all hash to 1, which matches Equals treating them as
                // equal.
                return 1;
            }

            return item.GetHashCode();
        }
    }
}
