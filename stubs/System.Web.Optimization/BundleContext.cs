// Stand-in (see the project file): the context a bundle response is built in.
namespace System.Web.Optimization
{
    public class BundleContext
    {
    }
}
