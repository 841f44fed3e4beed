using System.Collections.Generic;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A kind of provider and the assembly-qualified name of the class that syncs it.
    /// </summary>
    public class ProviderType : IProviderType
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string ExecutingType { get; set; }

        public ICollection<Provider> Providers { get; set; } = new List<Provider>();

        public ICollection<ProviderObject> ProviderObjects { get; set; } = new List<ProviderObject>();
    }
}
