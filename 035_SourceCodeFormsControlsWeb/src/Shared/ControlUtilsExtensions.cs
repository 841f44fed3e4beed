using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using ConnectionClass = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass;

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

            var rootedUrl = page.ResolveUrl(path);
            rootedUrl = cacheable ? string.Format(rootedUrl.IndexOf('?') > 0 ? "{0}&_v={1}" : "{0}?_v={1}", rootedUrl, ConnectionClass.GetCurrentFileVersion()) : rootedUrl;

            if (utils.HasStyleSheet(page, rootedUrl))
            {
                return false;
            }

            if (page.Header == null)
            {
                page.Controls.Add(new HtmlHead());
            }

            var index = page.Header.Controls.Count;
            for (var i = 0; i < page.Header.Controls.Count; i++)
            {
                var ctrl = page.Header.Controls[i];
                if (ctrl is HtmlLink || (ctrl is HtmlGenericControl style && string.Equals(style.TagName, "style", StringComparison.OrdinalIgnoreCase)))
                {
                    index = i;
                    break;
                }
            }

            var link = new HtmlLink();
            link.Attributes.Add("type", "text/css");
            link.Attributes.Add("rel", "stylesheet");
            link.Href = rootedUrl;

            page.Header.Controls.AddAt(index, link);

            return true;
        }
    }
}
