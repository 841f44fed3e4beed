// Stand-in for CefSharp's per-browser settings.
namespace CefSharp
{
    public class BrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }

        public CefState UniversalAccessFromFileUrls { get; set; }

        public CefState Javascript { get; set; }
    }
}
