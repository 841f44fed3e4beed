/*
 * Sends a JSON POST through HttpWebRequest. The body is serialized straight into the request
 * stream, and the reply is wrapped with the same serializer so it can be read later.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public sealed class WebClient : IWebClient
    {
        private readonly IJsonSerializer _jsonSerializer;

        public WebClient(IJsonSerializer jsonSerializer)
        {
            // Null is rejected here because Post, and every response it returns, depends on the
            // serializer.
            if (jsonSerializer == null) throw new ArgumentNullException(nameof(jsonSerializer));

            _jsonSerializer = jsonSerializer;
        }

        public IWebResponse Post<T>(Uri uri, T body)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);

            httpWebRequest.UserAgent = "K2HostServer_OAuth";
            httpWebRequest.Method = Constants.Method.Post;
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.AuthenticationLevel = AuthenticationLevel.None;

            // The request stream is closed before GetResponse is called, which completes the
            // request body.
            using (var stream = httpWebRequest.GetRequestStream())
            {
                _jsonSerializer.Serialize(body, stream);
            }

            // HttpWebRequest throws WebException for error status codes, so no wrapper is built
            // for those.
            return new WebResponse((HttpWebResponse)httpWebRequest.GetResponse(), _jsonSerializer);
        }
    }
}
