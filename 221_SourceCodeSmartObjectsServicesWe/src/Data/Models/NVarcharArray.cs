/*
 * Wraps a sequence of strings as a database array value of the single-column table type named in
 * SubType, yielding one row per string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    internal class NVarcharArray : DbArrayValue
    {
        private readonly IEnumerable<string> _values;

        protected override string SubType => "[WebAPI].[NVarcharArray]";

        public NVarcharArray(IEnumerable<string> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "Value", typeof(string) }
                }
            };
        }

        /// <summary>
        /// One array is reused and overwritten for each string, so every row must be read before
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
