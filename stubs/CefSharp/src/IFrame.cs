// Stand-in for CefSharp's frame: whether it is the page's main frame.
namespace CefSharp
{
    public interface IFrame
    {
        bool IsMain { get; }
    }
}
