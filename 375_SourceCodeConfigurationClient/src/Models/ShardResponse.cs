/*
 * Sharding configuration for one environment: its environment GUID and the shard value as a plain
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public sealed class ShardResponse
    {
        [DataMember(Name = "environmentId")]
        public Guid EnvironmentId { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
