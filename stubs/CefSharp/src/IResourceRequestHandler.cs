// Stand-in for CefSharp's resource request handler contract: it may cancel the request before it is sent.
namespace CefSharp
{
    public interface IResourceRequestHandler : IDisposable
    {
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
    }
}
