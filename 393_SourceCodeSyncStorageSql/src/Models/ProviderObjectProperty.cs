using System.Collections.Generic;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A property of a provider object; computed ones are worked out rather than read.
    /// </summary>
    public class ProviderObjectProperty : IProviderObjectProperty
    {
        public int Id { get; set; }

        public int ProviderObjectId { get; set; }

        public ProviderObject ProviderObject { get; set; }

        public string Name { get; set; }

        public bool IsCore { get; set; }

        public bool ComputedProperty { get; set; }

        public int ProviderObjectPropertyTypeId { get; set; }

        public ProviderObjectPropertyType ProviderObjectPropertyType { get; set; }

        public ICollection<ProviderObjectPropertyMapping> Mappings { get; set; } = new List<ProviderObjectPropertyMapping>();
    }
}
