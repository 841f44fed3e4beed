// Stand-in for CefSharp's browser process callbacks (none is called here).
namespace CefSharp
{
    public interface IBrowserProcessHandler : IDisposable
    {
    }
}
