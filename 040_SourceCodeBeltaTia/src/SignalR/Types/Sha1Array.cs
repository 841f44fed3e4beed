/*
 * Turns a sequence of byte arrays into single-column binary rows for a database array value named
 * by SubType. The stored sequence is only enumerated when GetEnumerator runs, not when the object
 * is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.BeltaTia.SignalR.Types
{
    public sealed class Sha1Array : DbArrayValue
    {
        private readonly IEnumerable<byte[]> _values;

        protected override string SubType => "[Designer].[Sha1Array]";

        public Sha1Array(IEnumerable<byte[]> values)
        {
            if(values == null)
                throw new ArgumentNullException(nameof(values));

            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            DataTable result = new DataTable(SubType);
            result.Columns.Add("Value", typeof(byte[]));
            return result;
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One slot array is reused and overwritten for every value, and a null element yields
            // a row holding null.
            object[] results = new object[1];

            foreach(byte[] value in _values)
            {
                results[0] = value;
                yield return results;
            }
        }
    }
}
