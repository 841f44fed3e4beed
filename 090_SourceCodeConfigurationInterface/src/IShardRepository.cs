/*
 * Lists, reads, updates and deletes shard values, each keyed by the environment Guid that
 * ShardResponseDto exposes as EnvironmentId. All operations are asynchronous and cancellable.
 */
using SourceCode.Configuration.Interfaces.Dto;

namespace SourceCode.Configuration.Interfaces
{
    public interface IShardRepository
    {
        Task<List<ShardResponseDto>> GetShards(CancellationToken cancellationToken);

        Task<ShardResponseDto> GetShard(Guid environmentID, CancellationToken cancellationToken);

        Task UpdateShard(Guid environmentID, string value, CancellationToken cancellationToken);

        Task DeleteShard(Guid environmentID, CancellationToken cancellationToken);
    }
}
