using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Hosting.Runtime
{
    /// <summary>
    /// Represents cached indentity ids that are stored in a specific <see cref="DataTable"/> representation.
    /// </summary>
    /// <seealso cref="DbArrayValue" />
    internal sealed class CachedIdentityIdArrayValue : DbArrayValue
    {
        /// <summary>
        /// The cached identity ids.
        /// </summary>
        private readonly IEnumerable<int> _cachedIdentityIds;

        /// <summary>
        /// Gets the type of the user-defined table type.
        /// </summary>
        /// <returns>The type of the table type.</returns>
        protected override string SubType =>
            "[Identity].[IdentityIDBatch]";

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedIdentityIdArrayValue"/> class.
        /// </summary>
        /// <param name="cachedIdentityIds">The cached identity ids.</param>
        public CachedIdentityIdArrayValue(IEnumerable<int> cachedIdentityIds)
        {
            // The sequence is stored without being copied or enumerated, so it is read only when
            // the rows are enumerated and any change made to the source before then shows up in
            // the batch.
            _cachedIdentityIds = cachedIdentityIds;
        }

        /// <summary>
        /// Gets a representative data table that demonstrates the full schema of the associated user-defined table type.
        /// </summary>
        /// <returns>The representative data table.</returns>
        protected override DataTable GetRepresentativeTable()
        {
            // Column names and the int type must match the [Identity].[IdentityIDBatch] table
            // type, or the SQL Server table-valued parameter is rejected.
            return new DataTable
            {
                Columns =
                {
                    {"IdentityID", typeof (int)}
                }
            };
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator</returns>
        public override IEnumerator<object[]> GetEnumerator()
        {
            // Each id becomes a one-element row, in the same order as the single IdentityID
            // column.
            return _cachedIdentityIds.Select(x => new object[] {x}).GetEnumerator();
        }
    }
}
