/*
 * Sends a single GET request to a URL, applying the caller's settings for default credentials,
 * redirects, keep-alive and pre-authentication, and returns the raw response.
 */
using System.Net;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Plain GET requests to the product's own web services.
    /// </summary>
    public static class WebServiceHelper
    {
        public static HttpWebResponse DoHttpWebRequest(string url, bool useDefaultCredentials, bool allowAutoRedirect, bool keepAlive, bool preAuthenticate)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.UseDefaultCredentials = useDefaultCredentials;
            request.AllowAutoRedirect = allowAutoRedirect;
            request.KeepAlive = keepAlive;
            request.PreAuthenticate = preAuthenticate;
            // GetResponse throws WebException for error status codes and network failures; the
            // caller owns the returned response and must dispose it to free the connection.
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
