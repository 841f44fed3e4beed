/*
 * A sync data item describing one SCIM resource request: provider instance, resource ID, method,
 * type and content as a string.
 */
using SourceCode.Sync.Abstractions.Enums;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IScimData : SourceCode.Sync.Interfaces.ISyncData
    {
        string Name { get; set; }

        string ProviderInstanceID { get; set; }

        string ResourceId { get; set; }

        ResourceMethod ResourceMethod { get; set; }

        ResourceType ResourceType { get; set; }

        string ResourceContent { get; set; }
    }
}
