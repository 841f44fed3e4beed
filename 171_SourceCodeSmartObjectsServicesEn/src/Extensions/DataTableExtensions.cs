/*
 * Sorts a DataTable by column and direction pairs. When there is something to sort it returns a
 * sorted copy built from the table's default view; for a null table or an empty or null map it
 * returns the input unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class DataTableExtensions
    {
        public static DataTable OrderBy(this DataTable table, IDictionary<string, string> orderBy)
        {
            if (table != null && orderBy != null && orderBy.Count > 0)
            {
                var sort = new StringBuilder();
                foreach (var o in orderBy)
                {
                    if (sort.Length > 0)
                    {
                        sort.Append(',');
                    }

                    // Each pair becomes "column direction" and the pairs are joined by commas, so
                    // {Name: ASC, Size: DESC} gives "Name ASC,Size DESC".
                    sort.Append(o.Key).Append(' ').Append(o.Value);
                }

                // The sort string stays set on the input table's DefaultView after the copy is
                // made.
                table.DefaultView.Sort = sort.ToString();
                return table.DefaultView.ToTable();
            }

            return table;
        }
    }
}
