/*
 * An immutable pair of an environment id and its shard value, set once in the constructor and only
 * read afterwards.
 */
namespace SourceCode.Configuration.Api.Models.Response
{
    public class ShardResponse
    {
        public ShardResponse(Guid environmentId, string value)
        {
            EnvironmentId = environmentId;
            Value = value;
        }

        public Guid EnvironmentId { get; }

        public string Value { get; }
    }
}
