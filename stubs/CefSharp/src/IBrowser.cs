// Stand-in for CefSharp's underlying browser: whether a document has loaded.
namespace CefSharp
{
    public interface IBrowser
    {
        bool HasDocument { get; }
    }
}
