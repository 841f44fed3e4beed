/*
 * Strips chosen headers from HTTP responses after request state is released, with settings read
 * from appSettings in Init. Init fills the static settings and hooks OnPostReleaseRequestState, so
 * these statics are shared by every module instance and each Init call overwrites them. For each
 * request the handler lowercases the raw URL and drops the query string. It returns early if any
 * exclusion substring matches, or if include patterns exist and none match. It then removes every
 * response header whose name is in the removal set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Xml;

namespace SourceCode.Forms.AppFramework
{
    public class HeadersModule : IHttpModule
    {
        public void Dispose() { }

        public void Init(HttpApplication context)
        {
            char[] tokenSplit = { ',', ';' };

            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" after trimming, so any
            // other value makes Init throw a FormatException.
            Enabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Headers.Enabled"] ?? "true").ToLowerInvariant());
            // Names are split on commas or semicolons, and the set uses the default case-sensitive
            // comparer, so a header is removed only when its name matches the configured casing
            // exactly.
            HeadersToRemove = new HashSet<string>((ConfigurationManager.AppSettings["Forms.Headers.Remove"] ?? "ETag;Last-Modified;Server;Date")
                .Split(tokenSplit, StringSplitOptions.RemoveEmptyEntries));
            // Patterns are lowercased once here, as the request URL they are matched against is.
            PathPatterns = (ConfigurationManager.AppSettings["Forms.Headers.PathPatterns"] ?? "").ToLower().Split(tokenSplit, StringSplitOptions.RemoveEmptyEntries);
            ExcludedPatterns = (ConfigurationManager.AppSettings["Forms.Headers.ExcludedPatterns"] ?? "").ToLower().Split(tokenSplit, StringSplitOptions.RemoveEmptyEntries);

            // Registration happens after all settings are assigned, so the handler never sees them
            // unset.
            context.PostReleaseRequestState += OnPostReleaseRequestState;
        }

        public static bool Enabled { get; set; }
        public static HashSet<string> HeadersToRemove { get; set; }
        public static string[] PathPatterns { get; set; }
        public static string[] ExcludedPatterns { get; set; }

        /// <summary>
        /// Static, so it reads the shared settings, not per-instance state.
        /// </summary>
        public static void OnPostReleaseRequestState(object sender, EventArgs e)
        {
            // Response.Headers can only be changed under the IIS integrated pipeline, so classic
            // mode leaves the response untouched.
            if (Enabled && HttpRuntime.UsingIntegratedPipeline)
            {
                HttpApplication app = sender as HttpApplication;

                if (app != null)
                {
                    HttpResponse response = app.Response;

                    if (response != null)
                    {
                        // With both pattern lists empty, every request is processed.
                        if (PathPatterns.Length > 0 || ExcludedPatterns.Length > 0)
                        {
                            // only apply filter for requests within specified urls
                            string url = app.Request.RawUrl.ToLower();
                            // Index 0 is not stripped, but a raw URL normally starts with "/", so
                            // in practice a '?' at index 0 does not occur. For example,
                            // "/Runtime/View.aspx?id=1" becomes "/runtime/view.aspx".
                            int indexOfParameters = url.IndexOf("?");

                            if (indexOfParameters > 0)
                                url = url.Substring(0, indexOfParameters);

                            // if any excluded url, skip it
                            if (ExcludedPatterns.Length > 0)
                                foreach (string s in ExcludedPatterns)
                                    if (url.Contains(s))
                                        return;

                            // Exclusions were already checked, so an excluded URL is skipped even
                            // when it also matches an include pattern.
                            if (PathPatterns.Length > 0)
                            {
                                bool processUrl = false;

                                // check if needed to process the url
                                foreach (string s in PathPatterns)
                                {
                                    // Matching is by plain substring, so the pattern "view"
                                    // matches "/runtime/view.aspx" and also "/preview/x".
                                    if (url.Contains(s))
                                    {
                                        // url is a match to process
                                        processUrl = true;
                                        break;
                                    }
                                }

                                // if url does not match any pattern, skip it
                                if (!processUrl)
                                    return;
                            }
                        }

                        // collect actual headers
                        IList<string> headerKeys = response.Headers.AllKeys;
                        HashSet<string> headersToRemove = HeadersToRemove;

                        // remove specified actual headers
                        foreach (string key in headerKeys)
                        {
                            // Only headers present on the response are visited, so configured
                            // names that are absent cost nothing.
                            if (headersToRemove.Contains(key))
                            {
                                response.Headers.Remove(key);
                            }
                        }
                    }
                }
            }
        }
    }
}
