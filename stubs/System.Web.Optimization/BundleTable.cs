using System.Web.Hosting;

// Stand-in (see the project file): the application's bundles, whether they are served
// joined and minified, and the virtual path provider their files are read through.
namespace System.Web.Optimization
{
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        public static bool EnableOptimizations { get; set; }

        public static VirtualPathProvider VirtualPathProvider { get; set; }
    }
}
