// Stand-in (see the project file): a transform of a bundle's joined response.
namespace System.Web.Optimization
{
    public interface IBundleTransform
    {
        void Process(BundleContext context, BundleResponse response);
    }
}
