// Stand-in for CefSharp's PDF margin kinds.
namespace CefSharp
{
    public enum CefPdfPrintMarginType
    {
        Default = 0,
        None,
        Minimum,
        Custom
    }
}
