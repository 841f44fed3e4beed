// Stand-in for CefSharp's request context contract.
namespace CefSharp
{
    public interface IRequestContext : IDisposable
    {
    }
}
