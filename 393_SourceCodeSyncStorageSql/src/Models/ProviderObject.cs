/*
 * Entity for an object kind of a provider type, holding its property rows. The interface view
 * wraps those rows as IProviderObjectProperty.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// An object kind (User, Group) a provider type exposes, with its properties.
    /// </summary>
    public class ProviderObject : IProviderObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ProviderTypeId { get; set; }

        public ProviderType ProviderType { get; set; }

        public ICollection<ProviderObjectProperty> Properties { get; set; } = new List<ProviderObjectProperty>();

        IProviderType IProviderObject.ProviderType => ProviderType;

        /// <summary>
        /// Cast and ToList build a new list on every access, so adding to the list returned here
        /// leaves Properties unchanged.
        /// </summary>
        ICollection<IProviderObjectProperty> IProviderObject.Properties => Properties.Cast<IProviderObjectProperty>().ToList();
    }
}
