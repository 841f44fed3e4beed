using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.AssureSign.Helpers
{
    /// <summary>
    /// Reads the expiry of a session token. The token is a JSON web token: its middle part holds
    /// the claims, "exp" the expiry in seconds since 1970 (UTC).
    /// </summary>
    internal static class TokenValidator
    {
        /// <summary>
        /// A token whose expiry cannot be read counts as expired, so the client signs in again.
        /// </summary>
        internal static bool HasExpired(string token)
        {
            var parts = token.Split('.');
            if (parts.Length != 3)
                return true;
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var expiry = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["exp"];
                return expiry == null || DateTimeOffset.FromUnixTimeSeconds(expiry.Value<long>()) <= DateTimeOffset.UtcNow;
            }
            catch (FormatException)
            {
                return true;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return true;
            }
        }
    }
}
