using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;

namespace SourceCode.Security.Claims.Web.AppFramework
{
    /// <summary>
    /// Base HTTP handler with request and response header conditional processing
    /// </summary>
    public abstract class BaseHandler : IHttpHandler
    {
        /// <summary>
        /// Handler cache entry
        /// </summary>
        public class HandlerCacheEntry
        {
            /// <summary>
            /// Gets or sets the content encoding
            /// </summary>
            public string Encoding { get; set; }

            /// <summary>
            /// Gets or sets the content type
            /// </summary>
            public string ContentType { get; set; }

            /// <summary>
            /// Gets or sets the content bytes
            /// </summary>
            public byte[] Content { get; set; }

            /// <summary>
            /// Gets or sets the content ETag
            /// </summary>
            public string ETag { get; set; }

            /// <summary>
            /// Gets or sets the last modification time
            /// </summary>
            public DateTime LastModified { get; set; }

            /// <summary>
            /// Gets or sets the expiration time
            /// </summary>
            public DateTime Expires { get; set; }

            /// <summary>
            /// Gets or sets the cacheability
            /// </summary>
            public HttpCacheability Cacheability { get; set; }
        }

        /// <summary>
        /// Implemented by subclasses to write the response (content and headers) to the <paramref name="entry" />.
        /// </summary>
        /// <param name="context"><see cref="HttpContext"/></param>
        /// <param name="entry"><see cref="HandlerCacheEntry"/></param>
        protected abstract void ProcessRequest(HttpContext context, HandlerCacheEntry entry);

        /// <summary>
        /// Serves cached content when present; otherwise asks the subclass for content, compresses
        /// it, tags it with an ETag and caches it unless cacheability is NoCache.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                HttpRequest request = context.Request;
                HttpResponse response = context.Response;
                Cache cache = context.Cache;

                // Returns the name of the content encoding supported by the client
                string encoding = GetContentEncoding(context);

                // Gets the cache entry from cache
                string cacheKey = GetCacheKeyWithEncoding(context);
                // The key includes the chosen encoding, so gzip, deflate and uncompressed bodies
                // are cached separately and never served to a client that cannot read them.
                var cacheEntry = cache[cacheKey] as HandlerCacheEntry;

                // Gets the conditions from the request
                bool notModified = false;
                if (cacheEntry != null)
                {
                    // Process If-None-Match
                    string ifNoneMatch = request.Headers["If-None-Match"];
                    if (!string.IsNullOrEmpty(ifNoneMatch))
                    {
                        // Exact ordinal match against the stored tag; a header listing several
                        // tags or a quoted tag will not match.
                        if (cacheEntry.ETag.Equals(ifNoneMatch, StringComparison.Ordinal))
                        {
                            notModified = true;
                        }
                    }
                    else
                    {
                        // If If-None-Match is not specified, If-Modified-Since should be processed
                        string ifModifiedSince = request.Headers["If-Modified-Since"];
                        // DateTime.Parse throws on a malformed header, which lands in the 500
                        // handler below.
                        if (!string.IsNullOrEmpty(ifModifiedSince) &&
                            cacheEntry.LastModified <= DateTime.Parse(ifModifiedSince).ToUniversalTime())
                        {
                            notModified = true;
                        }
                    }
                }
                else
                {
                    // A cache miss always produces a full response; notModified stays false even
                    // if the client sent conditions.
                    cacheEntry = new HandlerCacheEntry();

                    // Call the inherited class to do the actual work
                    ProcessRequest(context, cacheEntry);

                    // Get the content and encode it according to supported encoding
                    byte[] content = cacheEntry.Content;
                    if ("gzip".Equals(encoding, StringComparison.OrdinalIgnoreCase))
                    {
                        content = CompressionUtility.GZip(content, CompressionMode.Compress);
                    }
                    else if ("deflate".Equals(encoding, StringComparison.OrdinalIgnoreCase))
                    {
                        content = CompressionUtility.Deflate(content, CompressionMode.Compress);
                    }

                    // The stored content is the compressed form, so cache hits skip compression.
                    cacheEntry.Content = content;

                    // Computes the ETag based on the content
                    lock (_hasherSync)
                    {
                        // The hash is over the compressed bytes, so each encoding of the same
                        // content gets its own ETag. The shared hasher is not safe for concurrent
                        // use, hence the lock.
                        cacheEntry.ETag = Convert.ToBase64String(Hasher.ComputeHash(content));
                    }

                    // Truncates last modification time and expiration time to seconds
                    if (cacheEntry.LastModified != DateTime.MinValue)
                    {
                        // HTTP dates carry whole seconds only; truncating keeps the stored value
                        // equal to what clients send back. Example: 12:00:05.7 becomes 12:00:05.
                        long ticks = cacheEntry.LastModified.ToUniversalTime().Ticks;
                        cacheEntry.LastModified = new DateTime(ticks - (ticks % 10000000), DateTimeKind.Utc);
                    }

                    if (cacheEntry.Expires != DateTime.MinValue)
                    {
                        long ticks = cacheEntry.Expires.ToUniversalTime().Ticks;
                        cacheEntry.Expires = new DateTime(ticks - (ticks % 10000000), DateTimeKind.Utc);
                    }

                    // Cache the response only if cacheability is not NoCache
                    if (cacheEntry.Cacheability != HttpCacheability.NoCache)
                    {
                        // Absolute expiry at Expires (none when unset) with no sliding window. Cache.Add
                        // leaves an existing entry in place if another request added the key first.
                        cache.Add(
                            cacheKey,
                            cacheEntry,
                            null,
                            cacheEntry.Expires != DateTime.MinValue ? cacheEntry.Expires : Cache.NoAbsoluteExpiration,
                            TimeSpan.Zero,
                            CacheItemPriority.Normal,
                            null);
                    }
                }

                // Set the appropriate context type which
                // was defined during the actual write-up.
                response.ContentType = cacheEntry.ContentType;

                // Let the Cache-Control be generated
                response.Cache.SetCacheability(cacheEntry.Cacheability);

                if (!string.IsNullOrEmpty(encoding))
                {
                    // Set content-encoding header
                    response.Headers.Add("Content-Encoding", encoding);
                }

                // MinValue means the subclass set no modification time, so no header is sent.
                if (cacheEntry.LastModified > DateTime.MinValue &&
                    cacheEntry.LastModified.ToUniversalTime() <= DateTime.UtcNow)
                {
                    // The response can only contain Last-Modified header when its
                    // value is not later than Date.
                    response.Cache.SetLastModified(cacheEntry.LastModified);
                }

                if (!string.IsNullOrEmpty(cacheEntry.ETag))
                {
                    // Set ETag header
                    response.Cache.SetETag(cacheEntry.ETag);
                }


                // MinValue means no expiry was set; no Expires or max-age is sent.
                if (cacheEntry.Expires != DateTime.MinValue)
                {
                    // Set both "Expires" and "max-age" headers
                    response.Cache.SetExpires(cacheEntry.Expires);
                    // Example: Expires ten minutes ahead gives max-age of 600 seconds.
                    response.Cache.SetMaxAge(cacheEntry.Expires.Subtract(DateTime.UtcNow));
                    // Resource is valid until this "Expires" time
                    response.Cache.SetValidUntilExpires(true);
                }

                // Ensure that "Vary:*" is not added to response
                response.Cache.SetOmitVaryStar(true);

                // 304 sends headers only; the body must not be written.
                if (notModified)
                {
                    response.StatusCode = 304;
                }
                else
                {
                    // Send the content
                    response.BinaryWrite(cacheEntry.Content);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Clears whatever the subclass or earlier steps wrote, so the error reply does not
                // mix with partial content or cached headers.
                context.Response.ClearContent();
                context.Response.ClearHeaders();
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.StatusCode = 500;
                // ContentType is read after ClearHeaders, so this reflects what ClearHeaders
                // leaves on the response.
                string contentType = context.Response.ContentType.ToLowerInvariant();
                // Exception details are sent only when custom errors are off.
                string details = context.IsCustomErrorEnabled
                    ? "An error occurred while processing the request."
                    : e.ToString();
                // Script requests get the error as an alert call so the consuming page can show
                // it.
                if (contentType == "text/javascript" || contentType == "application/x-javascript")
                {
                    context.Response.Write(
                        string.Format("alert('{0}');", HttpUtility.JavaScriptStringEncode(details)));
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(details);
                }
            }
        }

        /// <summary>
        /// Instances keep no per-request state, so ASP.NET may reuse one instance across requests.
        /// </summary>
        public virtual bool IsReusable => true;

        /// <summary>
        /// Get the cache key based on the requested path by default
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected virtual string GetCacheKey(HttpContext context)
        {
            // Different query strings are cached as separate entries.
            return context.Request.Url.PathAndQuery;
        }

        private string GetCacheKeyWithEncoding(HttpContext context)
        {
            // Example: "/app/script.js?v=2" with gzip gives "/app/script.js?v=2_gzip"; with no
            // supported encoding the key ends in "_".
            return GetCacheKey(context) + "_" + GetContentEncoding(context);
        }

        /// <summary>
        /// Returns name of the content encoding supported by the client
        /// </summary>
        /// <returns></returns>
        protected string GetContentEncoding(HttpContext context)
        {
            // Null means send the content uncompressed.
            string encoding = null;
            string acceptEncoding = context.Request.Headers["Accept-Encoding"];
            if (!string.IsNullOrEmpty(acceptEncoding))
            {
                // A plain substring check: gzip wins over deflate whenever both appear, and
                // q-values are not considered.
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

        /// <summary>
        /// Guards the shared Hasher, which all handler instances and threads use.
        /// </summary>
        protected static object _hasherSync;

        static BaseHandler()
        {
            _hasherSync = new object();
            Hasher = MD5.Create();
        }

        protected static HashAlgorithm Hasher { get; private set; }
    }
}
