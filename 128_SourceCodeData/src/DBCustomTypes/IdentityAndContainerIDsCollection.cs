/*
 * Turns a sequence of integers into a database array value by giving the table type name, a
 * one-column integer table layout, and one single-element row per integer.
 */
namespace SourceCode.Data.DBCustomTypes
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// IdentityAndContainerIdsCollection custom type
    /// </summary>
    public class IdentityAndContainerIDsCollection : DbArrayValue
    {
        private readonly IEnumerable<int> _values;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityAndContainerIDsCollection"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public IdentityAndContainerIDsCollection(IEnumerable<int> values)
        {
            _values = values;
        }

        /// <inheritdoc/>
        protected override string SubType
        {
            get { return "[Authorization].[IdentityContainerIDsTable]"; }
        }

        /// <inheritdoc/>
        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is shared by every row and overwritten on each step, so a caller must read
            // a row before advancing: for values 5 then 7, the first row holds 5 and the same
            // array then holds 7.
            object[] values = new object[1];
            return _values.Select(x =>
            {
                values[0] = x;
                return values;
            }).GetEnumerator();
        }

        /// <inheritdoc/>
        protected override DataTable GetRepresentativeTable()
        {
            var table = new DataTable();
            try
            {
                table.Columns.Add("ID", typeof(int));
            }
            catch
            {
                // Disposes the table if adding the column fails, then rethrows the original
                // exception.
                table.Dispose();
                throw;
            }

            return table;
        }
    }
}
