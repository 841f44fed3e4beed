/*
 * Wraps a sequence of GUIDs as a database array value of the single-column table type named in
 * SubType, yielding one row per GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    internal class GuidArray : DbArrayValue
    {
        private readonly IEnumerable<Guid> _values;

        protected override string SubType => "[WebAPI].[GuidArray]";

        public GuidArray(IEnumerable<Guid> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "Value", typeof(Guid) }
                }
            };
        }

        /// <summary>
        /// One array is reused and overwritten for each GUID, so every row must be read before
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
