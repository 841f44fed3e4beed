using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace SourceCode.Configuration.Repository.Extensions
{
    public static class DbContextOptionsBuilderExtensions
    {
        /// <summary>
        /// Points a context that has no options of its own at the SQL Server database of the connection
        /// string; without one (design time) the connection is named later.
        /// </summary>
        public static DbContextOptionsBuilder ConfigureConnection(this DbContextOptionsBuilder optionsBuilder, string connectionString, ILoggerFactory loggerFactory)
        {
            if (optionsBuilder.IsConfigured)
            {
                return optionsBuilder;
            }

            if (string.IsNullOrEmpty(connectionString))
            {
                optionsBuilder.UseSqlServer();
            }
            else
            {
                optionsBuilder.UseSqlServer(connectionString);
            }

            if (loggerFactory != null)
            {
                optionsBuilder.UseLoggerFactory(loggerFactory);
            }

            return optionsBuilder;
        }
    }
}
