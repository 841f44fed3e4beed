/*
 * Combines and renames ADO.NET DataTable contents. CrossJoin, UnionAll and LeftJoin each build a
 * new invariant-culture table from two inputs, while SetColumnAliases and SetColumnNames change a
 * table in place. The three combining methods share CloneDataColumn for the schema and fill rows
 * between BeginLoadData and EndLoadData with LoadDataRow(values, true), so loaded rows come out
 * accepted rather than Added. Row values are passed as positional ItemArray arrays, so the
 * result's column order must match the order in which values are concatenated. SetColumnAliases
 * writes captions that SetColumnNames can then turn into unique column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace SourceCode.Common.Utils
{
    /// <summary>
    /// Provides a set of utility methods for manipulating data.
    /// </summary>
    internal sealed class DataUtil
    {
        #region Constructors

        /// <summary>
        /// The private constructor keeps the class from being instantiated; every member is static.
        /// </summary>
        private DataUtil() { }

        #endregion

        #region Methods

        #region CrossJoin

        /// <summary>
        /// Performs cross table join query.
        /// </summary>
        /// <param name="firstTable">The first table.</param>
        /// <param name="secondTable">The second table.</param>
        /// <returns>A <see cref="T:System.Data.DataTable"/> object with the result of this operation.</returns>
        public static DataTable CrossJoin(DataTable firstTable, DataTable secondTable)
        {
            if (null == firstTable)
                throw new ArgumentNullException("firstTable");
            if (null == secondTable)
                throw new ArgumentNullException("secondTable");

            // The result takes the first table's name, whereas UnionAll and LeftJoin use fixed
            // names.
            DataTable result = new DataTable(firstTable.TableName);
            result.Locale = CultureInfo.InvariantCulture;

            // Copy columns
            for (int i = 0; i < firstTable.Columns.Count; i++)
            {
                result.Columns.Add(CloneDataColumn(firstTable.Columns[i]));
            }
            // Second-table columns follow the first table's, matching the order in which row
            // values are concatenated below. A clashing name gets the second table's name as a
            // prefix, so "Id" in a second table named "Orders" becomes "Orders_Id".
            for (int i = 0; i < secondTable.Columns.Count; i++)
            {
                DataColumn newColumn = CloneDataColumn(secondTable.Columns[i]);
                if (!result.Columns.Contains(newColumn.ColumnName))
                {
                    result.Columns.Add(newColumn);
                }
                else
                {
                    newColumn.ColumnName = secondTable.TableName + "_" + newColumn.ColumnName;
                    result.Columns.Add(newColumn);
                }
            }

            // If either table has no rows the Cartesian product is empty, so only the schema is
            // returned.
            if (firstTable.Rows.Count > 0 && secondTable.Rows.Count > 0)
            {
                // Copy rows
                result.BeginLoadData();
                // Each first-table row is paired with every second-table row, so 2 rows by 3 rows
                // give 6 result rows, grouped by first-table row.
                foreach (DataRow firstTableRow in firstTable.Rows)
                {
                    object[] values = firstTableRow.ItemArray;
                    foreach (DataRow secondTableRow in secondTable.Rows)
                    {
                        object[] secondTableValues = secondTableRow.ItemArray;
                        object[] newRow = new object[values.Length + secondTableValues.Length];
                        Array.Copy(values, 0, newRow, 0, values.Length);
                        Array.Copy(secondTableValues, 0, newRow, values.Length, secondTableValues.Length);
                        result.LoadDataRow(newRow, true);
                    }
                }
                result.EndLoadData();
            }

            return result;
        }

        /// <summary>
        /// Copies only the name, data type, AllowDBNull, Caption and ReadOnly. Expressions, default
        /// values and other column settings are not carried over. The clone belongs to no table, so
        /// it can be added to a new one.
        /// </summary>
        private static DataColumn CloneDataColumn(DataColumn column)
        {
            DataColumn result = new DataColumn(column.ColumnName, column.DataType);
            result.AllowDBNull = column.AllowDBNull;
            result.Caption = column.Caption;
            result.ReadOnly = column.ReadOnly;

            return result;
        }

        #endregion

        #region UnionAll

        /// <summary>
        /// Performs an UnionAll operation on the two tables.
        /// </summary>
        /// <param name="firstTable">The first table.</param>
        /// <param name="secondTable">The second table.</param>
        /// <returns>A <see cref="T:System.Data.DataTable"/> object with the result of this operation.</returns>
        public static DataTable UnionAll(DataTable firstTable, DataTable secondTable)
        {
            if (null == firstTable)
                throw new ArgumentNullException("firstTable");
            if (null == secondTable)
                throw new ArgumentNullException("secondTable");

            DataTable result = new DataTable("UnionAll");
            result.Locale = CultureInfo.InvariantCulture;

            // Only the first table's schema is used. Second-table rows are loaded by position, so
            // their columns are expected to line up with the first table's in order and type.
            DataColumn[] newColumns = new DataColumn[firstTable.Columns.Count];
            for (int i = 0; i < firstTable.Columns.Count; i++)
            {
                newColumns[i] = CloneDataColumn(firstTable.Columns[i]);
            }
            result.Columns.AddRange(newColumns);

            // Rows from the first table come first, then the second table's. Duplicates are kept,
            // so 2 rows and 3 rows give 5.
            if (firstTable.Rows.Count > 0 || secondTable.Rows.Count > 0)
            {
                result.BeginLoadData();
                foreach (DataRow firstRow in firstTable.Rows)
                    result.LoadDataRow(firstRow.ItemArray, true);
                foreach (DataRow secondRow in secondTable.Rows)
                    result.LoadDataRow(secondRow.ItemArray, true);
                result.EndLoadData();
            }

            return result;
        }
        #endregion

        #region LeftJoin

        /// <summary>
        /// Performs a LeftJoin operation on the two tables.
        /// </summary>
        /// <param name="firstTable">The first table.</param>
        /// <param name="secondTable">The second table.</param>
        /// <param name="columns">The columns to execute the left outer join.</param>
        /// <returns>A <see cref="T:System.Data.DataTable"/> object with the result of this operation.</returns>
        public static DataTable LeftJoin(DataTable firstTable, DataTable secondTable, params string[] columns)
        {
            if (null == firstTable)
                throw new ArgumentNullException("firstTable");
            if (null == secondTable)
                throw new ArgumentNullException("secondTable");
            // An empty column list is rejected with the same exception as a null one.
            if (null == columns || 0 == columns.Length)
                throw new ArgumentNullException("columns");

            DataTable result = new DataTable("LeftJoin");
            result.Locale = CultureInfo.InvariantCulture;

            // Copy columns
            for (int i = 0; i < firstTable.Columns.Count; i++)
            {
                result.Columns.Add(CloneDataColumn(firstTable.Columns[i]));
            }
            for (int i = 0; i < secondTable.Columns.Count; i++)
            {
                DataColumn newColumn = CloneDataColumn(secondTable.Columns[i]);
                // Unmatched left rows pad second-table columns with DBNull.
                newColumn.AllowDBNull = true;
                if (!result.Columns.Contains(newColumn.ColumnName))
                {
                    result.Columns.Add(newColumn);
                }
                else
                {
                    newColumn.ColumnName = secondTable.TableName + "_" + newColumn.ColumnName;
                    result.Columns.Add(newColumn);
                }
            }

            result.BeginLoadData();
            // This is a nested-loop join: every first-table row is tested against every
            // second-table row, so the cost grows with the product of the row counts. Each match
            // emits one joined row, so a key that matches three second-table rows yields three
            // result rows.
            foreach (DataRow firstRow in firstTable.Rows)
            {
                object[] firstValues = firstRow.ItemArray;
                bool found = false;
                foreach (DataRow secondRow in secondTable.Rows)
                {
                    bool equal = true;
                    // Each join column is looked up by name in both rows, so it must exist in both
                    // tables. Every listed column must match for two rows to join.
                    foreach (string column in columns)
                    {
                        if (!IsEqual(firstRow[column], secondRow[column]))
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                    {
                        found = true;
                        object[] secondValues = secondRow.ItemArray;
                        object[] join = new object[firstValues.Length + secondValues.Length];
                        Array.Copy(firstValues, 0, join, 0, firstValues.Length);
                        Array.Copy(secondValues, 0, join, firstValues.Length, secondValues.Length);
                        result.LoadDataRow(join, true);
                    }
                }
                // A first-table row with no match is still emitted once, with its values followed
                // by a null for each second-table column.
                if (!found)
                {
                    object[] secondValues = new object[secondTable.Columns.Count];
                    object[] join = new object[firstValues.Length + secondValues.Length];
                    Array.Copy(firstValues, 0, join, 0, firstValues.Length);
                    Array.Copy(secondValues, 0, join, firstValues.Length, secondValues.Length);
                    result.LoadDataRow(join, true);
                }
            }
            result.EndLoadData();

            return result;
        }

        /// <summary>
        /// A null or DBNull on either side never matches, so rows with missing keys fall to the
        /// unmatched branch. Other values are compared with Equals, so a boxed Int32 1 and an Int64
        /// 1 are not equal.
        /// </summary>
        private static bool IsEqual(object first, object second)
        {
            if (null == first || Convert.IsDBNull(first) || null == second || Convert.IsDBNull(second))
                return false;
            if (!first.Equals(second))
                return false;
            return true;
        }
        #endregion

        #region SetColumnAliases
        /// <summary>
        /// Sets the expression column aliases.
        /// </summary>
        /// <param name="srcTable">The source table which represents an object of the <see cref="T:System.Data.DataTable"/> class.</param>
        /// <param name="columnAliases">The collection of aliases for columns. Whereas, Key is a column name, the value is an alias to set.</param>
        public static void SetColumnAliases(DataTable srcTable, Dictionary<string, string> columnAliases)
        {
            if (null == srcTable) throw new ArgumentNullException("srcTable");
            if (null == columnAliases) throw new ArgumentNullException("columnAliases");

            if (srcTable.Columns.Count == 0)
                return;

            if (columnAliases.Count == 0)
                return;

            // Each key must name an existing column of srcTable. Only the caption changes here;
            // SetColumnNames is what sets column names.
            foreach (KeyValuePair<string, string> item in columnAliases)
            {
                srcTable.Columns[item.Key].Caption = item.Value;
            }
        }
        #endregion

        #region SetColumnNames

        /// <summary>
        /// Discovers the column names from columns captions and generates the column 
        /// names where the column names are unspecified or duplicates.
        /// </summary>
        /// <param name="srcTable">The source table which represents an object of the <see cref="T:System.Data.DataTable"/> class.</param>
        public static void SetColumnNames(DataTable srcTable)
        {
            if (null == srcTable)
                throw new ArgumentNullException("srcTable");
            int columnsCount = srcTable.Columns.Count;
            if (0 == columnsCount)
                return;

            SortedList<string, int> columnNames = new SortedList<string, int>(columnsCount, StringComparer.CurrentCultureIgnoreCase);
            int expressions = 0;
            int maxIndex = columnsCount;
            // Walking from the last column to the first makes the lowest index win each caption,
            // because the SortedList indexer overwrites; the comparer ignores case. maxIndex ends
            // at the first column that needs a new name (an empty caption or a later duplicate),
            // and expressions counts those duplicates. For example, captions "Id", "", "Id" give
            // Id->0, maxIndex 1 and expressions 1.
            for (int i = columnsCount - 1; i >= 0; i--)
            {
                string name = srcTable.Columns[i].Caption;
                if (!string.IsNullOrEmpty(name))
                {
                    int foundIndex;
                    if (columnNames.TryGetValue(name, out foundIndex))
                    {
                        maxIndex = Math.Min(maxIndex, foundIndex);
                        expressions++;
                    }
                    columnNames[name] = i;
                }
                else
                {
                    maxIndex = Math.Min(maxIndex, i);
                }
            }

            int uniqueIndex = 1;
            // Columns before maxIndex already own unique captions. Continuing the example, column
            // 1 gets "Column1" and column 2, whose caption belongs to column 0, gets "Id1". The
            // captions themselves are not rewritten; only the name map is.
            for (int i = maxIndex; i < srcTable.Columns.Count; i++)
            {
                string name = srcTable.Columns[i].Caption;
                if (string.IsNullOrEmpty(name))
                {
                    name = "Column";
                    // The returned counter lets the next empty caption start searching from the
                    // last number used instead of from 1.
                    uniqueIndex = GenerateUniqueName(columnNames, ref name, i, uniqueIndex);
                }
                else if (i != columnNames[name])
                    GenerateUniqueName(columnNames, ref name, i, 1);
                // else do nothing: Caption is set already
            }

            // Each column whose current name differs from its target first gets a temporary GUID
            // name. This way a rename in the next loop cannot collide with a name that another
            // column still holds, as when two columns swap names.
            Dictionary<int, string> oldNames = new Dictionary<int, string>();
            foreach (KeyValuePair<string, int> item in columnNames)
            {
                DataColumn column = srcTable.Columns[item.Value];
                if (!column.ColumnName.Equals(item.Key, System.StringComparison.CurrentCulture))
                {
                    oldNames[item.Value] = column.ColumnName;
                    column.ColumnName = Guid.NewGuid().ToString("N");
                }
            }
            // Each map entry belongs to exactly one column, so columnNames.Count equals the column
            // count, which serves as the bound below.
            foreach (KeyValuePair<string, int> item in columnNames)
            {
                string oldName;
                if (oldNames.TryGetValue(item.Value, out oldName))
                {
                    srcTable.Columns[item.Value].ColumnName = item.Key;
                    // Update all aliases in other expressions
                    if (expressions > 0)
                    {
                        for (int i = item.Value/*start from processed columns*/; i < columnNames.Count; i++)
                        {
                            // An expression column whose whole Expression is the old name of a
                            // renamed column is pointed at the new name. The expressions count
                            // limits how many such updates are made before the search stops.
                            if (!string.IsNullOrEmpty(srcTable.Columns[i].Expression) &&
                                srcTable.Columns[i].Expression.Equals(oldName, System.StringComparison.CurrentCulture))
                            {
                                srcTable.Columns[i].Expression = item.Key;
                                expressions--;
                                if (0 == expressions)
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends uniqueIndex, adding 1 on each try, to columnName until the case-insensitive map
        /// lacks the result; "Column" with Column1 taken yields "Column2". Records the new name for
        /// index and returns the number used.
        /// </summary>
        private static int GenerateUniqueName(SortedList<string, int> hash, ref string columnName, int index, int uniqueIndex)
        {
            while (true)
            {
                string newName = columnName + uniqueIndex.ToString(CultureInfo.CurrentCulture);
                if (!hash.ContainsKey(newName))
                {
                    columnName = newName;
                    hash.Add(newName, index);
                    return uniqueIndex;
                }
                uniqueIndex++;
                continue;
            }
        }

        #endregion
        #endregion
    }
}
