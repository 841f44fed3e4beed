using System.ComponentModel.DataAnnotations;

namespace SourceCode.Configuration.Repository.Models
{
    /// <summary>
    /// The sharding value of one environment.
    /// </summary>
    public class Shard
    {
        [Key]
        public Guid EnvironmentId { get; set; }

        public string Value { get; set; }
    }
}
