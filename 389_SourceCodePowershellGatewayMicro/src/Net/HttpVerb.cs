/*
 * Names five HTTP methods, written as their uppercase standard tokens.
 */
namespace SourceCode.Powershell.GatewayMicro.Net
{
    internal enum HttpVerb
    {
        GET,
        PUT,
        PATCH,
        POST,
        DELETE
    }
}
