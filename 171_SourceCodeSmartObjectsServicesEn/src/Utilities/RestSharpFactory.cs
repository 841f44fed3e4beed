/*
 * Each method passes its arguments unchanged to the matching RestClient or RestRequest constructor
 * and returns the new object as its RestSharp interface.
 */
using System;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
   
    /// <summary>
    /// Rest sharp factory class
    /// </summary>
    internal class RestSharpFactory : IRestSharpFactory
    {
        public IRestClient CreateRestClient()
        {
            // This client has no base URL, so each request it runs must give the full address as
            // its resource.
            return new RestClient();
        }

        public IRestClient CreateRestClient(string baseUrl)
        {
            return new RestClient(baseUrl);
        }

        /// <summary>
        /// Without an explicit method, the request uses the RestSharp default, GET.
        /// </summary>
        public IRestRequest CreateRestRequest()
        {
            return new RestRequest();
        }

        public IRestRequest CreateRestRequest(Method method)
        {
            return new RestRequest(method);
        }

        public IRestRequest CreateRestRequest(string resource)
        {
            return new RestRequest(resource);
        }

        public IRestRequest CreateRestRequest(Uri resource)
        {
            return new RestRequest(resource);
        }

        /// <summary>
        /// A string resource is taken relative to the base URL of the client that executes the
        /// request.
        /// </summary>
        public IRestRequest CreateRestRequest(string resource, Method method)
        {
            return new RestRequest(resource, method);
        }
        public IRestRequest CreateRestRequest(Uri resource, Method method)
        {
            return new RestRequest(resource, method);
        }
    }
}
