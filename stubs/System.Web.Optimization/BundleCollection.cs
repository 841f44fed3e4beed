using System.Collections.ObjectModel;

// Stand-in (see the project file): the registered bundles.
namespace System.Web.Optimization
{
    public class BundleCollection : Collection<Bundle>
    {
    }
}
