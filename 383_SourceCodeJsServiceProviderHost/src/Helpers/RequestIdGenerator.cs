using Microsoft.AspNetCore.Http;

namespace SourceCode.JsServiceProvider.Host.Helpers;

internal static class RequestIdGenerator
{
    /// <summary>
    /// A new GUID for each request: the script context reads the correlation id back as a GUID.
    /// </summary>
    public static string GetRequestId(HttpContext context) => Guid.NewGuid().ToString();
}
