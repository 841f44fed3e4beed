/*
 * Checks whether a URL answers like a reachable page by sending a single GET with the caller's
 * cookie container and the process's default credentials, without following redirects. Both public
 * methods apply the same acceptance rule to that response: any 2xx status, or one of the listed
 * redirect, not-modified or sign-in codes. One returns a verdict with rejection text, the other
 * returns the accepted response itself.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.PdfConverter.Api.Data
{
    internal static class PingUrlHtmlHelper
    {
        /// <summary>
        /// This function is to check whether a URL is valid or not
        /// </summary>
        /// <param name="uri">URL address for checking</param>
        /// <param name="cookieJar">cookie container for requests</param>
        /// <returns>
        /// It returns 2 values in tuple.
        /// IsValidUrl: Indicate whether a URL is valid or not. True means URL is valid, otherwise, URL is not valid.
        /// ReasonForInvalid: Indicate message for invalid URL.
        /// </returns>
        public static async Task<Tuple<bool, string>> CheckUrlReturnsValidResponse(Uri uri, CookieContainer cookieJar)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                using (HttpResponseMessage response = await GetFinalResponse(uri, cookieJar))
                {

                    if (response.IsSuccessStatusCode || IsAdditionalStatusCodeValid(response.StatusCode))
                    {
                        return new Tuple<bool, string>(true, string.Empty);
                    }
                    // The body is read only for rejected responses, so the message shows what the
                    // server sent back.
                    string content = await response.Content.ReadAsStringAsync();
                    // Index {0} is the newline and {1} the value, so a 404 gives "Status code:
                    // NotFound" and a line break.
                    sb.AppendFormat("Status code: {1}{0}", Environment.NewLine, response.StatusCode);
                    sb.AppendFormat("Reason: {1}{0}", Environment.NewLine, response.ReasonPhrase);
                    sb.AppendFormat("Response:{0}{1}{0}", Environment.NewLine, content);
                }
            }
            catch (HttpRequestException ex)
            {
                sb.AppendFormat("Error Message: {1}{0}", Environment.NewLine, ex.Message);
                // StatusCode is null when no response arrived, such as on a connection failure,
                // and prints as empty; timeouts and other exceptions are not caught here.
                sb.AppendFormat("Status code: {1}{0}", Environment.NewLine, ex.StatusCode);
            }
            return new Tuple<bool, string>(false, sb.ToString());
        }

        /// <summary>
        /// The response of a URL that answers as a page would (success, redirect or a request to sign in), or null.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHtmlStreamFromUri(Uri uri, CookieContainer cookieJar)
        {
            var response = await GetFinalResponse(uri, cookieJar);
            if (response.IsSuccessStatusCode || IsAdditionalStatusCodeValid(response.StatusCode))
            {
                // The caller owns this response and must dispose it; rejected ones are disposed
                // here before returning null.
                return response;
            }

            response.Dispose();
            return null;
        }

        private static bool IsAdditionalStatusCodeValid(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                // Since redirects are not followed, 3xx answers reach this check and count as
                // valid, as do 401 and 403, where a page exists but asks for sign-in.
                case HttpStatusCode.Moved:
                case HttpStatusCode.Found:
                case HttpStatusCode.RedirectMethod:
                case HttpStatusCode.NotModified:
                case HttpStatusCode.RedirectKeepVerb:
                case HttpStatusCode.PermanentRedirect:
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return true;
            }
            return false;
        }

        internal static bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Returns true only when the certificate raised no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private static async Task<HttpResponseMessage> GetFinalResponse(Uri uri, CookieContainer cookieJar)
        {
            // Cookies set by the response land in the caller's container, so later calls sharing
            // it send them back.
            using (HttpClientHandler handler = new HttpClientHandler() { CookieContainer = cookieJar})
            {
                handler.UseDefaultCredentials = true;
                handler.AllowAutoRedirect = false;
                using (HttpClient httpClient = new HttpClient(handler))
                {
                    // GetAsync buffers the whole body by default, so the content stays readable
                    // after the client and handler are disposed.
                    return await httpClient.GetAsync(uri);
                }
            }
        }
    }
}
