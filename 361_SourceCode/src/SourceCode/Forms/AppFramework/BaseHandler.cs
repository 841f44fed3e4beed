using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Threading;
using System.Web.UI;
using SourceCode.Forms.Utilities;


namespace SourceCode.Forms.AppFramework
{
    // Base class that simplifies creating .axd HTTP Handlers that:
    //    H:  Allow you to use the file's "last modified" timestamp and a simple file identifier for caching purposes
    //    H:  Compute a hash of the entire response, compare it to the browser's eTag header, and send 304 (not modified) responses when appropriate
    //    H:  Code for handling response encoding and gzip requests (testing for "accept-encoding" header)
    //    H:  Buffers the response it computes in cache for future requests

    /// <summary>
    /// Handler for All JavaScript And Style Sheet Requests
    /// </summary>
    public abstract class BaseHandler : IHttpHandler
    {
        /// <summary>
        /// One lock shared by all handlers, because the single shared HashAlgorithm instance must
        /// not be used by two threads at once.
        /// </summary>
        protected static object _hasherSync;
        public virtual bool IsReusable { get { return true; } }

        static BaseHandler()
        {
            _hasherSync = new object();
            // The hash only gives a content fingerprint for the ETag; one instance is made per app
            // domain and reused under _hasherSync.
            Hasher = System.Security.Cryptography.MD5.Create();
        }

        protected static HashAlgorithm Hasher { get; private set; }

        #region Method : ProcessRequest
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                HttpRequest request = context.Request;
                HttpResponse response = context.Response;
                Cache cache = context.Cache;

                string encoding = GetContentEncoding(context);
                // The key includes the chosen encoding, so gzip, deflate and plain bodies for one
                // URL are cached apart and never served to the wrong client.
                string key = GetCacheKeyWithEncoding(context);

                HandlerCacheEntry entry = cache[key] as HandlerCacheEntry;

                bool settingContentOnly = false;

                if (entry != null)
                {
                    // check to see if the eTag that came back matches any of our cached entries.  If so, just send back a 304 and return

                    string etagHeader = request.Headers["If-None-Match"];
                    if (!String.IsNullOrEmpty(etagHeader))
                    {
                        // The compare is exact and ordinal, so a list of tags or a weak tag in
                        // If-None-Match never matches.
                        if (entry.ETag.Equals(etagHeader, StringComparison.Ordinal))
                        {
                            // The name is inverted: true means answer 304 with headers only and
                            // send no body.
                            settingContentOnly = true;    // we still want to write out the headers, but don't need to write out the content
                        }
                    }
                    else
                    {
                        // next, test to see if the If-Modified-Since header is set.  If so, return not-modified status codes
                        // when appropriate

                        string ifModSinceHeader = request.Headers["If-Modified-Since"];
                        // DateTime.Parse throws on a malformed header; that exception reaches the
                        // outer catch and produces a 500 response.
                        if (!String.IsNullOrEmpty(ifModSinceHeader) && entry.LastModified <= DateTime.Parse(ifModSinceHeader).ToUniversalTime())
                        {
                            settingContentOnly = true;
                        }
                    }
                }
                else
                {
                    entry = new HandlerCacheEntry();

                    // Ask concrete classes to process the request to see what happens (including setting
                    // stuff in the HttpCachePolicy

                    this.ProcessRequest(context, entry);

                    // The concrete handler fills Content with uncompressed bytes; it is compressed
                    // once here and cached already encoded.
                    byte[] content = entry.Content;

                    // Compress (or not) as necessary
                    if ("gzip".Equals(encoding, StringComparison.OrdinalIgnoreCase))
                    {
                        content = CompressionUtility.GZip(content, CompressionMode.Compress);
                    }
                    else if ("deflate".Equals(encoding, StringComparison.OrdinalIgnoreCase))
                    {
                        content = CompressionUtility.Deflate(content, CompressionMode.Compress);
                    }

                    entry.Content = content;

                    // compute the eTag for this item

                    lock (_hasherSync)
                    {
                        // The hash is taken over the compressed bytes, so each encoding of one
                        // resource gets its own ETag.
                        entry.ETag = Convert.ToBase64String(Hasher.ComputeHash(content));
                    }

                    // trancate the dates to the nearest second to reflect what browsers will cache.  This is important
                    // when computing "not-modified" type headers.

                    if (entry.LastModified != DateTime.MinValue)
                    {
                        long ticks = entry.LastModified.ToUniversalTime().Ticks;
                        // Cuts to whole seconds in UTC, e.g. 12:00:05.730 becomes 12:00:05, so it
                        // compares equal to the second-precision If-Modified-Since date a browser
                        // sends back.
                        entry.LastModified = new DateTime(ticks - (ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
                    }

                    // Fix for #1664507
                    if (entry.Expires != DateTime.MinValue)
                    {
                        long expiresTicks = entry.Expires.ToUniversalTime().Ticks;
                        // Expires is cut the same way, so the Expires header and the cache expiry
                        // line up on whole seconds.
                        entry.Expires = new DateTime(expiresTicks - (expiresTicks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
                    }


                    // Add this item to the cache if it should be cached

                    if (entry.Cacheability != HttpCacheability.NoCache)
                    {
                        // Expires is used as an absolute expiry; when it is MinValue the entry is
                        // already expired by that date. Cache.Add leaves an existing entry for the
                        // same key in place when two requests race.
                        cache.Add(key, entry, null, entry.Expires, TimeSpan.Zero, CacheItemPriority.Normal, null);
                    }

                }

                response.ContentType = entry.ContentType;
                response.Cache.SetCacheability(entry.Cacheability);

                if (!String.IsNullOrEmpty(encoding))
                {
                    response.Headers.Add("Content-Encoding", encoding);
                }

                // A Last-Modified date in the future is not sent, because SetLastModified does not
                // accept dates later than now.
                if (entry.LastModified > DateTime.MinValue && entry.LastModified.ToUniversalTime() <= DateTime.UtcNow)
                {
                    response.Cache.SetLastModified(entry.LastModified);
                }

                if (!String.IsNullOrEmpty(entry.ETag))
                {
                    response.Cache.SetETag(entry.ETag);
                }

                if (entry.Expires != DateTime.MinValue)
                {
                    response.Cache.SetExpires(entry.Expires);
                    // Max-age is the time left until Expires; it is smaller on every hit served
                    // from the cache.
                    response.Cache.SetMaxAge(entry.Expires.Subtract(DateTime.UtcNow));
                    response.Cache.SetValidUntilExpires(true);
                }

                // Leaves out "Vary: *", which would stop clients from caching the response at all.
                response.Cache.SetOmitVaryStar(true);

                // finally, only write out the content if we don't have a 304 (not-modified) type result

                if (settingContentOnly)
                {
                    response.StatusCode = 304;
                }
                else
                {
                    response.BinaryWrite(entry.Content);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex);

                context.Response.ClearContent();
                context.Response.ClearHeaders();
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.StatusCode = 500;
                // The old ContentType is read after the headers are cleared, so the error format
                // still follows the type the handler had set.
                string contentType = context.Response.ContentType.ToLowerInvariant();

                if (contentType == "text/javascript" || contentType == "application/x-javascript")
                {
                    // Script requests get the error as runnable script, so a page that includes
                    // the resource can show the failure.
                    context.Response.Write(ExceptionHandler.BuildErrorScript(ex, "Failed To Build Resource"));
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.Write("Failed To Build Resource");
                }
            }
        }/* END METHOD: ProcessRequest. */
        #endregion

        #region Method : GetCacheKey

        /// <summary>
        /// Derived handlers can override this when the path and query do not identify the content
        /// on their own.
        /// </summary>
        protected virtual string GetCacheKey(HttpContext context)
        {
            return context.Request.Url.PathAndQuery;
        }/* END METHOD: GetCacheKey. */
        #endregion

        #region Method : GetCacheKeyWithEncoding

        private string GetCacheKeyWithEncoding(HttpContext context)
        {
            // With no accepted encoding the key ends in "_" alone.
            return GetCacheKey(context) + "_" + this.GetContentEncoding(context);
        }
        #endregion

        #region Method : GetContentEncoding
        /// <summary>
        /// Gets the content encoding.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected string GetContentEncoding(HttpContext context)
        {
            string encoding = null;
            string acceptEncoding = context.Request.Headers["Accept-Encoding"];
            if (!String.IsNullOrEmpty(acceptEncoding))
            {
                // Plain substring tests: q-values are ignored, so "gzip;q=0" still picks gzip, and
                // gzip always wins over deflate.
                if (acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    encoding = "gzip";
                }
                else if (acceptEncoding.IndexOf("deflate", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    encoding = "deflate";
                }
            }

            return encoding;
        }
        #endregion

        #region Method : ProcessRequest (Abstract)

        protected abstract void ProcessRequest(HttpContext context, HandlerCacheEntry entry);

        #endregion

        #region Class : HandlerCacheEntry

        /// <summary>
        /// Internal class used to store the bytes to be returned, as well as the HTTP headers (last modified, expires, cacheability, etc)
        /// </summary>
        public class HandlerCacheEntry
        {
            /// <summary>
            /// Gets or sets the encoding.
            /// </summary>
            /// <value>The encoding.</value>
            public string Encoding { get; set; }
            /// <summary>
            /// Gets or sets the type of the content.
            /// </summary>
            /// <value>The type of the content.</value>
            public string ContentType { get; set; }
            /// <summary>
            /// Gets or sets the content.
            /// </summary>
            /// <value>The content.</value>
            public byte[] Content { get; set; }
            /// <summary>
            /// Gets or sets the ETag.
            /// </summary>
            /// <value>The ETag.</value>
            public string ETag { get; set; }
            /// <summary>
            /// Gets or sets the last modified.
            /// </summary>
            /// <value>The last modified.</value>
            public DateTime LastModified { get; set; }
            /// <summary>
            /// Gets or sets the expires.
            /// </summary>
            /// <value>The expires.</value>
            public DateTime Expires { get; set; }
            /// <summary>
            /// Gets or sets the cacheability.
            /// </summary>
            /// <value>The cacheability.</value>
            public HttpCacheability Cacheability { get; set; }
        }/* END CLASS: HandlerCacheEntry. */
        #endregion

    }/* END CLASS: BaseHandler. */
}/* END NAMESPACE: SourceCode.Forms.AppFramework.BaseHandler. */
