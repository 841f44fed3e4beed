/*
 * Drops a SQL Server schema together with the objects in it. Check reports true while a schema of
 * the given name exists. Execute sends one batch built by BuildQuery, with the name bound as
 * @schemaName. The batch removes objects in an order that lets each DROP succeed: procedures,
 * check constraints, views that reference other views, remaining views, foreign keys, tables,
 * user-defined types, and finally the schema. Each step concatenates one statement per matching
 * row into @sql and runs it with sp_executesql.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Database
{
    public class DropSqlSchema : AnalyzableAction
	{
        public class Tokens : SqlTokenPayload
        {
            [InputParameter(nameof(Schema))]
            [Required]
            public string Schema { get; set; }
        }

        public readonly Tokens InputTokens = new Tokens();

        /// <summary>
        /// Parameters come from the token payload, so the schema name and connection string
        /// declared there are what Populate fills.
        /// </summary>
        public override TargetParameterCollection TargetParameters => this.InputTokens.TargetParameters;

        public override bool Check()
        {
            // The query yields a row only when the schema exists, so a non-empty result makes
            // Check return true.
            var query = "IF EXISTS (SELECT 1 FROM sys.schemas WHERE name = @schemaName) SELECT 1 ";
            var schemaParameter = new SqlParameter { ParameterName = "@schemaName", Value = InputTokens.Schema };
            return !DBQuery.RunQuery(query, InputTokens.ConnectionString, commandType: CommandType.Text, parameters: new[] { schemaParameter }).Empty;
        }

        public override bool Execute()
        {
            var schemaParameter = new SqlParameter { ParameterName = "@schemaName", Value = InputTokens.Schema };
            // The schema name goes in only as a parameter; every object name in the generated DROP
            // statements is read from catalog views on the server.
            DBQuery.RunQuery(this.BuildQuery(), InputTokens.ConnectionString, commandType: CommandType.Text, parameters: new[] { schemaParameter });

            // DBQuery reports errors through LastException rather than by throwing, so a non-empty
            // value is the failure signal.
            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.WriteError($"Could not execute: {DBQuery.LastException}");

                return false;
            }

            return true;
        }

        public override bool Populate(Targets.Target target)
        {
            return this.InputTokens.Load(target);
        }

        private string BuildQuery()
        {
            var script = new StringBuilder();

            // Resolving the ID once lets every later step filter catalog views by schema_id. A
            // schema that does not exist gives NULL, and then no filter matches anything.
            script.AppendLine("DECLARE @schemaID int = SCHEMA_ID(@schemaName)");
            script.AppendLine("DECLARE @linefeed char(1) = char(10)");
            script.AppendLine("DECLARE @sql nvarchar(max)");
            // @sql starts as a T-SQL comment, and each SELECT appends a line feed plus one DROP
            // per row. With no matching rows only the comment runs, which does nothing.
            script.AppendLine("SET @sql = '--Drop Procedure(s)'");
            script.AppendLine("SELECT");
            // Within each step, rows are ordered newest first by creation and then modification
            // date, so later objects are dropped before older ones.
            script.AppendLine(" @sql = @sql + @linefeed + 'DROP PROCEDURE [' + SCHEMA_NAME(schema_id) + '].[' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.procedures");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("ORDER BY");
            script.AppendLine(" create_date DESC,");
            script.AppendLine(" modify_date DESC");
            script.AppendLine("EXEC sp_executesql @sql");
            script.AppendLine("SET @sql = '--Drop Constraint(s)'");
            script.AppendLine("SELECT");
            // Check constraints are dropped through ALTER TABLE on their parent table, which is
            // found by parent_object_id.
            script.AppendLine(" @sql = @sql + @linefeed +'ALTER TABLE [' + SCHEMA_NAME(schema_id) + '].[' + OBJECT_NAME(parent_object_id ) + '] DROP CONSTRAINT [' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.check_constraints");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("ORDER BY");
            script.AppendLine(" create_date DESC,");
            script.AppendLine(" modify_date DESC");
            script.AppendLine("EXEC sp_executesql @sql");
            // The dependency pass drops every view that references another view of the schema,
            // deepest first. The plain view drop below then only meets views that no longer have
            // dependants.
            script.AppendLine(BuildViewsOrderedDependencyList());
            script.AppendLine("SET @sql = '--Drop View(s)'");
            script.AppendLine("SELECT");
            script.AppendLine(" @sql = @sql + @linefeed +'DROP VIEW [' + SCHEMA_NAME(schema_id) + '].[' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.views");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("ORDER BY");
            script.AppendLine(" create_date DESC,");
            script.AppendLine(" modify_date DESC");
            script.AppendLine("EXEC sp_executesql @sql");
            script.AppendLine("SET @sql = '--Drop Foreign Key(s)'");
            script.AppendLine("SELECT");
            // Foreign keys are removed before tables, so no table in the schema is still
            // referenced by one when its DROP TABLE runs.
            script.AppendLine(" @sql = @sql + @linefeed +'ALTER TABLE [' + SCHEMA_NAME(schema_id) + '].[' + OBJECT_NAME(parent_object_id) + '] DROP CONSTRAINT [' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.foreign_keys");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("ORDER BY");
            script.AppendLine(" create_date DESC,");
            script.AppendLine(" modify_date DESC");
            script.AppendLine("EXEC sp_executesql @sql");
            script.AppendLine("SET @sql = '--Drop Table(s)'");
            script.AppendLine("SELECT");
            script.AppendLine(" @sql = @sql + @linefeed + 'DROP TABLE [' + SCHEMA_NAME(schema_id) + '].[' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.tables");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("ORDER BY");
            script.AppendLine(" create_date DESC,");
            script.AppendLine(" modify_date DESC");
            script.AppendLine("EXEC sp_executesql @sql");
            script.AppendLine("SET @sql = '--Drop User Defined Type(s)'");
            script.AppendLine("SELECT");
            // Types follow tables because a column that uses a user-defined type blocks dropping
            // that type.
            script.AppendLine(" @sql = @sql + @linefeed +'DROP TYPE [' + SCHEMA_NAME(schema_id) + '].[' + name + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.types");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID AND is_user_defined = 1");
            script.AppendLine("EXEC sp_executesql @sql");
            script.AppendLine("SET @sql = '--Drop Schema'");
            script.AppendLine("SELECT");
            // The schema is dropped last, and SQL Server allows this only once nothing remains in
            // it.
            script.AppendLine(" @sql = @sql + @linefeed + 'DROP SCHEMA [' + SCHEMA_NAME(schema_id) + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" sys.schemas");
            script.AppendLine("WHERE");
            script.AppendLine(" schema_id = @schemaID");
            script.AppendLine("EXEC sp_executesql @sql");

            return script.ToString();
        }

        public string BuildViewsOrderedDependencyList()
        {
            var script = new StringBuilder();
            
            script.AppendLine("DECLARE @NLevel INT = 1;");
            script.AppendLine("--Create Final ResultSet");
            // #OrderedDependencies keeps one row per dependent view with the deepest level it was
            // found at. #CurrentResultSet holds one pass's finds, and #ParentViews holds the views
            // whose dependants the next pass looks up.
            script.AppendLine("CREATE TABLE #OrderedDependencies (");
            script.AppendLine(" [Level] INT");
            script.AppendLine(" ,[ViewName] NVARCHAR(128)");
            script.AppendLine(" );");
            script.AppendLine("--Temp table to store each iterations result");
            script.AppendLine("CREATE TABLE #CurrentResultSet (");
            script.AppendLine(" [ObjectID] INT");
            script.AppendLine(" ,[ViewName] NVARCHAR(128)");
            script.AppendLine(" );");
            script.AppendLine("--Create Recursive ParentView");
            script.AppendLine("CREATE TABLE #ParentViews (");
            script.AppendLine(" [ObjectID] INT");
            script.AppendLine(" ,[ViewName] NVARCHAR(128)");
            script.AppendLine(" );");
            script.AppendLine("--Get Current sys.views into ParentView for specific schema");
            // The first pass starts from every view in the schema.
            script.AppendLine("INSERT INTO #ParentViews (");
            script.AppendLine(" [ObjectID]");
            script.AppendLine(" ,[ViewName]");
            script.AppendLine(" )");
            script.AppendLine("SELECT object_id");
            script.AppendLine(" ,name");
            script.AppendLine("FROM sys.views");
            script.AppendLine("WHERE ");
            script.AppendLine(" schema_id = @schemaID;");
            script.AppendLine("--While there are still dependencies left");
            // Each pass moves one level further along the chains, and the loop stops once a pass
            // finds no referencing views.
            script.AppendLine("WHILE (");
            script.AppendLine(" SELECT Count(*)");
            script.AppendLine(" FROM #ParentViews");
            script.AppendLine(" ) > 0");
            script.AppendLine("BEGIN");
            script.AppendLine("--Join ParentView with level N dependencies");
            script.AppendLine("INSERT INTO #CurrentResultSet (");
            script.AppendLine(" [ObjectID]");
            script.AppendLine(" ,[ViewName]");
            script.AppendLine(" )");
            script.AppendLine("SELECT DISTINCT");
            script.AppendLine(" [SRE].referencing_id AS [ObjectID]");
            script.AppendLine(" ,OBJECT_NAME([SRE].referencing_id) AS [ViewName]");
            script.AppendLine("FROM #ParentViews AS [PV]");
            // sys.dm_sql_referencing_entities takes a bracketed two-part name and lists the
            // objects that reference it; the join to sys.objects keeps only views in the same
            // schema.
            script.AppendLine(" CROSS APPLY sys.dm_sql_referencing_entities('['+SCHEMA_NAME(@schemaID)+'].[' + [PV].[ViewName] +']','OBJECT') as [SRE]");
            script.AppendLine(" INNER JOIN sys.objects AS [O] ON [O].object_id = [SRE].referencing_id");
            script.AppendLine("WHERE");
            script.AppendLine("    [O].schema_id = @schemaID");
            script.AppendLine("AND [O].type = 'V'");
            script.AppendLine("--Upsert into final ResultSet with Level N dependencies for ParentViews");
            // A view already recorded gets its level overwritten with the current, higher level,
            // so a view reached through chains of several lengths ends at its longest.
            script.AppendLine("MERGE INTO #OrderedDependencies AS TARGET");
            script.AppendLine("USING (");
            script.AppendLine(" SELECT ViewName");
            script.AppendLine(" FROM #CurrentResultSet");
            script.AppendLine("  ) AS SOURCE");
            script.AppendLine(" ON (TARGET.[ViewName] = SOURCE.[ViewName])");
            script.AppendLine("WHEN MATCHED");
            script.AppendLine(" THEN");
            script.AppendLine(" UPDATE");
            script.AppendLine(" SET ");
            script.AppendLine(" TARGET.[Level] = @NLevel");
            script.AppendLine(" ,TARGET.[ViewName] = SOURCE.[ViewName]");
            script.AppendLine("WHEN NOT MATCHED BY TARGET");
            script.AppendLine(" THEN");
            script.AppendLine(" INSERT (");
            script.AppendLine(" [Level]");
            script.AppendLine(" ,[ViewName]");
            script.AppendLine(" )");
            script.AppendLine(" VALUES (");
            script.AppendLine(" @NLevel -- use the current iteration as level");
            script.AppendLine(" ,SOURCE.[ViewName]");
            script.AppendLine(" );");
            script.AppendLine("SET @NLevel = @NLevel + 1; -- increase level");
            // This pass's finds become the next pass's parents, and the scratch table is emptied
            // for reuse.
            script.AppendLine("TRUNCATE TABLE #ParentViews;");
            script.AppendLine("--overwrite ParentView with CurrentResultSet for next level Join on dependencies");
            script.AppendLine("INSERT INTO #ParentViews (");
            script.AppendLine(" [ObjectID]");
            script.AppendLine(" ,[ViewName]");
            script.AppendLine(" )");
            script.AppendLine("SELECT *");
            script.AppendLine("FROM #CurrentResultSet;");
            script.AppendLine("--reset CurrentResultSet for next iteration");
            script.AppendLine("TRUNCATE TABLE #CurrentResultSet;");
            script.AppendLine("END");
            script.AppendLine("SET @sql = '--Drop Dependency View(s)'");
            script.AppendLine("SELECT");
            script.AppendLine(" @sql = @sql + @linefeed + 'DROP VIEW [' + SCHEMA_NAME(@schemaID) + '].[' + viewName + ']'");
            script.AppendLine("FROM");
            script.AppendLine(" #OrderedDependencies");
            script.AppendLine("ORDER BY");
            // Highest level first means each view is dropped before the views it selects from.
            script.AppendLine(" [Level] DESC");
            script.AppendLine("EXEC sp_executesql @sql");

            return script.ToString();
        }
    }
}
