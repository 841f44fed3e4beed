/*
 * Reads typed values from DataRow columns, treating DBNull and null cells as absent and passing
 * conversion to a TryParse on the cell value.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    static class DataRowExtensions
    {
        /// <summary>
        /// Returns default(T) for an empty cell or a failed conversion, but a column name that is
        /// not in the table still throws ArgumentOutOfRangeException from HasValue.
        /// </summary>
        internal static T GetValueOrDefault<T>(this DataRow dataRow, string columnName)
        {
            dataRow.TryParse(columnName, out T value);
            return value;
        }

        internal static bool HasValue(this DataRow dataRow, string columnName)
        {
            if (!dataRow.Table.Columns.Contains(columnName))
                throw new ArgumentOutOfRangeException("columnName");
            return dataRow[columnName] != DBNull.Value && dataRow[columnName] != null;
        }

        internal static bool TryParse<T>(this DataRow dataRow, string columnName, out T value)
        {
            var result = HasValue(dataRow, columnName);
            if (result)
                return dataRow[columnName].TryParse(out value);

            value = default(T);
            return false;
        }
    }
}
