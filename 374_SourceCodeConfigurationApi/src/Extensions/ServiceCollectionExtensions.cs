/*
 * Registers the configuration data access with dependency injection: data protection, plus one
 * repository factory and one shard repository built over the same connection string.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using SourceCode.Configuration.Interfaces;
using SourceCode.Configuration.Repository;

namespace SourceCode.Configuration.Api.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The environments' repositories and the shards, over the configuration database of the connection string.
        /// </summary>
        public static IServiceCollection AddConfigurationRepositories(this IServiceCollection services, string connectionString)
        {
            services.AddDataProtection();
            // The protector's purpose is RepositoryFactory's full type name. Values protected
            // under it unprotect only with that same purpose, so renaming or moving the type
            // leaves earlier protected values unreadable.
            services.AddSingleton<IRepositoryFactory>(provider => new RepositoryFactory(
                connectionString,
                provider.GetRequiredService<IDataProtectionProvider>().CreateProtector(typeof(RepositoryFactory).FullName),
                provider.GetRequiredService<ILoggerFactory>()));
            // Both are singletons, built on first resolution and shared by every request.
            services.AddSingleton<IShardRepository>(provider => new ShardRepository(connectionString, provider.GetRequiredService<ILoggerFactory>()));
            return services;
        }
    }
}
