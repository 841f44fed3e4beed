using DbUp;

namespace SourceCode.JsServiceProvider.Host.Database;

/// <summary>
/// Deploys the provider's SQL Server schema: runs the embedded scripts that the schema versions table does not yet list.
/// </summary>
internal static class JsspDatabase
{
    /// <summary>
    /// Takes the connection string of the database as its first argument; returns the process exit code.
    /// </summary>
    public static int Deploy(IEnumerable<string> args)
    {
        var connectionString = args.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            Console.Error.WriteLine("Usage: deploydb <connection string>");
            return 1;
        }

        var result = DeployChanges.To.SqlDatabase(connectionString)
            .JournalToSqlTable("dbo", DatabaseConstants.JsspSchemaVersions.Name)
            .WithScriptsEmbeddedInAssembly(typeof(JsspDatabase).Assembly, name => name.Contains(".Database.Scripts.", StringComparison.Ordinal))
            .LogToConsole()
            .Build()
            .PerformUpgrade();

        if (!result.Successful)
        {
            Console.Error.WriteLine(result.Error);
            return 2;
        }

        return 0;
    }
}
