// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.IO;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A file read straight from its URL on the site's host (HTTP GET); File.SaveBinaryDirect
    /// writes one the same way (HTTP PUT). Both go with the context's credentials.
    /// </summary>
    public class FileInformation : IDisposable
    {
        private readonly WebResponse _response;

        private FileInformation(WebResponse response)
        {
            _response = response;
            Stream = response.GetResponseStream();
        }

        public Stream Stream { get; }

        internal static FileInformation Open(ClientContext context, string serverRelativeUrl)
        {
            return new FileInformation(CreateRequest(context, serverRelativeUrl, "GET").GetResponse());
        }

        internal static void Save(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var request = CreateRequest(context, serverRelativeUrl, "PUT");
            if (!overwriteIfExists)
                request.Headers["Overwrite"] = "F";
            using (var body = request.GetRequestStream())
                stream.CopyTo(body);
            request.GetResponse().Dispose();
        }

        private static HttpWebRequest CreateRequest(ClientContext context, string serverRelativeUrl, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(context.Url), serverRelativeUrl));
            request.Method = method;
            request.Timeout = context.RequestTimeout;
            if (context.Credentials != null)
                request.Credentials = context.Credentials;
            return request;
        }

        public void Dispose()
        {
            Stream.Dispose();
            _response.Dispose();
        }
    }
}
