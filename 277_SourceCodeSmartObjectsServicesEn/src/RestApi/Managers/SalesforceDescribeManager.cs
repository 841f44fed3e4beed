/*
 * Reads Salesforce metadata over REST: the newest API version path, the instance host from the
 * OAuth user info, and a describe of every object that the /sobjects/ listing returns. The two URL
 * lookups send their own requests with ignoreError set. They fall back to resource defaults when
 * the response carries an error. The object list is built once per manager into _sObjectsCache by
 * starting one async describe per listed object through AddObject and waiting for all of them.
 * Requests are authorised through the base class, which reads the token from the shared
 * SalesforceConfig.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers
{
    /// <summary>
    /// Handles all operations (metadata) related to the salesforce REST API.
    /// </summary>
    internal class SalesforceDescribeManager : SalesforceResourceManager
    {
        /// <summary>
        /// Keyed by the object read from each describe response and valued with that response's raw
        /// JSON; null until GetListOfObjects builds it.
        /// </summary>
        private ConcurrentDictionary<SObject, string> _sObjectsCache;

        internal SalesforceDescribeManager(SalesforceConfig salesforceConfig) : base(salesforceConfig)
        {
        }

        internal string GetApiVersionUrl()
        {
            // Uses the instance URL directly rather than CreateRestClient, and sends no
            // Authorization header.
            var client = new RestClient(_salesforceConfig.InstanceUrl);

            const string resource = "/services/data";
            IRestRequest request = new RestRequest(resource, Method.GET);
            var response = ExecuteRestRequest(request, client, true);
            if (response.ErrorException != null)
            {
                return Resources.DefaultApiVersionUrl;
            }
            // Takes the last array entry as the newest version; an empty array would make Last
            // throw.
            var versions = JArray.Parse(response.Content);
            return versions.Last()["url"]
                .Value<string>();
        }

        internal string GetInstanceUrl()
        {
            var client = new RestClient(_salesforceConfig.LoginUrl);

            const string resource = "/services/oauth2/userinfo";
            IRestRequest request = new RestRequest(resource, Method.GET);
            // Unlike the version lookup, this call carries the bearer token and goes to the login
            // URL rather than the instance.
            UpsertAuthorizationHeader(request);
            var response = ExecuteRestRequest(request, client, true);
            if (response.ErrorException != null)
            {
                return Resources.DefaultInstanceUrl;
            }
            var userInfo = JObject.Parse(response.Content);

            var uri = new Uri(userInfo["urls"]["rest"]
                .Value<string>());
            return uri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Builds the cache once, on first call; later calls return the same dictionary, and a build
        /// that failed part way is discarded so the next call builds it again.
        /// </summary>
        internal ConcurrentDictionary<SObject, string> GetListOfObjects()
        {
            if (_sObjectsCache == null)
            {
                IRestRequest request = new RestRequest(_salesforceConfig.RestApiVersion + "/sobjects/", Method.GET);
                request.RequestFormat = DataFormat.Json;
                UpsertAuthorizationHeader(request);
                var client = CreateRestClient();

                var response = ExecuteRestRequest(request, client);
                var responseObject = JObject.Parse(response.Content);

                // Sorting only fixes the order in which the describe requests are created; the
                // ConcurrentDictionary they fill keeps no order.
                var sObjects = responseObject["sobjects"].ToObject<SObject[]>()
                    .OrderBy(i => i.Name);

                _sObjectsCache = new ConcurrentDictionary<SObject, string>();

                // The query is lazy: each AddObject call, and so each request, starts only when
                // ToArray enumerates it below, and all of them share one client.
                var uris = sObjects.Select(sObject => new
                {
                    sObject,
                    uri = UriCreator.CreateSanitizedPathUri(sObject.SObjectUrls.Describe)
                })
                .Select(a => new
                {
                    a,
                    sObjectRequest = CreateRestRequest(a.uri, Method.GET)
                })
                .Select(a => AddObject(_sObjectsCache, a.a.sObject, client, a.sObjectRequest));
                var ex = new List<Exception>();
                try
                {
                    // Starts one describe request per object and blocks until all finish; a failed
                    // describe discards the cache and the error is passed to the caller.
                    Task.WaitAll(uris.ToArray());
                }
                catch (Exception e)
                {
                    ex.Add(e);
                    _sObjectsCache = null;
                    throw;
                }
            }
            return _sObjectsCache;
        }

        /// <summary>
        /// An error response makes ExecuteRestRequestTaskAsync throw, which faults this task, so
        /// Task.WaitAll rethrows it inside an AggregateException.
        /// </summary>
        private static async Task AddObject(ConcurrentDictionary<SObject, string> sObjectDictionary, SObject sObject, IRestClient client,
            IRestRequest request)
        {
            var response = await ExecuteRestRequestTaskAsync(request, client);
            var obj = JsonConvert.DeserializeObject<SObject>(response.Content);
            sObjectDictionary[obj] = response.Content;
        }
    }
}
