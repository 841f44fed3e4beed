/*
 * Names three HttpClient async operations after their method names.
 */
using Newtonsoft.Json.Linq;

namespace SourceCode.Powershell.GatewayMicro.Net
{
    public enum HttpClientOperation
    {
        GetAsync,
        SendAsync,
        DeleteAsync
    }
}
