/*
 * Post-processes result tables. SortDataTable applies the package's OrderBy pairs through a
 * DataView and returns a new sorted table. RemoveFolderResults deletes the rows whose ContentType
 * cell reads "Folder", changing the table in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Data
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Sorts the data table.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        /// <param name="servicePackage">The service package.</param>
        /// <returns>The sorted datatable</returns>
        public static DataTable SortDataTable(this DataTable dataTable, ServicePackage servicePackage)
        {
            if (servicePackage.OrderByEnabled())
            {
                StringBuilder sortString = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in servicePackage.OrderBy)
                {
                    // Each pair becomes "Key Value, ". For example, {Title: ASC, ID: DESC} builds
                    // "Title ASC, ID DESC, ", and the later ToString call cuts the last two
                    // characters. This trim assumes at least one pair was appended.
                    sortString = sortString.Append($"{pair.Key} {pair.Value}, ");
                }

                DataView dv = new DataView(dataTable);
                var test = sortString.ToString(0, sortString.Length - 2);
                // Every column named in the sort expression must exist in the table, or the
                // DataView throws.
                dv.Sort = test;

                return dv.ToTable();
            }

            // The unsorted path hands back the same instance, not a copy.
            return dataTable;
        }

        /// <summary>
        /// Does a lookup on the content type and removes all the folders.
        /// </summary>
        /// <param name="resultTable">The result table.</param>
        /// <returns>The data table</returns>
        public static DataTable RemoveFolderResults(this DataTable resultTable)
        {
            if (resultTable.Rows.Count > 0)
            {
                List<DataRow> dRows = new List<DataRow>();
                foreach (DataRow row in resultTable.Rows)
                {
                    // A DBNull cell gives an empty string, so the IsNullOrEmpty test skips it. The
                    // table must have the ContentType column, or the indexer throws.
                    var contentType = (row[SharePointField.ContentType] == null) ? null : row[SharePointField.ContentType].ToString();
                    if (!string.IsNullOrEmpty(contentType) && contentType.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                    {
                        dRows.Add(row);
                    }
                }

                // Rows are removed only after the scan, because changing Rows inside its own
                // foreach would throw.
                foreach (var item in dRows)
                {
                    resultTable.Rows.Remove(item);
                }
            }

            return resultTable;
        }
    }
}
