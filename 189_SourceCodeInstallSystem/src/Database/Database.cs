/*
 * Builds a snapshot of a SQL Server database's schema by running catalog queries through DBQuery
 * and gathering the results into lists of tables, users, routines, functions, views and synonyms.
 * The result can be written out with Save or read back from XML with Load. The public constructor
 * fills every list in one pass, and each Get method opens its own queries against the same
 * connection string. Only GetTables receives the full flag, which decides whether table row data
 * is captured. Each Get method re-sorts its list by Name in .NET; LINQ's OrderBy is stable, so
 * where a query has an ORDER BY, that order only settles ties between equal names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SourceCode.Install.IO;
using SourceCode.Install.SQL;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class Database
    {
        /// <summary>
        /// Leaves every list null, so an instance built this way holds data only once a
        /// deserializer or a caller sets the properties.
        /// </summary>
        private Database()
        { }

        public Database(string connectionString, bool full = false)
        {
            Tables = GetTables(connectionString, full);
            StoredProcs = GetProcs(connectionString);
            Users = GetUsers(connectionString);
            Functions = GetFunctions(connectionString);
            Synonymns = GetSynomymn(connectionString);
            Views = GetViews(connectionString);
        }

        public List<Table> Tables { get; set; }
        public List<User> Users { get; set; }
        public List<StoredProc> StoredProcs { get; set; }
        public List<Function> Functions { get; set; }
        public List<View> Views { get; set; }
        public List<Synonymn> Synonymns { get; set; }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }

        public static Database Load(string xmlFile)
        {
            // Rebuilds the whole object graph from the XML file, including tables with their
            // columns, indexes, constraints and any captured rows.
            var serializer = new XmlSerializer(typeof(Database));
            var reader = new StreamReader(xmlFile);
            var target = (Database)serializer.Deserialize(reader);
            reader.Close();
            return target;
        }

        public static List<Synonymn> GetSynomymn(string connectionString)
        {
            var data = new List<Synonymn>();
            const string cmdText = "select name, base_object_name from sys.synonyms order by name";
            foreach (var row in DBQuery.RunQuery(cmdText, connectionString))
            {
                data.Add(new Synonymn(row["name"], row["base_object_name"]));
            }
            return data.OrderBy(t => t.Name).ToList();
        }

        public static List<StoredProc> GetProcs(string connectionString)
        {
            var data = new List<StoredProc>();
            // INFORMATION_SCHEMA.ROUTINES lists functions as well as procedures, so user functions
            // appear here and again in Functions.
            const string cmdText =
                @" SELECT ROUTINE_SCHEMA,  ROUTINE_NAME, ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES ORDER BY ROUTINE_SCHEMA, ROUTINE_NAME";
            foreach (var row in DBQuery.RunQuery(cmdText, connectionString))
            {
                data.Add(new StoredProc(row["ROUTINE_NAME"], row["ROUTINE_SCHEMA"], row["ROUTINE_DEFINITION"]));
            }
            // Sorting on name alone mixes schemas: dbo.Zeta and sales.Alpha come back as
            // sales.Alpha, then dbo.Zeta, and equal names keep the schema order from the SQL.
            return data.OrderBy(t => t.Name).ToList();
        }


        public static List<User> GetUsers(string connectionString)
        {
            var data = new List<User>();
            // Type S selects SQL users and type U selects Windows users, so roles, groups and
            // other kinds of principal are left out.
            const string cmdText =
                @" SELECT name, type_desc FROM sys.database_principals where (type='S' or type = 'U')";
            foreach (var row in DBQuery.RunQuery(cmdText, connectionString))
            {
                var name = row["name"];
                var roles = string.Empty;
                // This runs one extra query per user to find its role memberships, with the user
                // name passed as a parameter rather than placed in the SQL text.
                DBQuery.RunQuery(
                    "SELECT dp.name as RoleName FROM sys.sysusers us right JOIN  sys.database_role_members rm ON us.uid = rm.member_principal_id JOIN sys.database_principals dp ON rm.role_principal_id = dp.principal_id where us.name = @name",
                    connectionString, 5, true, CommandType.Text, new SqlParameter("@name", name))
                    .ForEach(r => { roles += r.FirstValue + ","; });
                // Each role is added with a trailing comma, which Trim then strips. Memberships
                // db_owner and db_datareader give "db_owner,db_datareader", and a user with no
                // roles gets an empty string; the roles follow the order the server returns them.
                roles = roles.Trim(',');
                data.Add(new User(name, row["type_desc"], roles));
            }
            return data.OrderBy(t => t.Name).ToList();
        }

        public static List<View> GetViews(string connectionString)
        {
            var data = new List<View>();
            const string cmdText =
                @" select TABLE_SCHEMA as 'SCHEMA', TABLE_NAME as Name, VIEW_DEFINITION as 'Definition' from INFORMATION_SCHEMA.VIEWS iv join sys.views v on v.name = iv.Table_Name";
            foreach (var row in DBQuery.RunQuery(cmdText, connectionString))
            {
                data.Add(new View(row["Name"], row["SCHEMA"], row["Definition"]));
            }
            return data.OrderBy(t => t.Name).ToList();
        }

        public static List<Function> GetFunctions(string connectionString)
        {
            var data = new List<Function>();
            // The LIKE filter on type_desc catches scalar, inline table-valued and table-valued
            // SQL functions, whose text comes from sys.sql_modules.
            const string cmdText =
                @" SELECT OBJECT_SCHEMA_NAME(m.object_id) as 'Schema',  name, definition, type_desc  FROM sys.sql_modules m INNER JOIN sys.objects o ON m.object_id = o.object_id WHERE type_desc like '%function%' ORDER BY 'Schema', name";
            foreach (var row in DBQuery.RunQuery(cmdText, connectionString))
            {
                data.Add(new Function(row["name"], row["Schema"], row["definition"]));
            }
            return data.OrderBy(t => t.Name).ToList();
        }

        public static List<Table> GetTables(string connection, bool full = false)
        {
            var tables = new List<Table>();
            // The query has no ORDER BY, and the columns are read by position, so the select list
            // must keep schema second and table name third.
            var queryResult = DBQuery.RunQuery("select TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME from INFORMATION_SCHEMA.TABLES", connection);
            foreach (var result in queryResult)
            {
                var schema = result[1].Value;
                var table = result[2].Value;
                // Closing brackets are doubled so each name stays inside its bracket quoting: a
                // table named a]b becomes [a]]b].
                var countResults = DBQuery.RunQuery($"SELECT 1 FROM [{schema.Replace("]", "]]")}].[{table.Replace("]", "]]")}]", connection);
                var rows = countResults.Count; // not used here
                // Each Table constructor runs its own column, index and constraint queries, plus a
                // row query when full is set, so the work grows with the number of tables.
                tables.Add(new Table(schema, table, connection, full));
            }

            // Table.Name is "schema.name", so this sort groups tables by schema first;
            // sales.Orders comes after dbo.Users.
            return tables.OrderBy(t => t.Name).ToList();
        }

        public override string ToString()
        {
            return "Database export";
        }
    }
}
