/*
 * Fetches a page's HTML with Windows credentials and a shared cookie jar, and gets past a
 * form-based sign-in when the server redirects to one. GetHtmlFromUrl blocks on
 * GetHtmlStreamFromUri, which sends a GET and compares the final response address with the
 * requested one. If they differ, it reads the redirected page. A page without a form action is
 * simply fetched again. A page with one is handed to PostHtmlStream, which posts the page's input
 * values to that action. The same CookieContainer flows through every request, and the post stores
 * it on WebRequestTask.SharedCookieJar.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;


namespace SourceCode.SmartObjects.Services.PdfConverter
{
    internal static class AuthenticatedUrlHtmlHelper
    {
        /// <summary>
        /// Both patterns match case-insensitively and are shared by all calls. _formData yields one
        /// match per input tag whose name attribute comes before its value attribute.
        /// _formPostAction captures the action attribute of the first form tag.
        /// </summary>
        private static Regex _formData = new Regex("<input.*?name=\"([^\"]*)\".*?value=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        private static Regex _formPostAction = new Regex("<form.*?action=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        /// <summary>
        /// Waits synchronously on the async fetch and returns the whole body of whichever response
        /// ends the chain: the original page, the redirected page fetched again, or the answer to
        /// the posted form.
        /// </summary>
        public static string GetHtmlFromUrl(string url, CookieContainer cookieJar)
        {
            Uri urlToCreate;
            Uri.TryCreate(url, UriKind.Absolute, out urlToCreate);
            HttpWebResponse finalResponse = GetHtmlStreamFromUri(urlToCreate, cookieJar).Result;
            return ProcessResponse(finalResponse);
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, so certificates with
        /// chain or name errors are still rejected.
        /// </summary>
        static internal bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public static async Task<HttpWebResponse> GetHtmlStreamFromUri(Uri uri, CookieContainer cookieJar)
        {
            bool wasRedirected = false;

            // The validation callback is process-wide, so it is installed only when no other code
            // has already set one.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAllCertifications);
            }

            HttpWebRequest request = CreateRequest(uri, cookieJar);
            request.Method = "GET";

            // FromAsync wraps the Begin/End pair of HttpWebRequest in a Task, so the response can
            // be awaited.
            WebResponse response = await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, TaskCreationOptions.LongRunning);
            HttpWebResponse returnValue = response as HttpWebResponse;

            // Redirects are followed automatically by CreateRequest, so ResponseUri holds the
            // final address, and a different address is the only sign that a redirect happened.
            if (returnValue.ResponseUri.AbsoluteUri != uri.AbsoluteUri)
            {
                wasRedirected = true;
                // The body is read to decide what to do and the response is then disposed, so the
                // redirected page has to be requested again rather than returned.
                string redirectHtml = ProcessResponse(returnValue);
                Uri redirectUri = returnValue.ResponseUri;
                returnValue?.Dispose();
                // A redirected page with no form action is treated as an ordinary move, and a
                // fresh GET of the redirect address is returned unread.
                if (!_formPostAction.IsMatch(redirectHtml ?? string.Empty))
                {
                    HttpWebRequest pageRequest = CreateRequest(redirectUri, cookieJar);
                    pageRequest.Method = "GET";
                    return (HttpWebResponse)await Task.Factory.FromAsync(pageRequest.BeginGetResponse, pageRequest.EndGetResponse, TaskCreationOptions.LongRunning);
                }
                if (wasRedirected)
                {
                    ErrorMessageLogger.Log(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Authentication requested for url: ({0})", uri.AbsoluteUri));
                    // A redirected page that contains a form is treated as a sign-in page, and its
                    // fields are posted with the shared cookie jar.
                    return await PostHtmlStream(redirectHtml, cookieJar, redirectUri);
                }
            }

            // Without a redirect the response is returned unread, and the caller owns and disposes
            // it.
            return returnValue;
        }

        private static HttpWebRequest CreateRequest(Uri uri, CookieContainer cookieJar)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // Every request carries the same fixed browser-style user agent, the process's default
            // network credentials and gzip decompression.
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.154 Safari/537.36";
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.ContentType = "application/x-www-form-urlencoded";
            // Cookies set by redirects or the sign-in post stay in this container and are sent on
            // every later request that uses it.
            request.CookieContainer = cookieJar;
            request.AllowAutoRedirect = true;
            return request;
        }

        private static string ProcessResponse(HttpWebResponse response)
        {
            string returnValue = null;
            // Disposing the reader also closes the response stream. The method returns null when
            // the response has no stream.
            Stream stream = response.GetResponseStream();
            if (stream != null)
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    returnValue = streamReader.ReadToEnd();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Builds a form-urlencoded body from every input match, in page order. Values are
        /// HTML-decoded, then URL-encoded, while names are copied as they are. Example: name="a"
        /// value="x&amp;amp;y" and name="b" value="1" give "a=x%26y&amp;b=1". HTML with no inputs
        /// gives an empty body.
        /// </summary>
        private static byte[] GetPostData(string html)
        {
            StringBuilder paramz = new StringBuilder();
            MatchCollection matches = _formData.Matches(html);
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                if (i != 0)
                {
                    paramz.Append("&");
                }
                paramz.Append(match.Groups[1].Value);
                paramz.Append("=");
                paramz.Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(match.Groups[2].Value)));
            }
            return Encoding.UTF8.GetBytes(paramz.ToString());
        }

        /// <summary>
        /// Returns the first form's action, or an empty string when there is no match, because a
        /// failed Match has empty groups.
        /// </summary>
        private static string GetPostAction(string html)
        {
            string returnValue = "";
            Match actionMatch = _formPostAction.Match(html);
            if (actionMatch != null)
            {
                returnValue = actionMatch.Groups[1].Value;
            }

            return returnValue;
        }

        private static async Task<HttpWebResponse> PostHtmlStream(string html, CookieContainer cookieJar, Uri baseUri)
        {
            byte[] postData = GetPostData(html);
            Uri urlToCreate;
            // A relative action is resolved against the redirected page's address, and an empty
            // action resolves to that address itself.
            Uri.TryCreate(baseUri, GetPostAction(html), out urlToCreate);
            HttpWebRequest request = CreateRequest(urlToCreate, cookieJar);
            request.Method = "POST";

            // The body must be written before the response is requested.
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(postData, 0, postData.Length);
            }

            WebResponse response = await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, TaskCreationOptions.LongRunning);
            HttpWebResponse returnValue = response as HttpWebResponse;

            // Publishes the container, now holding any cookies set by the post, as
            // WebRequestTask.SharedCookieJar.
            WebRequestTask.SharedCookieJar = cookieJar;
            return returnValue;
        }
    }
}
