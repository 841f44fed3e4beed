using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Sync.Providers.AAD.Parse
{
    /// <summary>
    /// The code and message of a graph service error, read from the error body that a failed
    /// request carries as its exception's message: {"odata.error":{"code":..,"message":{"value":..}}}.
    /// </summary>
    internal sealed class ParsedException
    {
        public string Code { get; }

        public string Message { get; }

        private ParsedException(string code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>
        /// Null when the message is no such error body.
        /// </summary>
        public static ParsedException Parse(Exception exception)
        {
            try
            {
                var error = JObject.Parse(exception?.Message ?? string.Empty)["odata.error"] as JObject;
                var code = (string)error?["code"];
                return code == null ? null : new ParsedException(code, (string)error["message"]?["value"]);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
