using System.Linq;
using System.Text;
using System.Web;

// Stand-in (see the project file): the URLs and markup of script bundles. With optimizations on a bundle is one
// URL; with them off (or for a path that names no bundle) each file is rendered by its own URL.
namespace System.Web.Optimization
{
    public static class Scripts
    {
        public static IHtmlString Url(string virtualPath)
        {
            return new HtmlString(ResolveUrl(virtualPath));
        }

        public static IHtmlString RenderFormat(string tagFormat, params string[] paths)
        {
            var markup = new StringBuilder();
            foreach (string path in paths)
            {
                Bundle bundle = BundleTable.Bundles.FirstOrDefault(b => String.Equals(b.Path, path, StringComparison.OrdinalIgnoreCase));
                if (bundle != null && !BundleTable.EnableOptimizations)
                {
                    foreach (string item in bundle.Items)
                        markup.AppendFormat(tagFormat, ResolveUrl(item)).AppendLine();
                }
                else
                {
                    markup.AppendFormat(tagFormat, ResolveUrl(path)).AppendLine();
                }
            }
            return new HtmlString(markup.ToString());
        }

        internal static string ResolveUrl(string virtualPath)
        {
            if (virtualPath == null || !virtualPath.StartsWith("~"))
                return virtualPath;
            string root = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return root.TrimEnd('/') + virtualPath.Substring(1);
        }
    }
}
