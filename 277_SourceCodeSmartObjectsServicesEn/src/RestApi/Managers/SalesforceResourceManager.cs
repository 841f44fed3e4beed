/*
 * Shared plumbing for the Salesforce REST managers: building clients and JSON requests, stamping
 * the bearer token, and executing requests either synchronously or as tasks. Both executors turn a
 * response into an exception through CreateException. They throw it unless the synchronous caller
 * asked to ignore errors. ExecuteCollectionRestRequest builds on these to walk paged query
 * results, following each page's next-records URL with a freshly authorised request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers
{
    /// <summary>
    /// Generic resource management for Salesforce RestApi.
    /// </summary>
    internal class SalesforceResourceManager
    {
        protected readonly SalesforceConfig _salesforceConfig;

        protected JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        internal SalesforceResourceManager(SalesforceConfig salesforceConfig)
        {
            // Fails construction on a null config, since every request reads the token and URLs
            // from it.
            salesforceConfig.ThrowIfNull(nameof(salesforceConfig));
            _salesforceConfig = salesforceConfig;
        }

        protected static async Task<IRestResponse> ExecuteRestRequestTaskAsync(IRestRequest request, IRestClient client)
        {
            var response = await client.ExecuteAsync(request);
            response.ErrorException = response.CreateException();
            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }
            return response;
        }

        protected IRestClient CreateRestClient()
        {
            // A client preset on the config is used first, so managers built on the same config
            // share it; otherwise a new client targets the instance URL.
            return _salesforceConfig.RestClient ?? new RestClient(_salesforceConfig.InstanceUrl);
        }

        protected IRestRequest CreateRestRequest(Uri url, Method restMethod)
        {
            IRestRequest request = new RestRequest(url, restMethod);
            request.RequestFormat = DataFormat.Json;
            UpsertAuthorizationHeader(request);
            return request;
        }

        protected System.Collections.Generic.IEnumerable<JToken> ExecuteCollectionRestRequest(IRestRequest request)
        {
            var recordsList = new System.Collections.Generic.List<JToken>();

            var client = CreateRestClient();

            var response = ExecuteRestRequest(request, client);
            var queryResponse = JsonConvert.DeserializeObject<QueryResponse>(response.Content);

            // A missing body, missing Records or zero records ends here with an empty sequence,
            // without following any next URL.
            if (queryResponse == null || queryResponse.Records == null || queryResponse.Records.Count == 0)
                return Enumerable.Empty<Newtonsoft.Json.Linq.JToken>();

            recordsList.AddRange(queryResponse.Records);
            // Each page's nextRecordsUrl is fetched with the same client until a page has no next
            // URL or returns no records; for example, 3 records plus a next URL, then 2 records
            // with none, gives 5.
            while (queryResponse != null && !string.IsNullOrEmpty(queryResponse.NextRecordsUrl))
            {
                request = CreateRestRequest(UriCreator.CreateSanitizedPathUri(queryResponse.NextRecordsUrl), Method.GET);
                response = ExecuteRestRequest(request, client);
                queryResponse = JsonConvert.DeserializeObject<QueryResponse>(response.Content);

                //No records
                if (queryResponse == null || queryResponse.Records.Count <= 0)
                    break;
                recordsList.AddRange(queryResponse.Records);
            }
            return recordsList;
        }

        /// <summary>
        /// With ignoreError true, the error is left on response.ErrorException for the caller to
        /// check, as the describe manager's URL lookups do.
        /// </summary>
        protected virtual IRestResponse ExecuteRestRequest(IRestRequest request, IRestClient client = null, bool ignoreError = false)
        {
            if (client == null)
                client = CreateRestClient();

            var response = client.Execute(request);
            response.ErrorException = response.CreateException();
            if (!ignoreError && response.ErrorException != null)
            {
                throw response.ErrorException;
            }
            return response;
        }

        protected void UpsertAuthorizationHeader(IRestRequest request)
        {
            // Materialised with ToArray so that removing parameters doesn't alter the sequence
            // being enumerated; removing first keeps a single Authorization header when a request
            // is authorised more than once.
            foreach (var parameter in request.Parameters.Where(i => i.Name == "Authorization").ToArray())
            {
                request.Parameters.Remove(parameter);
            }
            request
                .AddHeader("Authorization", "Bearer " + _salesforceConfig.OAuthToken);
        }
    }
}
