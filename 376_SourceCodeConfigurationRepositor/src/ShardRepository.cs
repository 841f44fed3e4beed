/*
 * Reads and writes the shard value of each environment, one row per environment id. Every method
 * builds its own context from the stored connection string and logger factory and disposes it
 * before returning. The repository therefore keeps no tracked entities between calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using SourceCode.Configuration.Interfaces;
using SourceCode.Configuration.Interfaces.Dto;
using SourceCode.Configuration.Repository.Models;

namespace SourceCode.Configuration.Repository
{
    /// <summary>
    /// The sharding values of every environment; each call works in a context of its own.
    /// </summary>
    public sealed class ShardRepository : IShardRepository
    {
        private readonly string _connectionString;
        private readonly ILoggerFactory _loggerFactory;

        public ShardRepository(string connectionString, ILoggerFactory loggerFactory = null)
        {
            _connectionString = connectionString;
            // The factory may be null; it is handed on as is to ConfigurationContextFactory.
            _loggerFactory = loggerFactory;
        }

        public async Task<List<ShardResponseDto>> GetShards(CancellationToken cancellationToken)
        {
            using (var context = ConfigurationContextFactory.Create(_connectionString, _loggerFactory))
            {
                // The shards come back ordered by environment id.
                var shards = await context.Shards.OrderBy(s => s.EnvironmentId).ToListAsync(cancellationToken).ConfigureAwait(false);
                return shards.Select(s => new ShardResponseDto(s.EnvironmentId, s.Value)).ToList();
            }
        }

        public async Task<ShardResponseDto> GetShard(Guid environmentID, CancellationToken cancellationToken)
        {
            using (var context = ConfigurationContextFactory.Create(_connectionString, _loggerFactory))
            {
                var shard = await context.Shards.FirstOrDefaultAsync(s => s.EnvironmentId == environmentID, cancellationToken).ConfigureAwait(false);
                // An unknown environment yields null, not an exception.
                return shard == null ? null : new ShardResponseDto(shard.EnvironmentId, shard.Value);
            }
        }

        /// <summary>
        /// Replaces the environment's value, adding the shard when it is new.
        /// </summary>
        public async Task UpdateShard(Guid environmentID, string value, CancellationToken cancellationToken)
        {
            using (var context = ConfigurationContextFactory.Create(_connectionString, _loggerFactory))
            {
                // An upsert: the shard is looked up, added when absent, and its value is set on
                // either path before a single save.
                var shard = await context.Shards.FirstOrDefaultAsync(s => s.EnvironmentId == environmentID, cancellationToken).ConfigureAwait(false);
                if (shard == null)
                {
                    shard = new Shard { EnvironmentId = environmentID };
                    context.Shards.Add(shard);
                }

                shard.Value = value;
                await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DeleteShard(Guid environmentID, CancellationToken cancellationToken)
        {
            using (var context = ConfigurationContextFactory.Create(_connectionString, _loggerFactory))
            {
                // An environment with no shard removes nothing and raises no error.
                context.Shards.RemoveRange(await context.Shards.Where(s => s.EnvironmentId == environmentID).ToListAsync(cancellationToken).ConfigureAwait(false));
                await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
