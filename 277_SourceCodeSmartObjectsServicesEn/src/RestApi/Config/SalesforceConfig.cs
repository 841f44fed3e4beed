/*
 * Holds the values a Salesforce client is built from: instance and login addresses, OAuth token,
 * REST API version and a REST client.
 */
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config
{
    internal class SalesforceConfig
    {
        public string InstanceUrl { get; set; }
        public string OAuthToken { get; set; }
        public string RestApiVersion { get; set; }
        public string LoginUrl { get; set; }
        internal IRestClient RestClient { get; set; }
    }
}
