using System;
using System.Text;

namespace SourceCode.Data
{
    /// <summary>
    /// Describes the mapping of a column in a rowset-like data object to another (such as when
    /// using <see cref="SqlBulkInsert"/>).
    /// </summary>
    public sealed class ColumnMapping : IEquatable<ColumnMapping>
    {
        /* Methods */

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnMapping"/> class.
        /// </summary>
        /// <param name="sourceOrdinal">The zero-based index of the source column.</param>
        /// <param name="destinationOrdinal">The zero-based index of the destination column.</param>
        public ColumnMapping(int sourceOrdinal, int destinationOrdinal)
        {
            // Exactly one of each pair (ordinal or name) identifies a column. Ordinal constructors
            // reject negatives because -1 is reserved to mean "look up by name instead".
            if (sourceOrdinal < 0)
                throw new ArgumentOutOfRangeException("sourceOrdinal");
            if (destinationOrdinal < 0)
                throw new ArgumentOutOfRangeException("destinationOrdinal");

            this.SourceOrdinal = sourceOrdinal;
            this.DestinationOrdinal = destinationOrdinal;
        }

        public ColumnMapping(string sourceName, int destinationOrdinal)
        {
            // Empty names are rejected as well as null, so a name-based side always carries a
            // non-empty name and ToString never prints an empty side.
            if (string.IsNullOrEmpty(sourceName))
                throw new ArgumentNullException("sourceName");
            if (destinationOrdinal < 0)
                throw new ArgumentOutOfRangeException("destinationOrdinal");

            // -1 marks the source as name-based. Equals, GetHashCode and ToString all branch on
            // this sentinel.
            this.SourceOrdinal = -1;
            this.SourceName = sourceName;
            this.DestinationOrdinal = destinationOrdinal;
        }

        public ColumnMapping(int sourceOrdinal, string destinationName)
        {
            if (sourceOrdinal < 0)
                throw new ArgumentOutOfRangeException("sourceOrdinal");
            if (string.IsNullOrEmpty(destinationName))
                throw new ArgumentNullException("destinationName");

            this.SourceOrdinal = sourceOrdinal;
            this.DestinationOrdinal = -1;
            this.DestinationName = destinationName;
        }

        public ColumnMapping(string sourceName, string destinationName)
        {
            if (string.IsNullOrEmpty(sourceName))
                throw new ArgumentNullException("sourceName");
            if (string.IsNullOrEmpty(destinationName))
                throw new ArgumentNullException("destinationName");

            this.SourceOrdinal = -1;
            this.SourceName = sourceName;
            this.DestinationOrdinal = -1;
            this.DestinationName = destinationName;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ColumnMapping);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ColumnMapping"/> is equal to the current instance.
        /// </summary>
        /// <param name="other">The <see cref="ColumnMapping"/> to compare with the current instance.</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current instance; otherwise, <see langword="false"/>.</returns>
        public bool Equals(ColumnMapping other)
        {
            if (other == null)
                return false;
            // Names compare case-insensitively, so "Id" -> 2 equals "ID" -> 2. Ordinals must match
            // exactly, so 0 -> "Name" never equals "Col0" -> "Name".
            return other.DestinationOrdinal == this.DestinationOrdinal && other.SourceOrdinal == this.SourceOrdinal && string.Equals(other.DestinationName, this.DestinationName, StringComparison.OrdinalIgnoreCase) && string.Equals(other.SourceName, this.SourceName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a hash code for this instance. 
        /// </summary>
        /// <returns>A hash code calculated from this instance.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same OrdinalIgnoreCase comparer as Equals, so mappings that are
            // equal hash alike. A null name contributes a fixed 7 or 11. For example, (1, 2)
            // hashes to 2*3 ^ 1*5 ^ 7 ^ 11 = 6 ^ 5 ^ 7 ^ 11 = 15.
            return this.DestinationOrdinal * 3 ^ this.SourceOrdinal * 5 ^ (this.DestinationName == null? 7 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.DestinationName) * 7) ^ (this.SourceName == null? 11 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.SourceName) * 11);
        }

        /// <summary>
        /// Converts the value of this instance to a <see cref="string"/>.
        /// </summary>
        /// <returns>A string that represents the current instance.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Prints the name when the ordinal is the -1 sentinel. For example, ("Id", 3) renders
            // as "Id : 3" and (0, "Key") as "0 : Key".
            if (this.SourceOrdinal < 0)
                builder.Append(this.SourceName);
            else
                builder.Append(this.SourceOrdinal);
            builder.Append(" : ");
            if (this.DestinationOrdinal < 0)
                builder.Append(this.DestinationName);
            else
                builder.Append(this.DestinationOrdinal);

            return builder.ToString();
        }

        /* Properties */

        /// <summary>
        /// Gets or sets the zero-based index of the source column, or <c>-1</c> if a name is used in <see cref="SourceName" />.
        /// </summary>
        /// <value>The zero-based index of the source column.</value>
        public int SourceOrdinal { get; private set; }

        /// <summary>
        /// Gets the name of the source column, or <see langword="null"/> if <see cref="SourceOrdinal" /> is used.
        /// </summary>
        /// <value>The name of the source column.</value>
        public string SourceName { get; private set; }

        /// <summary>
        /// Gets or sets the zero-based index of the destination column, or <c>-1</c> if a name is used in <see cref="DestinationName" />.
        /// </summary>
        /// <value>The zero-based index of the destination column.</value>
        public int DestinationOrdinal { get; private set; }

        /// <summary>
        /// Gets the name of the destination column, or <see langword="null"/> if <see cref="DestinationOrdinal" /> is used.
        /// </summary>
        /// <value>The name of the destination column.</value>
        public string DestinationName { get; private set; }
    }
}
