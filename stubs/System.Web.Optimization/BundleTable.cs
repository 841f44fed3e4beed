// Stand-in (see the project file): the application's bundles and whether they are served
// joined and minified.
namespace System.Web.Optimization
{
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        public static bool EnableOptimizations { get; set; }
    }
}
