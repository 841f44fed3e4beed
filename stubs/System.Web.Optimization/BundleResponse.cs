// Stand-in (see the project file): a bundle's joined content and its content type.
namespace System.Web.Optimization
{
    public class BundleResponse
    {
        public string Content { get; set; }

        public string ContentType { get; set; }
    }
}
