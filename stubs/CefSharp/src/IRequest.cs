// Stand-in for CefSharp's resource request.
namespace CefSharp
{
    public interface IRequest
    {
        string Url { get; }
    }
}
