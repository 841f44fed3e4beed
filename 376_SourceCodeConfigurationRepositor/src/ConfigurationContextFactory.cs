/*
 * Builds ConfigurationContext instances that share one logger factory, either from a connection
 * string or through the design-time interface used by EF Core tooling.
 */
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Logging;

namespace SourceCode.Configuration.Repository
{
    public class ConfigurationContextFactory : IDesignTimeDbContextFactory<ConfigurationContext>
    {
        private readonly ILoggerFactory _loggerFactory;

        internal ConfigurationContextFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public ConfigurationContext CreateDbContext(string connectionString)
        {
            return new ConfigurationContext(connectionString, _loggerFactory);
        }
        /// <summary>
        /// Tooling calls this; the arguments are ignored and an empty connection string is passed
        /// instead.
        /// </summary>
        public ConfigurationContext CreateDbContext(string[] args)
        {
            return CreateDbContext(string.Empty);
        }


        /// <summary>
        /// Public entry point, needed because the constructor is internal to this assembly.
        /// </summary>
        public static ConfigurationContext Create(string connectionString, ILoggerFactory loggerFactory = null)
        {
            return new ConfigurationContextFactory(loggerFactory).CreateDbContext(connectionString);
        }
    }
}
