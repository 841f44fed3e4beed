/*
 * Wraps an HttpWebResponse and reads its body as JSON through the given serializer; disposing the
 * wrapper disposes the underlying response.
 */
using System.Net;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public sealed class WebResponse : IWebResponse
    {
        private readonly HttpWebResponse _httpWebResponse;
        private readonly IJsonSerializer _jsonSerializer;

        public WebResponse(HttpWebResponse httpWebResponse, IJsonSerializer jsonSerializer)
        {
            _httpWebResponse = httpWebResponse;
            _jsonSerializer = jsonSerializer;
        }

        public void Dispose()
        {
            _httpWebResponse.Dispose();
        }

        public T ReadResult<T>()
        {
            // The body stream is disposed after the read, even though the serializer itself leaves
            // it open.
            using (var receiveStream = _httpWebResponse.GetResponseStream())
            {
                return _jsonSerializer.Deserialize<T>(receiveStream);
            }
        }
    }
}
