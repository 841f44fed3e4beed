/*
 * Wraps a sequence of byte arrays so it can be sent to the database as rows of a one-column table
 * whose type name is given by SubType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.BeltaTia.ProcessBase.Types
{
    /// <summary>
    /// An enumerable array of SHA-1 hashes to send to the DB.
    /// </summary>
    public sealed class Sha1Array : DbArrayValue
    {
        protected override string SubType => "[Designer].[Sha1Array]";

        private readonly IEnumerable<byte[]> _values;

        /// <summary>
        /// Basic constructor for our hash array
        /// </summary>
        public Sha1Array(IEnumerable<byte[]> values)
        {
            // Only null is rejected; an empty sequence is accepted and simply yields no rows.
            if(values == null)
                throw new ArgumentNullException(nameof(values));
            // The sequence is stored, not copied, so a deferred query runs only when GetEnumerator
            // is enumerated.
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            var converter= new DataTable(SubType);
            converter.Columns.Add("Value", typeof(byte[]));

            return converter;
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // A single row array is reused and overwritten on every step, so a consumer that keeps
            // rows must copy them before advancing.
            var ret = new object[1];
            foreach (var value in _values)
            {
                ret[0] = value;
                yield return ret;
            }
        }
    }
}
