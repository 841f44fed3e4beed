using System.Web.UI;
using SourceCode.Security.Claims.Web.AppFramework;

namespace SourceCode.Security.Claims.Web._trust.Configuration.Common
{
    /// <summary>
    /// The sign-in pages' own calls to the page base's script and style sheet registration.
    /// </summary>
    internal static class BasePageExtensions
    {
        /// <summary>
        /// Adds the script at the path to the page once, with this assembly's file version.
        /// </summary>
        internal static void RegisterJavaScript(this BasePage page, string path)
        {
            BasePage.RegisterJavaScript(page, path, true);
        }

        /// <summary>
        /// Links the style sheet {cssPath}{cssName}.css in the page's head, once.
        /// </summary>
        internal static void ApplyCSS(this BasePage page, string cssPath, string cssName)
        {
            BasePage.ApplyCSS(page, cssPath, cssName);
        }
    }
}
