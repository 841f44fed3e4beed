/*
 * Serves .css files with every matching url(...) reference rewritten to carry the assembly file
 * version as a query string, so the referenced URLs change whenever that version changes. The
 * rewritten text is cached per physical path in a static dictionary for the life of the
 * application domain. As a result, edits to a cached file on disk are not served until the domain
 * restarts. A double-checked lock ensures only one thread reads and rewrites each file the first
 * time it is requested.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace SourceCode.BeltaTia.WebServices
{
    public class CssHandler : IHttpHandler
    {
        private const String ResponseContentType = "text/css";
        private static readonly object syncObject = new object();
        private static ConcurrentDictionary<String, String> cache = new ConcurrentDictionary<String, String>();

        public void ProcessRequest(HttpContext context)
        {
            var path = context.Server.MapPath(context.Request.Url.AbsolutePath);
            if (!File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }

            if (!cache.ContainsKey(path))
            {
                lock (syncObject)
                {
                    if (!cache.ContainsKey(path))
                    {
                        var css = File.ReadAllText(path);
                        cache[path] = VersionEmbeddedUrls(css);
                    }
                }
            }

            using (var streamWriter = new StreamWriter(context.Response.OutputStream))
                streamWriter.Write(cache[path]);

            context.Response.CacheControl = HttpCacheability.Public.ToString();
            context.Response.ContentType = ResponseContentType;
            context.Response.StatusCode = 200;
        }

        public bool IsReusable
        {
            get { return false; }
        }

        private string VersionEmbeddedUrls(string cssContents)
        {
            var versionPart = "?_v=" + Utilities.AssemblyFileVersion;

            // Group 1 captures url( with optional quotes and a path containing a dot, stopping
            // before #, ?, a quote or ). Any ? after it is dropped, and the rest of the line is
            // kept in group 2. For example, url(img/a.png) becomes url(img/a.png?_v=VERSION),
            // while url(#id) is left alone.
            var regex = @"(url\S*\([""']*[^#\?'""\)]+\.[^#\?'""\)]+)[\?]*(.*)";
            var replacement = "$1" + versionPart + "$2";

            return Regex.Replace(cssContents, regex, replacement, RegexOptions.IgnoreCase);
        }
    }
}
