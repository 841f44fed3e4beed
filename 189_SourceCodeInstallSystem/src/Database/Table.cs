/*
 * Captures one table's structure, and optionally its contents, by querying INFORMATION_SCHEMA and
 * the sys catalog views through DBQuery. The public constructor records the qualified name and
 * then calls the four private loaders in turn. Each loader sends its own query to the given
 * connection string, passing the names either as parameters or, where a name must appear as an
 * identifier, escaped inside brackets. Columns, indexes and constraints are each sorted by name
 * before being stored, while rows keep the order the server returns them in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.SQL;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class Table
    {
        /// <summary>
        /// Leaves every list null; the constructor below is the only one that fills them.
        /// </summary>
        private Table()
        { }

        public Table(string schema, string name, string connection, bool full = false)
        {
            // The name joins schema and table, for example dbo.Orders, and Database.GetTables
            // sorts tables on this value.
            Name = $"{schema}.{name}";
            Columns = GetColumns(schema, name, connection);
            Indexes = GetIndexes(schema, name, connection);
            Constraints = GetConstraints(schema, name, connection);
            // The full flag only reaches GetRows; without it Rows is an empty list rather than
            // null.
            Rows = GetRows(schema, name, connection, full);
        }

        public List<Index> Indexes { get; set; }
        public List<Constraint> Constraints { get; set; }
        public string Name { get; set; }
        public List<Column> Columns { get; set; }
        public List<string> Rows { get; set; }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }

        private static List<string> GetRows(string schema, string name, string connection, bool full = false)
        {
            var rows = new List<string>();
            if (full == false) return rows;

            // This table is excluded from the full export.
            if (schema.Equals("Hostserver", StringComparison.OrdinalIgnoreCase) &&
                name.Equals("Configuration", StringComparison.OrdinalIgnoreCase)) return rows;

            // Identifiers cannot be passed as SQL parameters, so the names are placed into the
            // text with each ] doubled to stay inside the brackets.
            const string sql = @"SELECT * FROM [{0}].[{1}]";
            var result = DBQuery.RunQuery(string.Format(sql, schema.Replace("]", "]]"), name.Replace("]", "]]")), connection);
            foreach (var r in result)
            {
                // Each row becomes one string through the row object's ToString, and every row of
                // the table is read, with no limit or paging.
                rows.Add(r.ToString());
            }
            return rows;
        }


        private static List<Column> GetColumns(string schema, string name, string connection)
        {
            // Ordering by name, both here and again below, means the stored list does not keep the
            // columns' position in the table.
            const string sql =
                "select * from INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @name ORDER BY COLUMN_NAME";
            var columns = new List<Column>();
            var queryResultRow = DBQuery.RunQuery(sql, connection, 5, true, CommandType.Text,
                new SqlParameter("@schema", schema), new SqlParameter("@name", name));
            foreach (var row in queryResultRow)
            {
                var type = row["DATA_TYPE"];
                var cml = row["CHARACTER_MAXIMUM_LENGTH"];
                // A character length is added to the type. nvarchar with length 50 becomes
                // "nvarchar (50)", and a MAX column, which SQL Server reports as -1, becomes
                // "nvarchar (-1)". When the length comes back null or empty, the bare type is
                // kept.
                if (!string.IsNullOrEmpty(cml))
                {
                    type = $"{type} ({cml})";
                }
                // Only the text YES, in any case, marks a column nullable; any other value gives
                // false.
                columns.Add(new Column(row["COLUMN_NAME"],
                    type,
                    row["IS_NULLABLE"].Equals("YES", StringComparison.InvariantCultureIgnoreCase)));
            }
            columns = columns
                .OrderBy(c => c.Name)
                .ToList();
            return columns;
        }

        private static List<Constraint> GetConstraints(string schema, string name, string connection)
        {
            // Returns one row per named constraint, with types such as PRIMARY KEY, FOREIGN KEY,
            // UNIQUE or CHECK; the columns each constraint covers are not captured.
            const string sql =
                @" SELECT* FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @name AND TABLE_SCHEMA = @schema";
            var constraints = new List<Constraint>();
            // The parameters are matched by name, so their order here need not follow the SQL
            // text.
            var queryResultRow = DBQuery.RunQuery(sql, connection, 5, true, CommandType.Text,
                new SqlParameter("@name", name), new SqlParameter("@schema", schema));
            foreach (var row in queryResultRow)
            {
                constraints.Add(new Constraint(row["CONSTRAINT_NAME"], row["CONSTRAINT_TYPE"]));
            }
            constraints = constraints
                .OrderBy(c => c.Name)
                .ToList();
            return constraints;
        }

        private static List<Index> GetIndexes(string schema, string name, string connection)
        {
            // Yields one row per key column of each index on the table. The inner join to
            // index_columns drops heaps, which have an entry in sys.indexes but no key columns.
            const string sql =
                @"SELECT TableName = t.name, IndexName = ind.name, IndexId = ind.index_id, ColumnId = ic.index_column_id,  ColumnName = col.name, ind.*, ic.*, col.* FROM " +
                @"sys.indexes ind INNER JOIN sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id  " +
                @"INNER JOIN sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id INNER JOIN " +
                @"sys.tables t ON ind.object_id = t.object_id " +
                @"WHERE" +
                @" t.name = @name AND OBJECT_SCHEMA_NAME(t.object_id) = @schema" +
                @" ORDER BY t.name, ind.name, ind.index_id, ic.index_column_id;";


            var indexes = new List<Index>();
            var queryResultRow = DBQuery.RunQuery(sql, connection, 5, true, CommandType.Text,
                new SqlParameter("@name", name), new SqlParameter("@schema", schema));
            foreach (var row in queryResultRow)
            {
                var indexName = row["IndexName"];
                var columnName = row["ColumnName"];
                // Rows for the same index are merged by name into a single Index, whose Columns
                // grows into a comma-separated list.
                var existingIndex = indexes.FirstOrDefault(x => x.Name == indexName);

                if (existingIndex == null)
                {
                    indexes.Add(new Index(row["IndexName"], row["ColumnName"]));
                }
                else
                {
                    // The new column is appended, and the list is then split, sorted
                    // alphabetically and rejoined, so key order is lost. Rows for an index with
                    // columns Zip and then City give "Zip" first and then "City,Zip".
                    var combined = existingIndex.Columns + "," + columnName;
                    var final = string.Empty;
                    var orderColumns = combined.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    orderColumns.OrderBy(x => x).ToList().ForEach(v => { final += v + ","; });
                    existingIndex.Columns = final.Trim(',');
                }
            }
            indexes = indexes
                .OrderBy(c => c.Name)
                .ToList();
            return indexes;
        }
    }
}
