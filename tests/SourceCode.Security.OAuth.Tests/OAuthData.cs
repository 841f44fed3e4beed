/*
 * Builds the OAuth tests' data. Of makes a resource named after an extension type, with an
 * unreachable authorization endpoint and a standard set of authorization and token values. Jwt
 * writes an unsigned token whose payload the extensions read. StateOf pulls the session id out of
 * an authorization link.
 */
using System;
using System.Text;

namespace SourceCode.Security.OAuth.Tests
{
    /// <summary>
    /// OAuth resources as the OAuth administration stores them, tokens as identity providers
    /// write them (unsigned), and the state of an authorization link.
    /// </summary>
    internal static class OAuthData
    {
        public static OAuthResource Of(Type extension, string tokenEndpoint)
        {
            // Extension holds the type's full name, the same name the host's security layer looks
            // extensions up by.
            var resource = new OAuthResource
            {
                ResourceName = extension.Name,
                AuthorizationEndpoint = "http://127.0.0.1:1/authorize",
                TokenEndpoint = tokenEndpoint,
                Extension = extension.FullName
            };
            Add(resource.AuthorizationValues, "client_id", "abc", false);
            Add(resource.AuthorizationValues, "response_type", "code", false);
            Add(resource.TokenValues, "client_id", "abc", false);
            // The secret contains a space and is marked for encoding, and scope is empty. This
            // lets tests see both the encoding and how empty values are handled in the posted
            // form.
            Add(resource.TokenValues, "client_secret", "x y", true);
            Add(resource.TokenValues, "scope", "", true);
            Add(resource.TokenValues, "grant_type", "authorization_code", false);
            return resource;
        }

        public static void Add(System.Collections.Generic.Dictionary<string, OAuthResourceValue> values, string name, string value, bool urlEncode)
        {
            // Overwrites any value of the same name, so a test can replace a default set by Of.
            values[name] = new OAuthResourceValue { Name = name, Value = value, UrlEncode = urlEncode };
        }

        public static string Jwt(string payload)
        {
            // The header says alg none and the signature part is empty, but the trailing dot is
            // kept so the token still has three parts.
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload) + ".";
        }

        public static string StateOf(string authorizationLink)
        {
            // The link must contain state=, followed by a GUID in its 36-character hyphenated
            // form; the six characters of "state=" are skipped.
            int start = authorizationLink.IndexOf("state=", StringComparison.Ordinal) + 6;
            return authorizationLink.Substring(start, 36);
        }

        private static string Base64Url(string text)
        {
            // Base64url as tokens use it: padding dropped, and + and / replaced by - and _.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
