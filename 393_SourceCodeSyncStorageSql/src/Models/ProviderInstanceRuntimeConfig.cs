/*
 * Entity holding one key/value runtime setting, tied to its instance by ProviderInstanceId. The
 * interface view exposes the navigation as IProviderInstance.
 */
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One runtime setting of a provider instance.
    /// </summary>
    public class ProviderInstanceRuntimeConfig : IProviderInstanceRuntimeConfigEntry
    {
        public int Id { get; set; }

        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public string ConfigKey { get; set; }

        public string ConfigValue { get; set; }

        IProviderInstance IProviderInstanceRuntimeConfigEntry.ProviderInstance => ProviderInstance;
    }
}
