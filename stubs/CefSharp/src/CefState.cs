// Stand-in for CefSharp's tri-state browser setting.
namespace CefSharp
{
    public enum CefState
    {
        Default = 0,
        Enabled,
        Disabled
    }
}
