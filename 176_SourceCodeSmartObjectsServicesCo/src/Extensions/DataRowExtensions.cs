using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="DataRow"/> extensions.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Assigns the specified value to the named column, checks if the column exists,
        /// if value is null makes it set as <see cref="DBNull.Value"/>.
        /// </summary>
        /// <param name="row">The <see cref="DataRow"/>.</param>
        /// <param name="columnName">Name of the column where the value will be assigned.</param>
        /// <param name="value">The value to be assigned to the column.</param>
        public static void SetValue(this DataRow row, string columnName, object value)
        {
            // A missing row or blank column name throws a BrokerException rather than an
            // ArgumentException.
            Requires.NotNull(row, "row");
            Requires.NotNullOrWhiteSpace(columnName, "columnName");

            // Unknown column names are skipped silently, so a misspelt name never raises an error.
            if (!row.Table.Columns.Contains(columnName))
            {
                return;
            }

            if (value != null)
            {
                row[columnName] = value;
            }
            else
            {
                // DataRow columns cannot hold a CLR null, so null is stored as DBNull.Value.
                row[columnName] = DBNull.Value;
            }
        }

    }
}
