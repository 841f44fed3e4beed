/*
 * Data holder for a cached HTTP response. It keeps the body bytes, content type and encoding,
 * status code, ETag and last-modified validators, expiry, and the ASP.NET HttpCacheability
 * setting. It has no behaviour of its own; whoever creates it fills the fields.
 */
using System;
using System.Web;

namespace SourceCode.Forms.Caching
{
    internal class CacheEntry
    {
        public DateTime LastModified
        {
            get;
            set;
        }

        public string ETag
        {
            get;
            set;
        }

        public string Encoding
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }

        public byte[] Content
        {
            get;
            set;
        }

        public DateTime Expires
        {
            get;
            set;
        }

        public HttpCacheability Cacheability
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }
    }
}
