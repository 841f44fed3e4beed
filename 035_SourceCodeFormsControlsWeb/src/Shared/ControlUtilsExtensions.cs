using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Controls.Web.Shared
{
    /// <summary>
    /// The style sheet registration the renderer (319) calls by the names addToFirst and cacheable. It is an extension
    /// so that it takes no call from the (page, path, addFileVersion, validateExists) overloads.
    /// </summary>
    public static class ControlUtilsExtensions
    {
        /// <summary>
        /// Adds a style sheet link to the page; with addToFirst it goes before the style sheets already in the html head,
        /// so those (and the ones added later) override it. A cacheable sheet carries the current file version, so a
        /// browser may keep it until that version changes.
        /// </summary>
        public static bool RegisterStyleSheet(this IControlUtils utils, Page page, string path, bool addToFirst, bool cacheable = false)
        {
            if (!addToFirst)
            {
                return utils.RegisterStyleSheet(page, path, cacheable, false);
            }

            // Registered as a link, which goes at the end of the html head, then moved before the head's first style sheet.
            var index = page.Header == null ? 0 : page.Header.Controls.Count;
            for (var i = 0; i < index; i++)
            {
                var ctrl = page.Header.Controls[i];
                if (ctrl is HtmlLink || (ctrl is HtmlGenericControl style && string.Equals(style.TagName, "style", StringComparison.OrdinalIgnoreCase)))
                {
                    index = i;
                    break;
                }
            }

            if (!utils.RegisterStyleSheet(page, path, cacheable, false, false, true))
            {
                return false;
            }

            var link = page.Header.Controls[page.Header.Controls.Count - 1];
            page.Header.Controls.Remove(link);
            page.Header.Controls.AddAt(index, link);
            return true;
        }
    }
}
