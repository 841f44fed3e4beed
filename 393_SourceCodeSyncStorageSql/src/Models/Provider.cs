using System.Collections.Generic;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A named provider of one provider type, with its instances.
    /// </summary>
    public class Provider : IProvider
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int TypeId { get; set; }

        public ProviderType Type { get; set; }

        public ICollection<ProviderInstance> Instances { get; set; } = new List<ProviderInstance>();

        IProviderType IProvider.Type => Type;
    }
}
