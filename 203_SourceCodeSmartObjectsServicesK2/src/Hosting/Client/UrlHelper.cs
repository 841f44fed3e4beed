/*
 * Checks that an absolute URL answers a plain HTTP request with status 200, and throws otherwise.
 * For https addresses, the optional callback given to the constructor receives the request before
 * it is sent, so the callback can configure it.
 */
using SourceCode.SmartObjects.Services.K2Management.Properties;
using System;
using System.Net;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class UrlHelper
    {
        private readonly Action<WebRequest> _setSslCertificates;
        public UrlHelper(Action<WebRequest> setSslCertificates) => _setSslCertificates = setSslCertificates;

        public void VerifyEndpoint(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                throw new UriFormatException(Resources.ErrorInvalidUrl);
            }

            // WebRequest.Create returns a non-HTTP request for schemes such as ftp or file, and
            // the cast turns that into null.
            var request = WebRequest.Create(uri) as HttpWebRequest;
            if (request == null)
            {
                throw new WebException(Resources.ErrorFailedToCreateWebRequestFromUrl);
            }

            if ((_setSslCertificates != null) && uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                _setSslCertificates(request);
            }

            // The response is disposed once its status has been read.
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                // GetResponse itself throws WebException for error statuses such as 404 or 500.
                // This check therefore catches other non-200 answers that get this far, such as
                // 204.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    throw new WebException(response != null ? $"{response.StatusCode} - {response.StatusDescription}" : Resources.ErrorNullHttpResponse);
                }
            }
        }
    }
}
