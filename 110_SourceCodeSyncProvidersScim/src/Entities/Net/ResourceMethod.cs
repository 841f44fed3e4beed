/*
 * Numbers the operations a catalog item can record; None is zero.
 */
namespace SourceCode.Sync.Providers.Scim.Entities.Net
{
    public enum ResourceMethod
    {
        None = 0,
        Post = 1,
        Put = 2,
        Patch = 3,
        Delete = 4,
        Bulk = 5
    }
}
