// Stand-in for CefSharp's answer to a resource request: go on, or cancel it.
namespace CefSharp
{
    public enum CefReturnValue
    {
        Cancel = 0,
        Continue,
        ContinueAsync
    }
}
