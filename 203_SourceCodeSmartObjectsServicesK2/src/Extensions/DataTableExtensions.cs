/*
 * Fills DataTable cells of one column type with a given value, either only where the cell is
 * DBNull or in every cell.
 */
using System;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class DataTableExtensions
    {
        public static void ReplaceValues<T>(this DataTable dataTable, T value, bool onlyDBNull = true)
        {
            // Only columns whose DataType is exactly T are touched; ReplaceValues(0) changes int
            // columns but not long ones.
            var columns = dataTable.Columns.OfType<DataColumn>().Where(i => i.DataType == typeof(T)).ToArray();

            foreach (DataRow row in dataTable.Rows)
            {
                foreach (var column in columns)
                {
                    if (!onlyDBNull || row[column] == DBNull.Value)
                        row[column] = value;
                }
            }
        }
    }
}
