using System.Collections.Generic;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A value type a property can hold, by its .NET type name.
    /// </summary>
    public class ProviderObjectPropertyType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ICollection<ProviderObjectProperty> Properties { get; set; } = new List<ProviderObjectProperty>();

        public ICollection<IdentityProperty> IdentityProperties { get; set; } = new List<IdentityProperty>();
    }
}
