// Stand-in for CefSharp.OffScreen's browser settings.
namespace CefSharp.OffScreen
{
    public class CefSettings : CefSettingsBase
    {
    }
}
