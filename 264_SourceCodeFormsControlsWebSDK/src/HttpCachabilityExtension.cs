using System;
using System.Configuration;
using System.Web;

namespace SourceCode.Forms.Controls.Web.SDK
{
    public static class HttpCachabilityExtension
    {
        /// <summary>
        /// Read once per app domain by the static initializer and lowercased, so a changed setting
        /// takes effect only after a restart.
        /// </summary>
        private static string NoStoreCacheControlCustomValue { get; } = ConfigurationManager.AppSettings["Forms.NoStoreCacheControl"]?.ToLowerInvariant();

        private static bool UsesCustomCacheControlValue { get; } = !String.IsNullOrWhiteSpace(NoStoreCacheControlCustomValue);

        /// <summary>
        /// Without the setting, the ASP.NET cache policy emits the headers. With it, raw headers
        /// carry the configured Cache-Control value.
        /// </summary>
        public static void SetNoCaching(this HttpResponse httpResponse)
        {
            if (!UsesCustomCacheControlValue)
            {
                httpResponse.Cache.SetCacheability(HttpCacheability.NoCache);
                httpResponse.Cache.SetNoStore();
                httpResponse.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            }
            else
            {
                // AppendHeader throws once headers are sent, so this branch does nothing at that
                // point.
                if (HeadersWritten(httpResponse))
                {
                    return;
                }

                httpResponse.AppendHeader("Cache-Control", NoStoreCacheControlCustomValue);
                httpResponse.AppendHeader("Pragma", "no-cache");
                httpResponse.AppendHeader("Expires", "-1");
            }
        }

        /// <summary>
        /// Read in a method of its own: Mono's System.Web has no HttpResponse.HeadersWritten, and Mono refuses a whole
        /// method that names a member it lacks, so there only the custom Cache-Control branch fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool HeadersWritten(HttpResponse httpResponse)
        {
            return httpResponse.HeadersWritten;
        }
    }
}
