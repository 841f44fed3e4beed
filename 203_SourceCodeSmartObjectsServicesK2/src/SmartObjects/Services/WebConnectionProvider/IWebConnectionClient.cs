/*
 * Contract for a client that builds an endpoint UriBuilder from a target URI and sends a service
 * URI with a chosen HTTP method, yielding a Guid.
 */
using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using uri = System.Uri;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider
{
    public interface IWebConnectionClient
    {
        UriBuilder GetEndpointUriBuilder(
            string targetUri);

        Task<Guid> SendUri(
            HttpMethod method,
            string serviceUri);
    }
}
