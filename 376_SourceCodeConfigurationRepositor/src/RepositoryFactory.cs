using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;

using SourceCode.Configuration.Interfaces;

namespace SourceCode.Configuration.Repository
{
    /// <summary>
    /// Hands out a repository over a new context of the configuration database for each environment
    /// asked for; the caller disposes it.
    /// </summary>
    public sealed class RepositoryFactory : IRepositoryFactory
    {
        private readonly string _connectionString;
        private readonly IDataProtector _protector;
        private readonly ILoggerFactory _loggerFactory;

        public RepositoryFactory(string connectionString, IDataProtector protector, ILoggerFactory loggerFactory = null)
        {
            _connectionString = connectionString;
            _protector = protector;
            _loggerFactory = loggerFactory;
        }

        public IConfigurationRepository GetRepository(Guid environmentId)
        {
            return new ConfigurationRepository(environmentId, ConfigurationContextFactory.Create(_connectionString, _loggerFactory), _protector);
        }
    }
}
