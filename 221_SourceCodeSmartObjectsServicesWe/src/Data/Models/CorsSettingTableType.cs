/*
 * Wraps a sequence of CORS settings as a database array value of the table type named in SubType,
 * turning each setting into a row of its type id and value; Id and LastModified are not sent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    internal class CorsSettingTableType : DbArrayValue
    {
        private readonly IEnumerable<CorsSetting> _values;

        protected override string SubType => "[WebAPI].[CorsSettingTableType]";

        public CorsSettingTableType(IEnumerable<CorsSetting> values)
        {
            _values = values;
        }

        /// <summary>
        /// The column order here must match the order in which GetEnumerator fills each row array.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "CORSTypeID", typeof(byte) },
                    { "Value", typeof(string) }
                }
            };
        }

        /// <summary>
        /// One two-element array is reused and overwritten for every setting, so each row must be
        /// consumed before advancing. Collecting the rows, for example with ToList, would give
        /// repeated references holding only the last setting.
        /// </summary>
        public override IEnumerator<object[]> GetEnumerator()
        {
            var values = new object[2];
            return _values.Select(x =>
            {
                values[0] = x.CorsTypeId;
                values[1] = x.Value;
                return values;
            }).GetEnumerator();
        }
    }
}
