/*
 * Holds the server name and database name that identify one target database; the constructor
 * throws ArgumentException if either is null or empty.
 */
namespace SourceCode.Identity.Storage.Sql
{
    using System;

    internal struct DbFqn
    {
        public DbFqn(string serverFqn, string databaseName)
        {
            if (string.IsNullOrEmpty(serverFqn))
            {
                throw new ArgumentException(nameof(serverFqn));
            }

            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentException(nameof(databaseName));
            }

            this.ServerFqn = serverFqn;
            this.DatabaseName = databaseName;
        }

        public string DatabaseName { get; private set; }

        public string ServerFqn { get; private set; }
    }
}
