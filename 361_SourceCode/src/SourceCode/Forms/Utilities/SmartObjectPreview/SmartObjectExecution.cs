using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities.SmartObjectPreview
{
    /// <summary>
    /// Smart Object Execution
    /// </summary>
    /// <seealso cref="SourceCode.Forms.Utilities.SmartObjectPreview.ISmartObjectExecution" />
    internal class SmartObjectExecution : ISmartObjectExecution
    {
        private Lazy<ISmartObjectClient> _smartObjectClientServer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectExecution" /> class.
        /// </summary>
        /// <param name="smartObjectClientServer">The smart object client server.</param>
        public SmartObjectExecution(Lazy<ISmartObjectClient> smartObjectClientServer)
        {
            _smartObjectClientServer = smartObjectClientServer;
        }

        /// <summary>
        /// Converts the property value to string.
        /// </summary>
        /// <param name="propertyType">Type of the property.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        internal string GetPropertyValueAsString(PropertyType propertyType, object value)
        {
            string returnValue = string.Empty;
            // Null and DBNull both become an empty string, so the preview never holds nulls.
            if (!(value is DBNull) && value != null)
            {
                switch (propertyType)
                {
                    case SourceCode.SmartObjects.Client.PropertyType.DateTime:
                        // The casts assume the raw value's type matches the declared property
                        // type, and throw otherwise.
                        var dateTime = (DateTime)value;
                        // Only full date-times are moved to UTC. A value of unspecified kind is
                        // treated as local time before conversion.
                        dateTime = dateTime.ToUniversalTime();
                        returnValue = dateTime.ToString(DateFormatStrings.DateTime, CultureInfo.InvariantCulture);
                        break;
                    case SourceCode.SmartObjects.Client.PropertyType.DateOnly:
                        // Date-only values are not converted, so the calendar day is not shifted
                        // by the time-zone offset.
                        dateTime = (DateTime)value;
                        returnValue = dateTime.ToString(DateFormatStrings.Date, CultureInfo.InvariantCulture);
                        break;
                    case SourceCode.SmartObjects.Client.PropertyType.TimeOnly:
                        returnValue = ((TimeSpan)value).ToString(TimeFormatStrings.Time, CultureInfo.InvariantCulture);
                        break;
                    default:
                        returnValue = value.ToString();
                        break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Executes the smart object list method.
        /// </summary>
        /// <param name="smoGuid">The smo unique identifier.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="includedColumnsFilter">The included columns filter.</param>
        /// <returns>SmartObjectExecutionResults as JSON</returns>
        public string SmartObjectListMethodExecution(System.Guid smoGuid, string methodName, int pageNumber, int pageSize, List<string> includedColumnsFilter = null)
        {
            var columns = _smartObjectClientServer.Value.GetDefaultListMethodReturnProperties(
                smoGuid,
                methodName);

            if (includedColumnsFilter != null && includedColumnsFilter.Count > 0)
            {
                // ToList takes a snapshot first, because removing from the list while enumerating
                // it would throw. Matching is by Name and case-sensitive, and filter names with no
                // matching column are ignored.
                columns.Where(c => !includedColumnsFilter.Contains(c.Name)).ToList().ForEach(c => columns.Remove(c));
            }

            // The column filter does not change the query. It only trims what is copied out.
            var results = _smartObjectClientServer.Value.ExecuteListDataTable(smoGuid, methodName, pageNumber, pageSize);

            var processedDataTable = new DataTable();

            processedDataTable.Clear();

            // Columns added by name alone are string columns, so every cell holds the text from
            // GetPropertyValueAsString.
            columns.ForEach(c => processedDataTable.Columns.Add(c.Name));

            foreach (DataRow row in results.Rows)
            {
                var newRow = processedDataTable.NewRow();
                foreach (var c in columns)
                {
                    // The source table is read by DisplayName but the output is keyed by Name. A
                    // display name missing from the results throws.
                    var value = row[c.DisplayName];

                    value = GetPropertyValueAsString(c.PropertyType, value);

                    newRow[c.Name] = value;
                }

                processedDataTable.Rows.Add(newRow);
            }

            var smoResult = new SmartObjectExecutionResults
            {
                Rows = processedDataTable,
                Columns = columns
            };

            // The table is serialized as an array of row objects keyed by column name.
            return JsonConvert.SerializeObject(smoResult);
        }
    }

    /// <summary>
    /// SmartObject Execution Results
    /// </summary>
    public class SmartObjectExecutionResults
    {
        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        public DataTable Rows { get; set; }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        public List<SmartObjectReturnColumn> Columns { get; set; }
    }

    /// <summary>
    /// SmartObject Return Column
    /// </summary>
    public class SmartObjectReturnColumn
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>
        /// The type of the property.
        /// </value>
        [JsonConverter(typeof(PropertyTypeConverter))]
        public SourceCode.SmartObjects.Client.PropertyType PropertyType { get; set; }
    }
}
