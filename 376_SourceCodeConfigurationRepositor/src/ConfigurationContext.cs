/*
 * Entity Framework Core context over five entity sets. It can be built from a raw connection
 * string with an optional logger factory, or from prebuilt options. With the first constructor,
 * the stored string and factory are passed on when the context is configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using SourceCode.Configuration.Repository.Extensions;
using SourceCode.Configuration.Repository.Models;

namespace SourceCode.Configuration.Repository
{
    public class ConfigurationContext : DbContext
    {
        private readonly string _connectionString;
        private readonly ILoggerFactory _loggerFactory;
        public ConfigurationContext(string connectionString, ILoggerFactory loggerFactory = null)
        {
            _connectionString = connectionString;
            _loggerFactory = loggerFactory;
        }

        public ConfigurationContext(DbContextOptions<ConfigurationContext> options) : base(options)
        {

        }
        public DbSet<Feature> Features { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<ServiceType> ServiceTypes { get; set; }
        public DbSet<Variable> Variables { get; set; }
        public DbSet<Shard> Shards { get; set; }

        /// <summary>
        /// EF Core calls this before the context is first used; it hands the values captured by the
        /// string constructor to ConfigureConnection.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.ConfigureConnection(_connectionString, _loggerFactory);
        }
    }
}
