/*
 * Turns a sequence of GUIDs into single-column rows, one per GUID, for a database array value
 * whose subtype name is SubType. The one column defined in GetRepresentativeTable matches the
 * single slot of each yielded row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.BeltaTia.SignalR.Types
{
    public sealed class JsonIdArray : DbArrayValue
    {
        private readonly IEnumerable<Guid> _values;

        protected override string SubType => "[Designer].[JsonIdArray]";

        public JsonIdArray(IEnumerable<Guid> values)
        {
            if(values == null)
                throw new ArgumentNullException(nameof(values));

            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            DataTable result = new DataTable(SubType);
            result.Columns.Add("Value", typeof(Guid));
            return result;
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // The same one-slot array is yielded for every GUID and overwritten on each step, so
            // each row must be read before moving on.
            object[] results = new object[1];

            foreach(Guid value in _values)
            {
                results[0] = value;
                yield return results;
            }
        }
    }
}
