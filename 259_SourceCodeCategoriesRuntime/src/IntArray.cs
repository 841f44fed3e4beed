/*
 * Wraps a sequence of integers as a database array value of subtype [Category].[IntArray],
 * yielding one row per element with the int in the Value column.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Categories.Runtime
{
    public class IntArray : DbArrayValue
    {
        private readonly IEnumerable<int> _values;

        public IntArray(IEnumerable<int> values)
        {
            _values = values;
        }

        protected override string SubType { get { return "[Category].[IntArray]"; } }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns = { { "Value", typeof(int) } }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One four-slot buffer is reused for every row and only slot 0 is written, so each row
            // must be consumed before advancing to the next.
            var values = new object[4];
            return _values.Select(x =>
            {
                values[0] = x;
                return values;
            }).GetEnumerator();
        }
    }
}
