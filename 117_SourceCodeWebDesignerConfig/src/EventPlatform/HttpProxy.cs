/*
 * Thin HttpClient wrapper that forwards GET directly and builds PUT and DELETE requests by hand so
 * an entity tag can be attached as a conditional header. It owns the client passed in and disposes
 * it.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System;

namespace SourceCode.WebDesigner.Config.EventPlatform
{
    public sealed class HttpProxy : IHttpProxy, IDisposable
    {
        HttpClient _client;

        public HttpProxy(HttpClient client)
        {
            _client = client;
        }

        public Uri BaseAddress
        {
            get
            {
                return _client.BaseAddress;
            }
        }

        /// <summary>
        /// A relative requestUri is resolved against the client's BaseAddress.
        /// </summary>
        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return _client.GetAsync(requestUri);
        }

        /// <summary>
        /// requestUri must be absolute, since new Uri throws on a relative string; a supplied etag
        /// becomes If-None-Match.
        /// </summary>
        public Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content, EntityTagHeaderValue etag = null)
        {
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, new Uri(requestUri))
            {
                Method = HttpMethod.Put,
                RequestUri = new Uri(requestUri),
                Content = content
            };

            if (etag != null)
                message.Headers.IfNoneMatch.Add(etag);

            return _client.SendAsync(message);
        }

        /// <summary>
        /// Also needs an absolute requestUri. The etag is sent as If-Match.
        /// </summary>
        public Task<HttpResponseMessage> DeleteAsync(string requestUri, EntityTagHeaderValue etag = null)
        {
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Delete, new Uri(requestUri))
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(requestUri)
            };
            if (etag != null)
                message.Headers.IfMatch.Add(etag);

            return _client.SendAsync(message);
        }

        /// <summary>
        /// Disposing the proxy also disposes the HttpClient given to the constructor, so that
        /// client must not be shared elsewhere.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
                _client.Dispose();
        }
    }
}
