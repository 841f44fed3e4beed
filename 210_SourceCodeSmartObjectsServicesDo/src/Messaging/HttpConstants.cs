/*
 * Content-type strings for form-urlencoded and JSON request bodies.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
    internal static class HttpConstants
    {
        public const string HttpPostUrlEncodedContentType = "application/x-www-form-urlencoded";
        public const string HttpPostJsonContentType = "application/json";
    }
}
