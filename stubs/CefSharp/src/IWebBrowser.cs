// Stand-in for CefSharp's browser control contract.
namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        bool CanExecuteJavascriptInMainFrame { get; }

        IBrowser GetBrowser();
    }
}
