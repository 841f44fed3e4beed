/*
 * Sends JavaScript to a remote script service over HTTP and turns the service's reply into a Guid
 * or an exception. SendScript chooses between a multipart upload of the decoded script and a
 * request that carries only a file URL. SendAndHandle sends the request and disposes the response.
 * HandleResponse decides the outcome from the status code. Every URI starts from the injected
 * HttpClient's base address under a path fixed by the environment id, and both are held from
 * construction on.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.JsServiceProvider
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using SourceCode.JsServiceProvider.Common;

    /// <summary>
    /// Provides client helpers and wrapper methods.
    /// </summary>
    public class JsspClient : IJsspClient
    {
        private readonly HttpClient _httpClient;
        private readonly Guid _environmentId;

        /// <summary>
        /// Initializes a new instance of the <see cref="JsspClient"/> class.
        /// </summary>
        /// <param name="httpClient">Http Client.</param>
        /// <param name="environmentId">Environment Guid.</param>
        /// <exception cref="ArgumentNullException">httpClient</exception>
        public JsspClient(HttpClient httpClient, Guid environmentId)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient));
            }

            // Guid.Empty is refused, so every path built later carries a real environment id.
            if (environmentId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            _httpClient = httpClient;
            _environmentId = environmentId;
        }

        public Uri BaseAddress => _httpClient.BaseAddress;

        /// <summary>
        /// Setting Path replaces any path in the base address and keeps its scheme, host and port;
        /// the Guid is written in its default hyphenated form.
        /// </summary>
        public UriBuilder GetServicesUriBuilderForScript(Guid scriptId) => new UriBuilder(_httpClient.BaseAddress)
        {
            Path = $"api/v1/environments/{_environmentId}/services/{scriptId}",
        };

        public UriBuilder GetScriptUriBuilder(string scriptName) => new UriBuilder(_httpClient.BaseAddress)
        {
            Path = $"api/v1/environments/{_environmentId}/scripts/{scriptName}",
        };

        public async Task<string> SendAndHandle(HttpRequestMessage request, string fileName)
        {
            // The response is disposed only after HandleResponse has awaited the body, so the
            // content is still readable while it is parsed.
            using (HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                return await HandleResponse(response, r => r).ConfigureAwait(false);
            }
        }

        public async Task<Guid> SendScript(HttpMethod method, string fileUrl, string fileName, string base64File)
        {
            // A non-blank base64File takes priority, so passing both a file and a URL uploads the
            // file and ignores the URL.
            if (!string.IsNullOrWhiteSpace(base64File))
            {
                UriBuilder uriBuilder = GetScriptUriBuilder(scriptName: fileName);
                using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(method: method, requestUri: uriBuilder.Uri))
                {
                    // This is null when the decoded script is absent or the 'scnull' marker; the
                    // request then goes out with no body.
                    using (MultipartFormDataContent formContent = GetMultipartFormDataContent(base64File: base64File, fileName: fileName))
                    {
                        httpRequestMessage.Content = formContent;
                        string response = await SendAndHandle(httpRequestMessage, fileName).ConfigureAwait(false);
                        // The success body must be Guid text, otherwise Guid.Parse throws a
                        // FormatException.
                        return Guid.Parse(response);
                    }
                }
            }
            else
            {
                var uri = GetUriForScriptUrl(scriptName: fileName, fileUrl: fileUrl);
                using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(method: method, requestUri: uri))
                {
                    string response = await SendAndHandle(httpRequestMessage, fileName).ConfigureAwait(false);
                    return Guid.Parse(response);
                }
            }
        }

        /// <summary>
        /// Only 200 and 201 reach the projection. A null Content becomes the empty string, which
        /// SendScript's Guid.Parse would then reject.
        /// </summary>
        internal async Task<T> HandleResponse<T>(HttpResponseMessage response, Func<string, T> okOrCreated)
        {
            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                case System.Net.HttpStatusCode.Created:
                    var content = string.Empty;
                    if (response.Content != null)
                    {
                        content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }

                    return okOrCreated(content);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw await response.BuildExceptionAsync().ConfigureAwait(false);
            }

            // Reached only by other success codes, such as 204, which are still thrown with the
            // reason phrase.
            throw new Exception(response.ReasonPhrase);
        }

        private Uri GetUriForScriptUrl(string scriptName, string fileUrl)
        {
            UriBuilder uriBuilder = GetScriptUriBuilder(scriptName: scriptName);
            // For example, a URL containing a space and slashes is sent with ':' as %3A, '/' as
            // %2F and the space as %20, so the whole URL stays a single query value.
            uriBuilder.Query = string.Format(CultureInfo.InvariantCulture, "{0}={1}", "fileUri", Uri.EscapeDataString(fileUrl));
            return uriBuilder.Uri;
        }

        private static string GetFileContentString(string base64File)
        {
            if (string.IsNullOrWhiteSpace(base64File))
            {
                return null;
            }

            // The input must be XML whose root is named file and which has a content child holding
            // base64 text. Non-XML throws an XmlException, and any other root name gives a null
            // result.
            XDocument document = XDocument.Parse(base64File);

            string base64FileContent = document?.Element("file")?.Element("content")?.Value;

            if (string.Equals(base64FileContent, "scnull", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(base64FileContent))
            {
                // Invalid base64 throws a FormatException. Valid text such as 'YWJj' decodes to
                // bytes that are read as UTF-8, giving 'abc'.
                byte[] data = Convert.FromBase64String(base64FileContent);
                return System.Text.Encoding.UTF8.GetString(data);
            }

            return null;
        }

        private static MultipartFormDataContent GetMultipartFormDataContent(string base64File, string fileName)
        {
            if (string.IsNullOrEmpty(base64File))
            {
                throw new ArgumentNullException(nameof(base64File));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Get the string that contains javascript
            string content = GetFileContentString(base64File);

            if (content != null)
            {
                // The script goes in a form part named file, with fileName as its file name;
                // StringContent sends it as UTF-8 text/plain.
                return new MultipartFormDataContent()
                    {
                        {
                            new StringContent(content), "file", fileName
                        },
                    };
            }

            return null;
        }
    }
}
