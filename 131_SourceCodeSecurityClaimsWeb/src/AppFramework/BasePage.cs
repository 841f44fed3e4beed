using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web.AppFramework
{
    /// <summary>
    /// Base of the sign-in pages, with the reply URL checks they and the handlers share: a reply
    /// URL must be on this site's host (Claims.ValidateReplyUrl), and a reply domain is checked
    /// against the referrer (Claims.ValidateReplyUrlWithReferrer); both default to true. It also
    /// holds the style sheet and script registration of the pages and master pages.
    /// </summary>
    public class BasePage : Page
    {
        public static bool ValidateClaimsReplyUrl { get; } =
            XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrl"] ?? "true").ToLowerInvariant());

        public static bool ValidateClaimsReplyUrlWithReferrer { get; } =
            XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrlWithReferrer"] ?? "true").ToLowerInvariant());

        /// <summary>
        /// Whether pages take the minified bundles of the scripts (UseBundledFiles, false by default).
        /// </summary>
        public static bool UseBundledFiles { get; } =
            XmlConvert.ToBoolean((ConfigurationManager.AppSettings["UseBundledFiles"] ?? "false").ToLowerInvariant());

        /// <summary>
        /// Links the style sheet {cssPath}{cssName}.css in the page's head, once.
        /// </summary>
        public static void ApplyCSS(Page page, string cssPath, string cssName)
        {
            if (page.Header == null)
            {
                return;
            }

            string href = page.ResolveUrl(cssPath + cssName + ".css");
            if (page.Header.Controls.OfType<HtmlLink>().Any(link => String.Equals(link.Href, href, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            var css = new HtmlLink { Href = href };
            css.Attributes["rel"] = "stylesheet";
            css.Attributes["type"] = "text/css";
            page.Header.Controls.Add(css);
        }

        /// <summary>
        /// Links the style sheet {cssFileName}.css from the folder under cssPath that holds it;
        /// one that no folder holds is linked at cssPath.
        /// </summary>
        public static void SearchAndApplyCSS(Page page, string cssPath, string cssFileName)
        {
            string folder = page.Server.MapPath(cssPath).TrimEnd(Path.DirectorySeparatorChar);
            string found = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, cssFileName + ".css", SearchOption.AllDirectories).FirstOrDefault()
                : null;
            if (found != null)
            {
                string subFolder = Path.GetDirectoryName(found).Substring(folder.Length).Trim(Path.DirectorySeparatorChar);
                if (subFolder.Length > 0)
                {
                    cssPath = VirtualPathUtility.AppendTrailingSlash(cssPath) + subFolder.Replace(Path.DirectorySeparatorChar, '/') + "/";
                }
            }

            ApplyCSS(page, cssPath, cssFileName);
        }

        /// <summary>
        /// Adds the script at the path to the page once; with addFileVersion its URL carries this
        /// assembly's file version (_v), so a new build is not taken from a browser's cache.
        /// </summary>
        public static void RegisterJavaScript(Page page, string path, bool addFileVersion)
        {
            string src = page.ResolveUrl(path);
            if (addFileVersion)
            {
                src += (src.IndexOf('?') > 0 ? "&_v=" : "?_v=") + ConnectionClass.GetCurrentFileVersion();
            }

            page.ClientScript.RegisterClientScriptInclude(typeof(BasePage), src, src);
        }
    }
}
