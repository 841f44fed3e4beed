using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Joins the site's script and style references into one combined resource request (the combined resource
    /// handler's "c" type and "d" key) and fetches the individual resources back over HTTP.
    /// The key is the references, each compacted to its path below the site root, joined by new lines and
    /// encoded as URL-safe base64.
    /// </summary>
    internal static class CombinedResourceUtility
    {
        internal const string HandlerPath = "CombinedResource.axd";

        internal static bool Enabled
        {
            get { return ReadBoolean("Forms.CombinedResources.Enabled"); }
        }

        internal static bool IgnoreLoadErrors
        {
            get { return ReadBoolean("Forms.CombinedResources.IgnoreLoadErrors"); }
        }

        /// <summary>
        /// The root (scheme and authority) relative references are fetched from in place of the request's; null
        /// when not set.
        /// </summary>
        internal static string RelativeRootOverride
        {
            get
            {
                string value = ConfigurationManager.AppSettings["Forms.CombinedResources.RelativeRootOverride"];
                return String.IsNullOrWhiteSpace(value) ? null : value.TrimEnd('/');
            }
        }

        internal static string GetCompactedReference(string reference)
        {
            if (String.IsNullOrEmpty(reference))
            {
                return reference;
            }

            string root = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/";
            if (reference.StartsWith("~/"))
            {
                return reference.Substring(2);
            }
            if (reference.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return reference.Substring(root.Length);
            }
            return reference;
        }

        internal static string GetCombinedResourceUrl(IEnumerable<string> references, string type)
        {
            string joined = String.Join("\n", references.Select(GetCompactedReference));
            string key = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(joined));
            string root = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/";
            return root + HandlerPath + "?c=" + type + "&d=" + key;
        }

        internal static string[] GetIndividualResourceUrls(string key)
        {
            string root = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/";
            return Encoding.UTF8.GetString(HttpServerUtility.UrlTokenDecode(key))
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(reference => reference.Contains("://") || reference.StartsWith("/") ? reference : root + reference)
                .ToArray();
        }

        internal static string RetrieveResource(string url)
        {
            using (var client = new WebClient())
            {
                client.UseDefaultCredentials = true;
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Starts fetching every resource (relative ones from the authority, or the root override) at once; each
        /// result's EndRequest gives its content.
        /// </summary>
        internal static AsyncResult<string>[] RetrieveResources(string authority, string[] resources)
        {
            string root = RelativeRootOverride ?? authority;
            return resources.Select(resource =>
            {
                var result = new AsyncResult<string>();
                string url = resource.Contains("://") ? resource : root + resource;
                Task.Run(() =>
                {
                    try
                    {
                        result.Complete(RetrieveResource(url), false, null);
                    }
                    catch (Exception ex)
                    {
                        result.Complete(null, false, ex);
                    }
                });
                return result;
            }).ToArray();
        }

        private static bool ReadBoolean(string key)
        {
            bool value;
            return Boolean.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }
    }
}
