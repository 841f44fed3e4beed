using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.AssureSign.Extensions
{
    /// <summary>
    /// Fills result rows.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// A column the result table lacks is skipped; null is written as DBNull.
        /// </summary>
        public static DataRow SetValue(this DataRow row, string columnName, object value)
        {
            if (row.Table.Columns.Contains(columnName))
                row[columnName] = value ?? DBNull.Value;
            return row;
        }
    }
}
