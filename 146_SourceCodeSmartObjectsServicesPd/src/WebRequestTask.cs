using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// Downloads one resource that the markup refers to and hands it to the task that stores it: a
    /// style sheet to a CssTask, which fetches its own references in turn, anything else to an
    /// ImageTask. Each address is fetched once; its result is shared by every reference to it.
    /// </summary>
    class WebRequestTask : ParseHierarchy
    {
        /// <summary>
        /// The stored result of each address, by the address as the markup gives it.
        /// </summary>
        public static ConcurrentDictionary<string, Task<string>> CachedResources { get; } = new ConcurrentDictionary<string, Task<string>>();

        /// <summary>
        /// The cookies of the last sign-in that a resource request went through.
        /// </summary>
        public static CookieContainer SharedCookieJar { get; set; }

        public MessageLogger MessageLogger { get; set; }

        public string OriginalUrl { get; private set; }

        public string CurrentUrl { get; private set; }

        public int StartIndex { get; private set; }

        /// <summary>
        /// A copy of the shared cookies, so one request's cookies do not change another's.
        /// </summary>
        public static CookieContainer CloneSharedCookieJar()
        {
            var jar = SharedCookieJar;
            if (jar == null)
            {
                return new CookieContainer();
            }
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, jar);
                stream.Position = 0;
                return (CookieContainer)formatter.Deserialize(stream);
            }
        }

        public Task<string> ProcessUrl(string url, Uri baseUri, int startIndex)
        {
            OriginalUrl = url;
            StartIndex = startIndex;
            var uri = new Uri(baseUri, WebUtility.HtmlDecode(url.Trim()));
            CurrentUrl = uri.AbsoluteUri;
            return CachedResources.GetOrAdd(url, key => Download(uri, baseUri));
        }

        private async Task<string> Download(Uri uri, Uri baseUri)
        {
            using (HttpWebResponse response = await AuthenticatedUrlHtmlHelper.GetHtmlStreamFromUri(uri, CloneSharedCookieJar()))
            using (Stream stream = response.GetResponseStream())
            {
                string contentType = response.ContentType ?? string.Empty;
                BaseWebProcessingTask task = contentType.StartsWith("text/css", StringComparison.OrdinalIgnoreCase)
                    ? new CssTask()
                    : (BaseWebProcessingTask)new ImageTask();
                task.Parent = this;
                task.BaseUri = baseUri;
                task.CurrentUri = response.ResponseUri;
                task.StartIndex = StartIndex;
                task.MessageLogger = MessageLogger;
                task.Extension = Extension(uri, contentType);
                return await task.ProcessReponse(stream);
            }
        }

        /// <summary>
        /// The extension of the address's file, else the subtype of the content type: "image/png"
        /// gives "png".
        /// </summary>
        private static string Extension(Uri uri, string contentType)
        {
            string extension = Path.GetExtension(uri.AbsolutePath).TrimStart('.');
            if (extension.Length > 0)
            {
                return extension;
            }
            string subtype = contentType.Split(';')[0];
            return subtype.Substring(subtype.IndexOf('/') + 1).Trim();
        }
    }
}
