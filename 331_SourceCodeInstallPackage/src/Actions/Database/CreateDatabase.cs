/*
 * Creates a SQL Server database for the installer and then applies a fixed list of database
 * options. Populate reads the target's parameters into fields and may swap the default collation
 * for the server's. Check reports whether the database still has to be created. Execute builds one
 * T-SQL batch from the constant pieces, runs it on the master connection, applies each option, and
 * then polls for the new database. Populate must run before Check or Execute, since both read only
 * the fields it sets.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading;
    using SourceCode.Install.Logging;
    using SourceCode.Install.SQL;

    public class CreateDatabase : AnalyzableAction
    {
        /// <summary>
        /// {0} is the only format placeholder in the assembled script. The last string.Format in
        /// Execute fills it with the quote-escaped database name, so the pieces appended after this
        /// one must carry no braces of their own.
        /// </summary>
        private const string ADeclaration =
            "DECLARE @dbname sysname; SET @dbname = N'{0}'; \n" +
            "DECLARE @debug BIT; SET @debug = N'0'; \n" +
            "DECLARE @path NVARCHAR(260); \n";

        /// <summary>
        /// Used when no file location is given; it takes the folder of master's primary data file.
        /// Example: C:\Data\master.mdf reversed is fdm.retsam\ataD\:C, and its first backslash is
        /// at position 11. The substring from there is \ataD\:C, which reverses to C:\Data\ with
        /// the trailing backslash kept.
        /// </summary>
        private const string BPath =
            "SELECT TOP 1 @path = REVERSE([physical_name]) FROM sys.master_files \n" +
            "WHERE [database_id] = DB_ID(N'master') AND [data_space_id] = 1; \n" +
            "SET @path = REVERSE(SUBSTRING(@path, CHARINDEX(N'\\', @path), 260)); \n";

        private const string CCreate =
            "DECLARE @sql NVARCHAR(4000); \n" +
            "DECLARE @file NVARCHAR(MAX); SET @file = REPLACE(@path + @dbname, N'''', N''''''); \n" +
            "SET @sql = N' \n" +
            "USE [master]; \n" +
            "CREATE DATABASE ' + QUOTENAME(@dbname) + N' \n" +
            "ON PRIMARY \n" +
            "(NAME = [Primary_1], FILENAME = N''' + @file + N'_Primary_1.ndf'', FILEGROWTH = 10%) \n";

        private const string DFileGroup =
            ",FILEGROUP [FG_Server] (NAME = [FG_Server_1], FILENAME = N''' + @file +" +
            " N'_FG_Server_1.ndf'', FILEGROWTH = 10%), \n" +
            "FILEGROUP [FG_HostServer] (NAME = [FG_HostServer_1], " +
            "FILENAME = N''' + @file + N'_FG_HostServer_1.ndf'', FILEGROWTH = 10%), \n" +
            "FILEGROUP [FG_Identity] (NAME = [FG_Identity_1], " +
            "FILENAME = N''' + @file + N'_FG_Identity_1.ndf'', FILEGROWTH = 10%), \n" +
            "FILEGROUP [FG_SmartBroker] (NAME = [FG_SmartBroker_1], " +
            "FILENAME = N''' + @file + N'_FG_SmartBroker_1.ndf'', FILEGROWTH = 10%), \n" +
            "FILEGROUP [FG_ServerLog] (NAME = [FG_ServerLog_1], " +
            "FILENAME = N''' + @file + N'_FG_ServerLog_1.ndf'', FILEGROWTH = 10%) \n" +
            "LOG ON (NAME = [FG_log_1], FILENAME = N''' + @file + " +
            "N'_log_1.ldf'', SIZE = 200MB, FILEGROWTH = 10%) \n";

        /// <summary>
        /// Receives the quote-escaped collation; its trailing quote closes the dynamic SQL literal.
        /// </summary>
        private const string ECollate = "COLLATE {0};' \n";

        private const string FExecuteCreate = "IF (@debug = 1) PRINT @sql; \nEXEC sp_executesql @sql; \n";

        /// <summary>
        /// Each entry is formatted with the bracket-escaped database name and run separately on the
        /// master connection after creation. Execute stops at the first entry that sets
        /// DBQuery.LastException.
        /// </summary>
        private readonly List<string> _settings = new List<string>
        {
            "ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER ON;",
            "ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;",
            "ALTER DATABASE [{0}] SET AUTO_SHRINK OFF;",
            "ALTER DATABASE [{0}] SET AUTO_CREATE_STATISTICS ON;",
            "ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON;",
            "ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;",
            "ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION ON;",
            "ALTER DATABASE [{0}] SET PARAMETERIZATION FORCED;",
            "ALTER DATABASE [{0}] SET RECOVERY FULL;",
            "ALTER DATABASE [{0}] SET PAGE_VERIFY CHECKSUM;;"
        };

        private string _collation;
        private string _connectionString;
        private string _masterConnectionString;
        private string _databaseFileLocation;
        private string _databaseName;
        private bool _useFileGroup;

        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
            {
                new TargetParameter("ConnectionString", true)
                {
                    Required = true,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                },
                new TargetParameter("DatabaseName", true) {Required = true, DefaultValue = "CALRELIO"},
                new TargetParameter("UseFileGroups", true) {Required = false, DefaultValue = true},
                new TargetParameter("DatabaseFileLocation", true) {Required = false},
                new TargetParameter("Collation", true)
                {
                    Required = false, DefaultValue = "Latin1_General_CI_AS"
                }
            };

        public override bool Populate(Targets.Target target)
        {
            try
            {
                _databaseName = target.GetValue(TargetParameters["DatabaseName"]);
                _connectionString = target.GetValue(TargetParameters["ConnectionString"]);
                // bool.Parse throws on anything but true or false, and the catch below turns that
                // into a false result.
                _useFileGroup = bool.Parse(target.GetValue(TargetParameters["UseFileGroups"]));
                _databaseFileLocation = target.GetValue(TargetParameters["DatabaseFileLocation"]);
                _collation = target.GetValue(TargetParameters["Collation"]);

                // Creation, the option statements and the second existence check all run against
                // this master connection derived from the target's string.
                _masterConnectionString = DBQuery.GetMasterConnectionString(_connectionString);

                // The server lookup happens only while the collation still equals the parameter's
                // default; an explicitly configured collation is kept as given.
                if (_collation == TargetParameters["Collation"].DefaultValue.ToString())
                {
                    var masterCollation = DBQuery.RunQuery("SELECT CONVERT(varchar, SERVERPROPERTY('collation'))",
                        _masterConnectionString,
                        5,
                        true,
                        CommandType.Text,
                        new SqlParameter[] { }).FirstResult;

                    if (masterCollation == "SQL_Latin1_General_CP1_CI_AS")
                    {
                        // The default collation is used unless the server runs the Latin SQL collation.
                        _collation = masterCollation;
                    }
                }

                Log.Write($"Create database using collation: {_collation}");
            }
            catch (Exception ex)
            {
                // Any failure here, including the server collation query, makes Populate return
                // false.
                Log.WriteError($"Variable population failed: {ex}");
                return false;
            }
            return true;
        }

        public override bool Check()
        {
            // Returns true only when neither the target connection nor master finds a database
            // with this name.
            DBQuery.ClearPools();
            var sql = "IF db_id(@dbname) IS NOT NULL SELECT 1";

            // A non-empty result means the database is already reachable through the target
            // connection.
            if (!DBQuery.RunQuery(sql, _connectionString, 5, true, CommandType.Text, new[] { new SqlParameter("@dbname", _databaseName ?? string.Empty) }).Empty)
            {
                Log.Write("Can already connect to database using connection no need to make master connection");
                return false;
            }

            // An empty result from master means the database does not exist yet.
            return DBQuery.RunQuery(sql, _masterConnectionString, 5, true, CommandType.Text, new[] { new SqlParameter("@dbname", _databaseName ?? string.Empty) }).Empty;
        }

        public override bool Execute()
        {
            var sql = ADeclaration;
            // Example: a DatabaseFileLocation of D:\Sql\ is trimmed to D:\Sql and gets one
            // backslash back, giving SET @path = N'D:\Sql\'. An empty location falls back to the
            // folder of master's data file.
            if (string.IsNullOrEmpty(_databaseFileLocation))
                sql += BPath;
            else
            {
                // Creates the folder on the machine running the installer; the call does nothing
                // if the folder already exists.
                Directory.CreateDirectory(_databaseFileLocation);
                sql += string.Format("SET @path = N'{0}';\n ", EscapeLiteral(_databaseFileLocation.Trim('\\') + "\\"));
            }
            sql += CCreate;
            if (_useFileGroup)
                sql += DFileGroup;
            sql += string.Format(ECollate, EscapeLiteral(_collation));
            sql += FExecuteCreate;

            // Fills the {0} in ADeclaration. Quotes are doubled because the name lands inside
            // N'...'.
            sql = string.Format(sql, EscapeLiteral(_databaseName));

            DBQuery.RunQuery(sql, _masterConnectionString, 5, true, CommandType.Text, new SqlParameter[] { });
            // DBQuery reports failure through LastException instead of throwing, so it is checked
            // after each call.
            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.WriteError($"Failed to create database: {DBQuery.LastException}");
                return false;
            }

            foreach (var setting in _settings)
            {
                DBQuery.RunQuery(string.Format(setting, EscapeIdentifier(_databaseName)), _masterConnectionString, 5, true, CommandType.Text, new SqlParameter[] { });

                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    Log.WriteError($"Failed to create database: {DBQuery.LastException}");
                    return false;
                }
            }

            WaitForDbToInitialize();

            return true;
        }

        /// <summary>
        /// The loop runs only while Check returns false (the database is visible) and sys.databases
        /// still has no row for the name; if Check returns true, it ends at once. Each pass clears
        /// the pools and sleeps 500 ms. When the pass count equals
        /// Settings.ShortProcessTimeOutInMilliseconds, it waits 5 more seconds and stops.
        /// </summary>
        private void WaitForDbToInitialize()
        {
            var timeOutCount = 0;

            DBQuery.ClearPools();
            while (!Check()
                   && DBQuery.RunQuery("SELECT collation_name FROM sys.databases WHERE name = @dbname",
                       _masterConnectionString,
                       5,
                       true,
                       CommandType.Text,
                       new[] { new SqlParameter("@dbname", _databaseName ?? string.Empty) }).Empty)
            {
                DBQuery.ClearPools();
                Log.Write("Wait for DB to initialize");
                Thread.Sleep(500);
                timeOutCount++;
                if (timeOutCount == Settings.ShortProcessTimeOutInMilliseconds)
                {
                    Log.Write("Timeout reached.  Wait 5 seconds more and kill");
                    Thread.Sleep(5000);
                    break;
                }
            }

            Log.Write("DB Initialization complete");
        }

        /// <summary>
        /// Doubles single quotes for embedding in a T-SQL string literal; null becomes empty.
        /// </summary>
        private static string EscapeLiteral(string value) => (value ?? string.Empty).Replace("'", "''");

        /// <summary>
        /// Doubles closing brackets for embedding in a bracketed T-SQL identifier; null becomes
        /// empty.
        /// </summary>
        private static string EscapeIdentifier(string value) => (value ?? string.Empty).Replace("]", "]]");
    }
}
