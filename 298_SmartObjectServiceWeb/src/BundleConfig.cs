using System.Diagnostics.CodeAnalysis;
using System.Web.Optimization;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public static class BundleConfig
  {
    public static void RegisterBundles(BundleCollection bundles)
    {
      // The service serves no scripts or style sheets, so it registers no bundles.
    }
  }
}
