/*
 * Wraps published objects as a database array value of the seven-column table type named in
 * SubType, one row per object; the SmartObject source, name and category fields and LastModified
 * are not sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    internal class PublishedObjectTableType : DbArrayValue
    {
        private readonly IEnumerable<PublishedObject> _values;

        protected override string SubType => "[WebAPI].[PublishedObjectTableType]";

        public PublishedObjectTableType(IEnumerable<PublishedObject> values)
        {
            _values = values;
        }

        /// <summary>
        /// This column order must match the indexes that GetEnumerator assigns, from
        /// SmartObjectGUID at 0 to RESTIsExcluded at 6.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "SmartObjectGUID", typeof(Guid) },
                    { "SmartObjectMethod", typeof(string) },
                    { "SmartObjectPrimaryKey", typeof(string) },
                    { "ODataIsIncluded", typeof(bool) },
                    { "ODataIsExcluded", typeof(bool) },
                    { "RESTIsIncluded", typeof(bool) },
                    { "RESTIsExcluded", typeof(bool) }
                }
            };
        }

        /// <summary>
        /// One seven-element array is reused and overwritten for each object, so each row must be
        /// consumed before advancing. Null GUIDs and flags are placed in the array as null.
        /// </summary>
        public override IEnumerator<object[]> GetEnumerator()
        {
            var values = new object[7];
            return _values.Select(x =>
            {
                values[0] = x.SmartObjectGUID;
                values[1] = x.SmartObjectMethod;
                values[2] = x.SmartObjectPrimaryKey;
                values[3] = x.ODataIsIncluded;
                values[4] = x.ODataIsExcluded;
                values[5] = x.RESTIsIncluded;
                values[6] = x.RESTIsExcluded;
                return values;
            }).GetEnumerator();
        }
    }
}
