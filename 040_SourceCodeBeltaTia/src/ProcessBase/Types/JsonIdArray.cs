using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.BeltaTia.ProcessBase.Types
{
    /// <summary>
    /// A wrapper class around an array of Guids or an enumerable stream of JSON Keys.
    /// </summary>
    public sealed class JsonIdArray : DbArrayValue
    {
        /// <summary>
        /// Must match the single-column table type name in the database.
        /// </summary>
        protected override string SubType => "[Designer].[JsonIdArray]";

        readonly IEnumerable<Guid> _values;

        /// <summary>
        /// Basic constructor for our Id array
        /// </summary>
        public JsonIdArray(IEnumerable<Guid> values)
        {
            if(values == null)
                throw new ArgumentNullException(nameof(values));
            _values = values;
        }
        protected override DataTable GetRepresentativeTable()
        {
            var converter= new DataTable(SubType);
            converter.Columns.Add("Value", typeof(Guid));

            return converter;
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused across rows; consumers must read each row before advancing. An
            // empty sequence yields no rows.
            var ret = new object[1];
            foreach (var value in _values)
            {
                ret[0] = value;
                yield return ret;
            }
        }
    }
}
