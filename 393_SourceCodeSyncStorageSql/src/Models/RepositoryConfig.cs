using System;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One setting of a stored configuration, which groups its keys under one id.
    /// </summary>
    public class RepositoryConfig
    {
        public Guid Id { get; set; }

        public string ConfigKey { get; set; }

        public string ConfigValue { get; set; }
    }
}
