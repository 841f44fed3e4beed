/*
 * Numbers the resource kinds a catalog item names; None is zero.
 */
namespace SourceCode.Sync.Providers.Scim.Entities.Net
{
    public enum ResourceType
    {
        None = 0,
        User = 1,
        Group = 2,
        Me = 3
    }
}
