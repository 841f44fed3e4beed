namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Extension methods for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Compares the string to another string for equality.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="comparator">The comparator.</param>
        /// <returns>
        /// True if the values match; otherwise, false.
        /// </returns>
        public static bool EqualsIgnoreCase(this string value, string comparator)
        {
            // Throws NullReferenceException if value is null. A null comparator returns false.
            return value.Equals(comparator, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
