/*
 * Wraps a sequence of strings as a database array value of subtype [Category].[NVarCharArray],
 * yielding one row per element with the string in the Value column.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Categories.Runtime
{
    public class NVarcharArray : DbArrayValue
    {
        private readonly IEnumerable<string> _values;

        public NVarcharArray(IEnumerable<string> values)
        {
            _values = values;
        }

        protected override string SubType { get { return "[Category].[NVarCharArray]"; } }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns = { { "Value", typeof(string) } }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // Every row returned is this same array with only slot 0 set, so each row must be read
            // before moving on. A null string is stored as is.
            var values = new object[4];
            return _values.Select(x =>
            {
                values[0] = x;
                return values;
            }).GetEnumerator();
        }
    }
}
