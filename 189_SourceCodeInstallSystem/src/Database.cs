/*
 * Builds a snapshot of a SQL Server database's user objects by running catalog queries through
 * DBQuery.RunQuery with a single connection string. The string constructor fills four lists in
 * turn: tables with row counts, stored procedures, synonyms, then indexes that are neither primary
 * keys nor unique. Each Get method replaces its list with a new one and adds one entry per result
 * row, with a dotted name built from the row's columns. The parameterless constructor leaves every
 * list null.
 */
using System;
using System.Collections.Generic;

using SourceCode.Install.SQL;

namespace SourceCode.Install.System
{
    [Serializable]
    public class Database
    {
        public List<Table> Tables
        {
            get; set;
        }

        public List<Index> Indexes
        {
            get;
            set;
        }

        public List<StoredProc> Procs
        {
            get; set;
        }

        public List<Synonymn> Synonymns
        {
            get; set;
        }

        public Database()
        {
        }

        public Database(string connectionString)
        {
            GetTables(connectionString);
            GetProcs(connectionString);
            GetSynomymn(connectionString);
            GetIndex(connectionString);
        }

        private void GetSynomymn(string connectionString)
        {
            Synonymns = new List<Synonymn>();
            // The name puts the second column (the base object) before the first (the synonym
            // name), joined by a dot.
            var results = DBQuery.RunQuery("select name, base_object_name from sys.synonyms order by name", connectionString);
            foreach (var result in results)
            {
                Synonymns.Add(new Synonymn
                {
                    Name = $"{result[1]}.{result[0]}"
                });
            }
        }

        private void GetIndex(string connectionString)
        {
            Indexes = new List<Index>();
            // Rows come back one per index column, so an index spanning two columns on table T
            // adds "T.IX" twice. Primary keys, unique indexes, unique constraints and tables
            // flagged is_ms_shipped are filtered out.
            var results = DBQuery.RunQuery(@" SELECT TableName = t.name, IndexName = ind.name FROM sys.indexes ind  INNER JOIN sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id  INNER JOIN sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id  INNER JOIN sys.tables t ON ind.object_id = t.object_id  WHERE ind.is_primary_key = 0 AND ind.is_unique = 0  AND ind.is_unique_constraint = 0 AND t.is_ms_shipped = 0  ORDER BY t.name, ind.name, ind.index_id, ic.index_column_id ", connectionString);
            foreach (var result in results)
            {
                Indexes.Add(new Index
                {
                    Name = $"{result[0].Value}.{result[1].Value}"
                });
            }
        }

        private void GetProcs(string connectionString)
        {
            Procs = new List<StoredProc>();
            // Names come out schema-qualified, such as "dbo.MyProc", sorted by schema and then by
            // procedure.
            var results = DBQuery.RunQuery("select sn.name, p.name from sys.procedures as [p] inner join sys.schemas as sn on p.schema_id = sn.schema_id order by sn.name, p.name", connectionString);
            foreach (var result in results)
            {
                Procs.Add(new StoredProc
                {
                    Name = $"{result[0].Value}.{result[1].Value}"
                });
            }
        }

        private void GetTables(string connection)
        {
            Tables = new List<Table>();
            var dbResults = DBQuery.RunQuery("select TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME from INFORMATION_SCHEMA.TABLES", connection);
            foreach (var result in dbResults)
            {
                var schema = result[1].Value;
                var tableName = result[2].Value;
                // The row count comes from fetching a constant for every row and counting the
                // results, so a 500-row table returns 500 rows here. Schema and table names are
                // bracket-quoted before they go into the SQL text.
                var innerResult = DBQuery.RunQuery($"SELECT 1 FROM {QuoteName(schema)}.{QuoteName(tableName)}", connection);
                int rows = innerResult.Count;

                Tables.Add(new Table
                {
                    Name = $"{result[0].Value}.{schema}.{tableName}",
                    Rows = rows
                });
            }
        }

        /// <summary>
        /// Wraps an identifier in square brackets and doubles any closing bracket, so "a]b" becomes
        /// "[a]]b]" and null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
