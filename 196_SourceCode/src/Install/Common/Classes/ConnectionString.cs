/*
 * Classifies a connection string's authentication kind by lowercasing it and searching for key
 * substrings, each of which must follow a semicolon.
 */
namespace SourceCode.Install.Common.Classes
{
    public static class ConnectionString
    {
        public static ConnectionStringAuthType GetConnectionStringAuthType(string connectionString)
        {
            var lower = connectionString.ToLower();
            // Integrated security is checked first, so a string that holds it and also uid/pwd
            // counts as Windows.
            if (lower.Contains(";integrated security="))
            {
                return ConnectionStringAuthType.Windows;
            }
            if (lower.Contains(";uid=") && lower.Contains(";pwd="))
            {
                return ConnectionStringAuthType.SQL;
            }
            return ConnectionStringAuthType.Unknown;
        }
    }
}
