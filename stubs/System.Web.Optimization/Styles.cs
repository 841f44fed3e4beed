using System.Web;

// Stand-in (see the project file): the URL of a style bundle.
namespace System.Web.Optimization
{
    public static class Styles
    {
        public static IHtmlString Url(string virtualPath)
        {
            return new HtmlString(Scripts.ResolveUrl(virtualPath));
        }
    }
}
