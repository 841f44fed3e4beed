/*
 * Holds the relative route prefixes for the apps and audit areas.
 */
namespace SourceCode.Apps.Catalog
{
    static class RoutePrefix
    {
        internal const string Apps = "api/apps";
        internal const string Audit = "api/audit";
    }
}
