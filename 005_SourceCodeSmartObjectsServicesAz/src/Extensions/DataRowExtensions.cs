/*
 * Writes a value into a data row only when the row's table has a column of that name; otherwise
 * the value is dropped without error.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class DataRowExtensions
    {
        public static void SetValue(this DataRow dataRow, string propertyName, object value)
        {
            if (dataRow.Table.Columns.Contains(propertyName))
            {
                dataRow[propertyName] = value;
            }
        }
    }
}
