/*
 * Pairs an environment Guid with a string shard value. The setters are internal, so only this
 * assembly can change them after construction.
 */
namespace SourceCode.Configuration.Interfaces.Dto
{
    public class ShardResponseDto
    {
        public Guid EnvironmentId { get; internal set; }

        public string Value { get; internal set; }

        public ShardResponseDto(Guid environmentId, string value)
        {
            EnvironmentId = environmentId;
            Value = value;
        }
    }
}
