/*
 * Header name and JSON media type used when a feature is posted.
 */
namespace SourceCode.Configuration.Client.Constants
{
    internal static class HttpConstants
    {
        internal const string ContentType = "Content-Type";
        internal const string ApplicationJson = "application/json";
    }
}
