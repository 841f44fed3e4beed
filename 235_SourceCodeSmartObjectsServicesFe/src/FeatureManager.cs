/*
 * Fetches the OpenID Connect discovery document for a tenant domain from the Microsoft login
 * endpoint and deserializes it.
 */
using RestSharp;
using System.Security.Cryptography;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.FeatureSettings.Data;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    class FeatureManager
    {
        private const string MicrosoftLoginUri = "https://login.microsoftonline.com";

        internal static OpenIdConfiguration GetOpenIdConfiguration(string domain)
        {
            Requires.NotNullOrWhiteSpace(domain, "domain");

            var restClient = new RestClient(MicrosoftLoginUri);
            var restRequest = new RestRequest($"{domain}/.well-known/openid-configuration", Method.GET);
            var response = restClient.Execute(restRequest);
            // Only the body is examined: non-empty content is deserialized as OpenIdConfiguration
            // whatever the HTTP status, and empty content yields null.
            if (!string.IsNullOrEmpty(response.Content))
            {
                return JsonConvert.DeserializeObject<OpenIdConfiguration>(response.Content);
            }

            return null;
        }
    }
}
