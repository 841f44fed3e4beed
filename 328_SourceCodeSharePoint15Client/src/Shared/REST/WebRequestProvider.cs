/*
 * Wraps HttpWebRequest for SharePoint REST calls. CreateRequest sets the verb, the Accept header,
 * the timeout and the credentials. The internal overload adds a UTF-8 JSON body when there is one.
 * GetResponse reads the whole answer as text and parses it into a JObject. ExecuteWebRequest
 * chains these steps into one call.
 */
namespace SourceCode.SharePoint15.Client.Shared.REST
{
    using System.IO;
    using System.Net;
    using System.Text;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Sends requests to SharePoint's REST API: verbose JSON both ways, signed in with the OAuth
    /// access token when there is one and with the current login otherwise.
    /// </summary>
    public class WebRequestProvider
    {
        /// <summary>
        /// The same media type serves as Accept on every request and as Content-Type when a body is
        /// sent.
        /// </summary>
        private const string JsonVerbose = "application/json;odata=verbose";

        public WebRequestProvider(int serviceTimeout)
        {
            ServiceTimeout = serviceTimeout;
        }

        public int ServiceTimeout { get; }

        public HttpWebRequest CreateRequest(string url, string method, string oAuthToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = JsonVerbose;
            // The value is in milliseconds. Zero or less leaves the HttpWebRequest default in
            // place.
            if (ServiceTimeout > 0)
            {
                request.Timeout = ServiceTimeout;
            }

            // A null or empty token falls back to the Windows credentials of the running process.
            if (string.IsNullOrEmpty(oAuthToken))
            {
                request.UseDefaultCredentials = true;
            }
            else
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + oAuthToken;
            }

            return request;
        }

        /// <summary>
        /// The answer of the request as JSON; an empty answer gives an empty object.
        /// </summary>
        public JObject GetResponse(HttpWebRequest request)
        {
            var body = GetResponseText(request);
            return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
        }

        public string GetResponseText(HttpWebRequest request)
        {
            // GetResponse throws WebException for a non-success status, so no body is read then.
            // Both the response and the reader are disposed after reading.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public JObject ExecuteWebRequest(string url, HTTPMethodType method, string oAuthToken, string body = null)
        {
            return GetResponse(CreateRequest(url, method, oAuthToken, body));
        }

        internal HttpWebRequest CreateRequest(string url, HTTPMethodType method, string oAuthToken, string body)
        {
            // The enum name becomes the HTTP verb, so HTTPMethodType.POST sends "POST".
            var request = CreateRequest(url, method.ToString(), oAuthToken);
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = JsonVerbose;
                // The length counts UTF-8 bytes, not characters: "é" adds 2. It must be set before
                // GetRequestStream opens the stream.
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            else if (method == HTTPMethodType.POST)
            {
                // A POST with no body states a zero length rather than leaving it unset.
                request.ContentLength = 0;
            }

            return request;
        }
    }
}
