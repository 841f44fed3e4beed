/*
 * Holds a single key=value pair that fixes the requested API version at 2.
 */
namespace SourceCode.Apps.Catalog
{
    static class ApiVersion
    {
        internal const string Version = "api-version=2";
    }
}
