// Stand-in for CefSharp's callback that resumes a deferred request (never deferred here).
namespace CefSharp
{
    public interface IRequestCallback : IDisposable
    {
    }
}
