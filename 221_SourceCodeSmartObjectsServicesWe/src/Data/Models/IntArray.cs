/*
 * Wraps a sequence of integers as a database array value of the single-column table type named in
 * SubType, yielding one row per integer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    internal class IntArray : DbArrayValue
    {
        private readonly IEnumerable<int> _values;

        protected override string SubType => "[WebAPI].[IntArray]";

        public IntArray(IEnumerable<int> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "Value", typeof(int) }
                }
            };
        }

        /// <summary>
        /// One array is reused and overwritten for each integer, so every row must be read before
        /// moving to the next one.
        /// </summary>
        public override IEnumerator<object[]> GetEnumerator()
        {
            var values = new object[1];
            return _values.Select(x =>
            {
                values[0] = x;
                return values;
            }).GetEnumerator();
        }
    }
}
