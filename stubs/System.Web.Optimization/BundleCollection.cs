using System.Collections.ObjectModel;

// Stand-in (see the project file): the registered bundles, and the file names left out of every bundle.
namespace System.Web.Optimization
{
    public class BundleCollection : Collection<Bundle>
    {
        public IgnoreList IgnoreList { get; } = new IgnoreList();
    }
}
