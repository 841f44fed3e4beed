using System;
using System.Collections;
using System.Text;

namespace SourceCode
{
    /// <summary>
    /// Defines methods to support the comparison of objects for structural equality.
    /// </summary>
    public interface ITuple : IComparable
    {
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current instance.
        /// </summary>
        bool Equals(object other, IEqualityComparer comparer);

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        int CompareTo(object other, IComparer comparer);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        int GetHashCode(IEqualityComparer comparer);

        /// <summary>
        /// Returns a <see cref="String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents this instance.
        /// </returns>
        string ToString(StringBuilder sb);
    }
}
