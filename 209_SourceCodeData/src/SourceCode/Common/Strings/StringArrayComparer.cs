using System;
using System.Collections.Generic;

namespace SourceCode.Common.Strings
{
    /// <summary>
    /// The string array comparer.
    /// </summary>
    internal class StringArrayComparer : IComparer<string[]>
    {
        /// <summary>
        /// Initializes an instance of <see cref="T:SourceCode.Common.Strings.StringArrayComparer"/> class.
        /// </summary>
        internal StringArrayComparer()
        {

        }

        #region IComparer<string[]> Members

        /// <summary>
        /// Compares two overloaded input parameters.
        /// </summary>
        /// <param name="x">The first parameter.</param>
        /// <param name="y">The second parameter.</param>
        /// <returns>Negative result if the first parameter is less than the second parameter;
        /// Positive result if the first parameter is greater than the second parameter;
        /// 0 if the first parameter is equal to the second parameter.</returns>
        public int Compare(string[] x, string[] y)
        {
            if (x == null && y == null) return 0;
            // A null array orders before a non-empty one; against an empty array a null compares
            // equal.
            if (x == null && y.Length != 0) return -1;
            if (y == null && x.Length != 0) return 1;
            if (x == null || y == null) return 0;
            // Elements are compared in culture-sensitive order until the first difference; when
            // one array is a prefix of the other, the shorter array sorts first, e.g. {"a"} before
            // {"a","b"}.
            if (x.Length == 0 && y.Length == 0) return 0;

            int result = 0;
            int min = Math.Min(x.Length, y.Length);
            for (int i = 0; i < min; i++)
            {
                result = string.Compare(x[i], y[i], StringComparison.CurrentCulture);
                if (result != 0)
                    return result;
            }
            if (x.Length == y.Length) return result;
            if (x.Length < y.Length) return -1;
            return 1;
        }

        #endregion
    }
}
